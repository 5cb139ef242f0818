// A plain stand-in for the Unity editor, not the editor: the animation mode, the selection and the
// load hook that the project's editor script calls. Host.Start runs the hook when it runs as the editor.
using System;
using UnityEngine;

namespace UnityEditor
{
	public static class AnimationMode
	{
		static bool animating;

		public static bool InAnimationMode() => animating;
		public static void StartAnimationMode() => animating = true;
		public static void StopAnimationMode() => animating = false;
	}

	public static class Selection
	{
		public static GameObject activeGameObject { get; set; }
	}

	/// <summary>Its class's static constructor runs when the editor loads scripts.</summary>
	public class InitializeOnLoadAttribute : Attribute { }
}
