/*
 * Provides a lazily created singleton manager that the animation collections ask about editor
 * state. The host object is found by the name "NodeCollectionManager", or created and kept across
 * scene loads if none exists. The instance is the component already on that object, or a newly
 * added component of the stored type. The virtual hooks default to false and null, so with this
 * base class, AnimNodeCollection blocks editor updates unless the game is playing.
 */
using System;
using UnityEngine;
using System.ComponentModel;

namespace NodeCollection
{
    public class NodeCollectionManager : MonoBehaviour {
        public enum EffectQuality {
            [DescriptionAttribute("高")]		EQ_High = 0,
            [DescriptionAttribute("中")]		EQ_Medium = 1,
            [DescriptionAttribute("低")]		EQ_Low = 2
        };

        public EffectQuality GlobalEffectQuality;
        private static GameObject _nodeCollectionManager = null;
        public static GameObject nodeCollectionManager {
            get {
                if (_nodeCollectionManager == null) {
                    _nodeCollectionManager = GameObject.Find("NodeCollectionManager");
                    if (_nodeCollectionManager == null)
                    {
                        _nodeCollectionManager = new GameObject("NodeCollectionManager");

                        // Only a newly created host is marked to survive scene loads.
                        DontDestroyOnLoad(_nodeCollectionManager);
                    }
                }
                return _nodeCollectionManager;
            }
        }
        protected static NodeCollectionManager _instance = null;
        /// <summary>
        /// AddComponent uses this type, and the result is cast with "as", so a type that is not a
        /// NodeCollectionManager gives a null instance.
        /// </summary>
        protected static Type type = typeof(NodeCollectionManager);
        public static NodeCollectionManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = nodeCollectionManager.GetComponent<NodeCollectionManager>();
                    if (_instance == null)
                    {
                        _instance = nodeCollectionManager.AddComponent(type) as NodeCollectionManager;
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// When this is false, AnimNodeCollection.OnUpdate blocks editor updates outside play mode.
        /// </summary>
        public virtual bool InAnimationMode()
        {
            return false;
        }

        /// <summary>
        /// Compared against a collection's GameObject; it only unblocks that collection while in
        /// animation mode.
        /// </summary>
        public virtual UnityEngine.Object SelectObject()
        {
            return null;
        }

        public virtual bool IsEditor()
        {
            return false;
        }
    }
}
