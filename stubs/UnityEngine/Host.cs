// A plain stand-in for the Unity engine, not the engine: the host's part that Unity plays (a run, a
// scene, frames and coroutines), kept small, with the engine's clock, flags and log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEditor;

namespace UnityEngine
{
	/// <summary>Driven by a host (the example or a test): Start, build a scene from code, run Frames.</summary>
	public static class Host
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> doomed = new List<Object>();
		internal static readonly List<Routine> routines = new List<Routine>();
		static int frameCount;

		internal class Routine
		{
			public MonoBehaviour owner;
			public string name;
			public IEnumerator steps;
			public int frame;
			public float until;
		}

		/// <summary>
		/// A new run, as a game build or as the editor, with an empty scene. As the editor it runs the
		/// static constructor of each [InitializeOnLoad] class in the caller's scripts, as the Unity
		/// editor does when it loads them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Start(bool editor = false, bool playing = true)
		{
			Unload(keepPersistent: false);
			routines.Clear();
			doomed.Clear();
			Time.time = Time.deltaTime = 0;
			Application.isEditor = editor;
			Application.isPlaying = playing;
			AnimationMode.StopAnimationMode();
			Selection.activeGameObject = null;
			if (!editor)
				return;
			var caller = Assembly.GetCallingAssembly();
			var scripts = caller.GetReferencedAssemblies().Select(Assembly.Load).Append(caller)
				.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Host).Assembly.GetName().Name));
			foreach (var type in scripts.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
				RuntimeHelpers.RunClassConstructor(type.TypeHandle);
		}

		/// <summary>Loads a new scene: every object not kept by DontDestroyOnLoad is destroyed.</summary>
		public static void LoadScene() => Unload(keepPersistent: true);

		/// <summary>
		/// One frame of deltaTime seconds: Start on behaviours not yet started, Update on every active
		/// enabled behaviour, then the waiting coroutines, then the destroys asked for.
		/// </summary>
		public static void Frame(float deltaTime)
		{
			frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			foreach (var behaviour in Live<Behaviour>().Where(b => !b.started).ToList())
			{
				behaviour.started = true;
				Send(behaviour, "Start");
			}
			foreach (var behaviour in Live<Behaviour>().ToList())
				if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
					Send(behaviour, "Update");
			foreach (var routine in routines.ToList().Where(r => routines.Contains(r) && r.frame < frameCount && Time.time >= r.until))
				if (routine.owner && routine.owner.gameObject.activeInHierarchy)
					Step(routine);
				else
					routines.Remove(routine);
			foreach (var go in doomed.OfType<GameObject>().Where(o => o).ToList())
				Destroy(go);
			doomed.Clear();
		}

		/// <summary>The enabled behaviours of that type on active objects.</summary>
		internal static IEnumerable<T> Live<T>() where T : Behaviour =>
			objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).Where(b => b.enabled);

		/// <summary>Awake, once, on each component of an active object and its active descendants.</summary>
		internal static void Awaken(GameObject go)
		{
			if (!go.activeInHierarchy)
				return;
			foreach (var component in go.components.Where(c => !c.awoken).ToList())
			{
				component.awoken = true;
				Send(component, "Awake");
			}
			foreach (Transform child in go.transform)
				Awaken(child.gameObject);
		}

		internal static MethodInfo Method(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
				if (type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is MethodInfo method)
					return method;
			return null;
		}

		static void Send(Component component, string message) =>
			Method(component.GetType(), message)?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);

		/// <summary>As Unity does, a started coroutine runs at once up to its first yield.</summary>
		internal static void Run(MonoBehaviour owner, string name, IEnumerator steps)
		{
			var routine = new Routine { owner = owner, name = name, steps = steps };
			routines.Add(routine);
			Step(routine);
		}

		/// <summary>To the next yield: null waits for the next frame, WaitForSeconds that much game time.</summary>
		static void Step(Routine routine)
		{
			if (!routine.steps.MoveNext())
			{
				routines.Remove(routine);
				return;
			}
			routine.frame = frameCount;
			routine.until = routine.steps.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
		}

		static void Unload(bool keepPersistent)
		{
			foreach (var root in objects.Where(o => o.transform.parent == null && !(keepPersistent && o.persistent)).ToList())
				Destroy(root);
		}

		static void Destroy(GameObject go)
		{
			go.transform.parent?.children.Remove(go.transform);
			foreach (Transform child in go.transform)
				Destroy(child.gameObject);
			go.destroyed = true;
			go.components.ForEach(c => c.destroyed = true);
			objects.Remove(go);
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	/// <summary>Set by Host.Start; a playing game build unless the host runs as the editor.</summary>
	public static class Application
	{
		public static bool isPlaying { get; internal set; } = true;
		public static bool isEditor { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public class ExecuteInEditModeAttribute : Attribute { }

	public class HideInInspectorAttribute : Attribute { }
}
