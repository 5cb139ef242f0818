/*
 * Abstract base for the nodes an AnimNodeCollection drives; the collection calls OnBegin, OnUpdate
 * and GetPlayingTime on its direct children, and the defaults do nothing and report zero.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NodeCollection
{
    [ExecuteInEditMode]
    public abstract class BaseAnimNode : MonoBehaviour
    {
        AnimNodeCollection _Collection;
        public AnimNodeCollection Collection { 
            get {
                if (_Collection == null) {
                    // GetComponentInParent also checks this object, and the result is cached after
                    // the first non-null lookup.
                    _Collection = GetComponentInParent<AnimNodeCollection>();
                }
                return _Collection;
            }
        }
        
        public virtual void OnUpdate()
        {
        }
        
        public virtual void OnBegin(Dictionary<string, Transform> transMap)
        {
        }
        
        public virtual void OnPreUpdate ()
        {
        }
        
        public virtual float GetPlayingTime()
        {
            return 0.0f;
        }
    }
}
