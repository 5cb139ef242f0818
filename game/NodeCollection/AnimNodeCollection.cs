/*
 * Runs an effect made of a GameObject tree, both in the editor and in play mode, by posing a bound
 * character with a clip and driving the child animation nodes under it. BeginAnim is meant to run
 * first: it moves the effect under the shared EffectRoot, binds the character object and its Bip01
 * bone, and calls OnBegin on each direct child node. After that, each Update samples the clip at
 * CurrentPlayTime and calls OnUpdate on those children, unless the editor block flag is set.
 * GetMaxPlayingTime reports how long the longest of these parts lasts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace NodeCollection
{
	[ExecuteInEditMode]
	public class AnimNodeCollection : MonoBehaviour {
		/// <summary>
		/// Cached shared parent for effects; it is looked up by tag first and is only created if no
		/// tagged object exists.
		/// </summary>
		static GameObject _EffectRoot = null;
		private bool _BlockUpdate = false;
		public static GameObject EffectRoot
		{
			get {
				if (_EffectRoot == null) {
					_EffectRoot = GameObject.FindWithTag ("EffectRoot");
					if (_EffectRoot == null) {
						_EffectRoot = new GameObject ("EffectRoot");
						_EffectRoot.tag = "EffectRoot";
						_EffectRoot.transform.parent = null;
						_EffectRoot.transform.localPosition = Vector3.zero;
						_EffectRoot.transform.localScale = Vector3.one;
						_EffectRoot.transform.localRotation = Quaternion.identity;
					}
				}

				return _EffectRoot;
			}
		}
		public void SetBlockUpdate(bool val)
		{
			_BlockUpdate = val;
		}
		/// <summary>
		/// Returns the index of the direct child of root whose subtree contains obj, or -1; root
		/// itself is not tested, so if obj sits two levels down under child 2, the result is 2.
		/// </summary>
		public static int FindContainChildIndex(GameObject root, GameObject obj)
		{
			for (int i = 0; i < root.transform.childCount; i++) {
				Transform childTran = root.transform.GetChild (i);
				Transform resultTran = AnimNodeCollection.FindChildRecursive (childTran, obj);
				if (resultTran != null) {
					return i;
				} 
			}
			return -1;
		}
		/// <summary>
		/// Depth-first search that tests current itself first and compares instance IDs; it returns
		/// the first match, or null when none is found.
		/// </summary>
		public static Transform FindChildRecursive(Transform current, GameObject obj)
		{
			if (current.gameObject.GetInstanceID() == obj.GetInstanceID()) {
				return current;
			}

			foreach (Transform node in current) {
				Transform resultTran = FindChildRecursive(node, obj);
				if (resultTran != null) {
					return resultTran;
				}
			}
			return null;
		}
		/// <summary>
		/// Pre-order search by exact name that tests current first, so the match nearest the top
		/// along the earliest branch wins.
		/// </summary>
		public static GameObject FindFirstByName(GameObject current, System.String name)
		{
			if (current.name == name) {
				return current;
			}
			foreach (Transform node in current.transform) {
				var result = FindFirstByName(node.gameObject, name);
				if (result) {
					return result;
				}
			}
			return null;
		}
        /// <summary>
        /// Walks up to the scene root, putting each name in front, so C under B under A gives
        /// "A/B/C".
        /// </summary>
        public static System.String GetFullPath(GameObject go)
        {
            var path = new List<System.String>();
            Transform currentTransform = go.transform;
            path.Add(currentTransform.name);
            while (currentTransform.parent != null)
            {
                currentTransform = currentTransform.parent;
                path.Insert(0,currentTransform.name);
            }

            return System.String.Join("/", path.ToArray());
        }
		public Transform RefRootBip01;
		public GameObject RefObjectNode;
		public AnimationClip AnimClip;
		public float CurrentPlayTime;

		/// <summary>
		/// Prefers a direct child "Bip01" of the first "DM_ROOT", or of "DM_FOOT_CENTER" if no
		/// DM_ROOT exists, and otherwise falls back to the first "Bip01" anywhere under obj; when
		/// neither marker exists and no Bip01 is found, RefRootBip01 keeps its old value.
		/// </summary>
		public void UpdateRootBip01(GameObject obj)
		{
            var rootNode = FindFirstByName(obj, "DM_ROOT");
            if (rootNode == null) {
                rootNode = FindFirstByName(obj, "DM_FOOT_CENTER");
            }
            if (rootNode != null)
            {
                RefRootBip01 = rootNode.transform.Find("Bip01");
            }
            if (rootNode == null || RefRootBip01 == null) {
                rootNode =  FindFirstByName(obj, "Bip01");
                if (rootNode != null)
                {
                    RefRootBip01 = rootNode.transform;
                }
            }
		}

		void Awake()
		{
			if (RefObjectNode != null) {
				// The reference object is hidden in play mode and shown when the editor is not
				// playing.
				RefObjectNode.SetActive (!Application.isPlaying);
			}
		}
		public bool IsBegin = false;
		public void BeginAnim(GameObject ArmGameObj, Dictionary<string, Transform> transMap, GameObject parentObj = null) {
			// The effect is only reparented when no parent is passed; parentObj itself is not
			// applied here.
			if (parentObj == null) {
				this.gameObject.transform.parent = AnimNodeCollection.EffectRoot.transform;	
			}

			if (ArmGameObj != null)
            {
                RefObjectNode = ArmGameObj;
                UpdateRootBip01(ArmGameObj);

                if (ArmGameObj.transform.parent != null)
                {
                    // Copies the scale of the character's parent so the effect matches the
                    // character's size.
                    transform.localScale = ArmGameObj.transform.parent.localScale;
                }
            }
			
			// Only direct children are visited, so nodes nested deeper never receive OnBegin.
			foreach (Transform node in this.gameObject.transform) {
				var an = node.GetComponent<BaseAnimNode>();
				if (an != null) {
					an.OnBegin(transMap);
				}
			}
			IsBegin = true;
		}

		public void DestroyEffect()
		{
			// Unity destroys objects at the end of the frame, so detaching and deactivating first
			// stops the effect at once.
			this.transform.parent = null;
			this.gameObject.SetActive (false);
			UnityEngine.Object.DestroyObject(this.gameObject);
		}
		/// <summary>
		/// Only when another direct child already has obj's name, adds the lowest free "_N" suffix
		/// from 0; "Fx" with siblings "Fx" and "Fx_0" becomes "Fx_1".
		/// </summary>
		public void MakeUniqueName(GameObject obj)
		{
			bool isDup = false;
			foreach (Transform node in this.gameObject.transform) 
			{
				if (node.gameObject != obj && node.gameObject.name == obj.name) 
				{
					isDup = true;
					break;
				}
			}
			if (isDup == false) 
				return;

			int dupIndex = 0;

			while (true) 
			{
				string newName = obj.name + "_" + dupIndex;
				isDup = false;
				foreach (Transform node in this.gameObject.transform) 
				{
					if (node.gameObject != obj && node.gameObject.name == newName) 
					{
						isDup = true;
						break;
					}
				}
				if(isDup == false)
				{
					obj.name = newName;
					break;
				}
				dupIndex ++;
			}
		}

		/// <summary>
		/// Largest of the collection's own clip length, counted only while a reference object is
		/// bound, and each direct child's playing time; this is 0 when nothing is set.
		/// </summary>
		public float GetMaxPlayingTime()
		{
			float t = 0;
			if (RefObjectNode != null && AnimClip != null) {
				t = Math.Max(AnimClip.length, t);
			}
			foreach (Transform node in this.gameObject.transform) {
				var an = node.GetComponent<BaseAnimNode>();
				if (an != null) {
					t = Math.Max(an.GetPlayingTime(), t);
				}
			}
			return t;
		}
		public void OnUpdate()
		{
			// In the editor, an update only runs while the manager is in animation mode and this
			// object is selected, and it always runs when playing; in a build the flag stays as
			// SetBlockUpdate last set it.
			if (Application.isEditor) {
				if (NodeCollectionManager.instance.InAnimationMode()) {
					SetBlockUpdate(NodeCollectionManager.instance.SelectObject() != this.gameObject);
				}
				else {
					SetBlockUpdate(true);
				}
				if (Application.isPlaying) {
					SetBlockUpdate(false);
				}
			}
			if (_BlockUpdate) {
				return;
			}
			if (RefObjectNode != null && AnimClip != null) 
			{
				// Only poses the object at CurrentPlayTime; time is not advanced here.
				AnimClip.SampleAnimation (RefObjectNode, CurrentPlayTime);
			}

			foreach (Transform node in this.gameObject.transform) {
				var an = node.GetComponent<BaseAnimNode>();
				if (an != null) {
					an.OnUpdate();
				}
			}
		}
		void Update() {
			OnUpdate ();
		}
	}

	public class GenericAnimNode : BaseAnimNode
	{
		public GameObject Node;
		public AnimationClip AnimClip;
		public float CurrentPlayTime;
		public override void OnUpdate()
		{
			if (Node != null && AnimClip != null) 
			{
				// Poses Node with its own clip at its own CurrentPlayTime, independent of the
				// collection's time.
				AnimClip.SampleAnimation (Node, CurrentPlayTime);
			}
		}
		public override float GetPlayingTime()
		{
			if (AnimClip != null) {
				return AnimClip.length;
			}
			return 0.0f;
		}
	}
}
