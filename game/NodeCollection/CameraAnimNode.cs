/*
 * Keeps this node at the reference object's pose and switches rendering between the main-tagged
 * camera and a camera under this node. Start caches both cameras, and OnUpdate enables exactly one
 * of them each frame, depending on Triggered. OnPreUpdate starts a timed coroutine that eases one
 * camera's position toward the other's with SmoothDamp, then stops it after SmoothCameraTime
 * seconds.
 */
using UnityEngine;
using System.Collections;

namespace NodeCollection
{
    public class CameraAnimNode : GenericAnimNode
    {
        private GameObject MainCamera;
        private Camera mCamera;
        
        /// <summary>
        /// SmoothDamp carries its velocity between frames through this field, so it persists across
        /// smoothing runs.
        /// </summary>
        private Vector3 _SmoothVelocity = Vector3.zero;
        private float SmoothCameraTime = 23.1f;
        
        public bool Triggered = false;

        void Start() {
            MainCamera = GameObject.FindGameObjectWithTag ("MainCamera");
            mCamera = this.GetComponentInChildren<Camera> ();
        }

        IEnumerator SmoothMoveCamera(bool val)
        {
            // Started by name so that the StopCoroutine call below, which also uses the name, can
            // end the endless loop.
            StartCoroutine ("DoSmoothing", val);
            yield return new WaitForSeconds (SmoothCameraTime);
            StopCoroutine ("DoSmoothing");
        }

        IEnumerator DoSmoothing(bool val)
        {
            // With val true, the main camera is moved toward this node's camera; with false, the
            // reverse.
            var fromCamera = val ? MainCamera.GetComponent<Camera> () : mCamera;
            var toCamera = val ? mCamera : MainCamera.GetComponent<Camera> ();
            while (true)
            {
                fromCamera.transform.position = Vector3.SmoothDamp(fromCamera.transform.position, toCamera.transform.position, ref _SmoothVelocity, SmoothCameraTime);
                yield return null;
            }
        }

        void TriggerEffect(bool val)
        {
            // Enables exactly one of the two cameras.
            MainCamera.GetComponent<Camera> ().enabled = !val;
            mCamera.enabled = val;
        }
        
        public override void OnPreUpdate()
        {
            StartCoroutine (SmoothMoveCamera(true));
        }
        public override void OnUpdate()
        {
            base.OnUpdate();
            // Start may not have found either camera, and BeginAnim may have had no character;
            // without both cameras and the reference object the node does nothing.
            if (MainCamera == null || mCamera == null || Collection.RefObjectNode == null) {
                return;
            }
            
            this.transform.position = Collection.RefObjectNode.transform.position;
            this.transform.rotation = Collection.RefObjectNode.transform.rotation;
            if (Triggered) {
                MainCamera.GetComponent<Camera> ().enabled = false;
                mCamera.enabled = true;
            }
            else {
                mCamera.enabled = false;
                MainCamera.GetComponent<Camera> ().enabled = true;
            }
        }
    }
}
