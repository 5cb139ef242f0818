// Does Unity's part for the project's scripts on the stand-in engine (stubs/UnityEngine): builds a
// scene from code, runs the host's frames, and makes the few calls a game would make.
using System;
using System.Collections.Generic;
using NodeCollection;
using UnityEngine;

// Host.Start with no arguments begins a playing game build with an empty scene, so no
// [InitializeOnLoad] constructor runs here.
Host.Start();

// Tagged MainCamera so that Camera.main, the first enabled camera with that tag, finds it. The
// second camera stays untagged.
var mainCamera = NewObject("Main Camera", null);
mainCamera.tag = "MainCamera";
mainCamera.AddComponent<Camera>();
NewObject("Second Camera", null).AddComponent<Camera>();
var uiCamera = NewObject("UI Camera", null);
// Layer 5 is the layer the tests expect RestOtherCameras to skip, so this camera should keep its
// zero cull distances.
uiCamera.layer = 5;
uiCamera.AddComponent<Camera>();
CameraSet.Instance.ResetMainCamera();
CameraSet.Instance.RestOtherCameras();
foreach (var camera in Camera.allCameras)
{
	// layerCullDistances hands back a copy of the 32 values, so reading it here cannot change the
	// camera.
	var distances = camera.layerCullDistances;
	Console.WriteLine($"{camera.name}: cull distance of layer 0 = {distances[0]}, layer 5 = {distances[5]}, layer 12 = {distances[12]}");
}

// A character under a parent of scale 2, and a clip that moves its root bone along x.
var characters = NewObject("Characters", null);
characters.transform.localScale = new Vector3(2, 2, 2);
var character = NewObject("Character", characters);
var bip01 = NewObject("Bip01", NewObject("DM_ROOT", character));
bip01.transform.localPosition = new Vector3(0, 1, 0);
var hand = NewObject("Hand", bip01);
hand.transform.localPosition = new Vector3(0.5f, 0.5f, 0);
// This is set after parenting, so world x 4 becomes local x 2 under the scale 2 parent. Bip01 then
// sits at world (4,2,0) and Hand at (5,3,0).
character.transform.position = new Vector3(4, 0, 0);
var walk = new AnimationClip();
// The curve runs from 0 at time 0 to 3 at time 2. At time 1 Bip01's local x is 1.5, which is world
// x 4 + 2 * 1.5 = 7, and its y stays at 1.
walk.SetCurve("DM_ROOT/Bip01", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, 0, 2, 3));

var collection = NewObject("Collection", null).AddComponent<AnimNodeCollection>();
collection.AnimClip = walk;
var handEffect = NewEffect("Hand Effect", EffectAnimNode.BindingType.BT_BoneSocket);
handEffect.TargetNodeName = "Hand";
var groundEffect = NewEffect("Ground Effect", EffectAnimNode.BindingType.BT_Ground);
var cameraNode = NewObject("Camera Node", collection.gameObject).AddComponent<CameraAnimNode>();
var nodeCamera = NewObject("Node Camera", cameraNode.gameObject).AddComponent<Camera>();

collection.BeginAnim(character, new Dictionary<string, Transform> { { "Hand", hand.transform } });
for (float time = 0; time <= 2; time += 0.5f)
{
	collection.CurrentPlayTime = handEffect.CurrentPlayTime = groundEffect.CurrentPlayTime = time;
	Host.Frame(0.5f);
	Console.WriteLine($"play time {time:F1}: root bone at {bip01.transform.position}, hand effect at {handEffect.transform.position}, "
		+ $"ground effect at {groundEffect.transform.position}, camera node at {cameraNode.transform.position}, longest play {collection.GetMaxPlayingTime()}");
}
cameraNode.Triggered = true;
Host.Frame(0.5f);
Console.WriteLine($"Triggered: main camera on = {mainCamera.GetComponent<Camera>().enabled}, node camera on = {nodeCamera.enabled}");
// The tests expect this to detach and hide the collection at once, and to destroy it only at the
// end of the next frame; the next lines print both stages.
collection.DestroyEffect();
Console.WriteLine($"DestroyEffect: collection active = {collection.gameObject.activeInHierarchy}, under a parent = {collection.transform.parent != null}");
Host.Frame(0.5f);
Console.WriteLine($"end of the frame: collection {(collection ? "still there" : "destroyed")}");

// Parenting goes through the parent setter, which keeps the world position, so a new object stays
// at the world origin.
GameObject NewObject(string name, GameObject parent)
{
	var go = new GameObject(name);
	if (parent != null)
		go.transform.parent = parent.transform;
	return go;
}

EffectAnimNode NewEffect(string name, EffectAnimNode.BindingType type)
{
	var effect = NewObject(name, collection.gameObject).AddComponent<EffectAnimNode>();
	effect.Type = type;
	effect.Node = effect.gameObject;
	return effect;
}
