// A plain stand-in for the Unity engine, not the engine: the objects, components and transforms that
// the project's scripts call, all kept in the one scene that Host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Numerics = System.Numerics;

namespace UnityEngine
{
	public class Object
	{
		static int lastInstanceID;
		readonly int instanceID = ++lastInstanceID;
		internal bool destroyed;

		public virtual string name { get; set; }

		public int GetInstanceID() => instanceID;

		/// <summary>Destroyed at the end of the host's frame; a GameObject goes with its children.</summary>
		public static void DestroyObject(Object obj) => Host.doomed.Add(obj);

		/// <summary>Keeps the object when the host loads a new scene.</summary>
		public static void DontDestroyOnLoad(Object target) => ((GameObject)target).persistent = true;

		static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;

		/// <summary>As in Unity, a destroyed object equals null.</summary>
		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object obj) => !IsNull(obj);
		public override bool Equals(object other) => base.Equals(other);
		public override int GetHashCode() => instanceID;
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool persistent;
		bool activeSelf = true;
		public string tag = "Untagged";
		public int layer;

		public Transform transform { get; }

		/// <summary>A new active object at the origin of the scene.</summary>
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Host.objects.Add(this);
		}

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			activeSelf = value;
			Host.Awaken(this);
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			// Unity serializes a script's public strings as empty, never null.
			foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == typeof(string) && f.GetValue(component) == null))
				field.SetValue(component, "");
			Host.Awaken(this);
			return component;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public static GameObject Find(string name) => Host.objects.Find(o => o.activeInHierarchy && o.name == name);

		public static GameObject FindWithTag(string tag) => Host.objects.Find(o => o.activeInHierarchy && o.tag == tag);

		public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
	}

	public class Component : Object
	{
		internal bool awoken, started;

		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		/// <summary>On this object, else on the nearest parent that has one.</summary>
		public T GetComponentInParent<T>()
		{
			for (var current = transform; current != null; current = current.parent)
				if (current.GetComponent<T>() is T found)
					return found;
			return default;
		}

		/// <summary>On this object, else depth first on its descendants.</summary>
		public T GetComponentInChildren<T>()
		{
			if (GetComponent<T>() is T found)
				return found;
			foreach (Transform child in transform)
				if (child.GetComponentInChildren<T>() is T inChild)
					return inChild;
			return default;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public void StartCoroutine(IEnumerator routine) => Host.Run(this, null, routine);

		/// <summary>Runs this behaviour's coroutine method of that name, which StopCoroutine stops by name.</summary>
		public void StartCoroutine(string methodName, object value) =>
			Host.Run(this, methodName, (IEnumerator)Host.Method(GetType(), methodName).Invoke(this, new[] { value }));

		public void StopCoroutine(string methodName) => Host.routines.RemoveAll(r => r.owner == this && r.name == methodName);
	}

	public class Camera : Behaviour
	{
		float[] cullDistances = new float[32];

		/// <summary>One distance a layer, 32 in all, stored and returned as copies.</summary>
		public float[] layerCullDistances
		{
			get => (float[])cullDistances.Clone();
			set => cullDistances = (float[])value.Clone();
		}

		/// <summary>The enabled cameras on active objects.</summary>
		public static Camera[] allCameras => Host.Live<Camera>().ToArray();

		/// <summary>The first enabled camera tagged "MainCamera", else null.</summary>
		public static Camera main => allCameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera");
	}

	/// <summary>Position, rotation and scale relative to the parent; enumerates its direct children.</summary>
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		/// <summary>Setting it keeps the world position and rotation.</summary>
		public Transform parent
		{
			get => parentTransform;
			set
			{
				var keptPosition = position;
				var keptRotation = rotation;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = keptPosition;
				rotation = keptRotation;
			}
		}

		Numerics.Matrix4x4 LocalToWorld
		{
			get
			{
				var local = Numerics.Matrix4x4.CreateScale(localScale.AsNumerics)
					* Numerics.Matrix4x4.CreateFromQuaternion(localRotation.AsNumerics)
					* Numerics.Matrix4x4.CreateTranslation(localPosition.AsNumerics);
				return parentTransform == null ? local : local * parentTransform.LocalToWorld;
			}
		}

		public Vector3 position
		{
			get => new Vector3(LocalToWorld.Translation);
			set
			{
				if (parentTransform == null)
				{
					localPosition = value;
					return;
				}
				Numerics.Matrix4x4.Invert(parentTransform.LocalToWorld, out var worldToParent);
				localPosition = new Vector3(Numerics.Vector3.Transform(value.AsNumerics, worldToParent));
			}
		}

		public Quaternion rotation
		{
			get => parentTransform == null ? localRotation : new Quaternion(parentTransform.rotation.AsNumerics * localRotation.AsNumerics);
			set => localRotation = parentTransform == null ? value : new Quaternion(Numerics.Quaternion.Inverse(parentTransform.rotation.AsNumerics) * value.AsNumerics);
		}

		public int childCount => children.Count;

		public Transform GetChild(int index) => children[index];

		/// <summary>The descendant at a path of child names such as "a/b", else null.</summary>
		public Transform Find(string path)
		{
			var found = this;
			foreach (var childName in path.Split('/'))
				if ((found = found.children.Find(c => c.name == childName)) == null)
					return null;
			return found;
		}

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}
}
