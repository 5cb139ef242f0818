// One test a job, then the rules the jobs rest on. The tests share the
// stand-in engine's one scene, so they run one at a time, each in a new run of the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NodeCollection;
using UnityEditor;
using UnityEngine;
using Xunit;
using Binding = NodeCollection.EffectAnimNode.BindingType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit gives each test a new instance, so the constructor restarts the host before every test,
/// and no scene, coroutine or time carries over.
/// </summary>
public class JobTests
{
	public JobTests() => Host.Start();

	/// <summary>
	/// The table holds 32 layer distances: 0 for layers 5 and 12 and 30 for every other layer. The
	/// camera tests expect to find it after a reset.
	/// </summary>
	static readonly float[] CullTable = Enumerable.Range(0, 32).Select(i => i == 5 || i == 12 ? 0f : 30f).ToArray();

	static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

	/// <summary>
	/// Compares each component to three decimal places, since positions come through float matrix
	/// inversion and products.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.Equal(expected.x, actual.x, 3);
		Assert.Equal(expected.y, actual.y, 3);
		Assert.Equal(expected.z, actual.z, 3);
	}

	/// <summary>
	/// Parenting after construction goes through the parent setter, which keeps the world position,
	/// so the new object stays at the origin.
	/// </summary>
	static GameObject Obj(string name, GameObject parent = null)
	{
		var go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent.transform;
		return go;
	}

	static Camera NewCamera(string name, string tag = "Untagged", GameObject parent = null)
	{
		var go = Obj(name, parent);
		go.tag = tag;
		return go.AddComponent<Camera>();
	}

	/// <summary>A character at `at` whose DM_ROOT/Bip01 and DM_ROOT/Bip01/Hand stand at these world positions.</summary>
	static GameObject Character(Vector3 at, Vector3 rootBone, Vector3 hand, float scale = 1)
	{
		var character = Obj("Character");
		character.transform.localScale = V(scale, scale, scale);
		var bip01 = Obj("Bip01", Obj("DM_ROOT", character));
		var handBone = Obj("Hand", bip01);
		// World positions are set top down, after the whole hierarchy exists, so each is solved
		// against its parents' final matrices. In BoneSocketExample, scale 2 turns the root bone
		// at (1,0,0) into local (-4.5,-2.5,0) and the hand at (3,2,0) into local (1,1,0).
		character.transform.position = at;
		bip01.transform.position = rootBone;
		handBone.transform.position = hand;
		return character;
	}

	static AnimNodeCollection Collection() => Obj("Collection").AddComponent<AnimNodeCollection>();

	static EffectAnimNode Effect(AnimNodeCollection collection, Binding type, bool directBinding = false)
	{
		var effect = Obj("Effect", collection.gameObject).AddComponent<EffectAnimNode>();
		effect.Type = type;
		effect.DirectBinding = directBinding;
		// This is the full path from the character, the same form a transMap key takes in the map
		// test.
		effect.TargetNodeName = "DM_ROOT/Bip01/Hand";
		effect.Node = effect.gameObject;
		return effect;
	}

	static void Begin(AnimNodeCollection collection, GameObject character, Dictionary<string, Transform> transMap = null) =>
		collection.BeginAnim(character, transMap ?? new Dictionary<string, Transform>());

	/// <summary>The bone socket example: bone (3,2,0), root bone (1,0,0), character (10,5,0) of scale 2.</summary>
	static EffectAnimNode BoneSocketExample()
	{
		var collection = Collection();
		var effect = Effect(collection, Binding.BT_BoneSocket);
		Begin(collection, Character(V(10, 5, 0), V(1, 0, 0), V(3, 2, 0), scale: 2));
		return effect;
	}

	static AnimationClip Clip(string path, string property, float length, float endValue)
	{
		var clip = new AnimationClip();
		// One linear curve from 0 at time 0 to endValue at time length, so the clip's length
		// equals length.
		clip.SetCurve(path, typeof(Transform), property, AnimationCurve.Linear(0, 0, length, endValue));
		return clip;
	}

	/// <summary>The caller sets the play time on the collection and its nodes, then the host runs a frame.</summary>
	static void Play(float time, AnimNodeCollection collection, params GenericAnimNode[] nodes)
	{
		collection.CurrentPlayTime = time;
		foreach (var node in nodes)
			node.CurrentPlayTime = time;
		// Each frame is a tenth of a second. In a test's first frame, the behaviours' Start runs
		// before their Update.
		Host.Frame(0.1f);
	}

	[Fact]
	public void ResetMainCamera_SetsTheCullTableOnTheMainCamera()
	{
		// Called once before any camera exists, where the test only needs the call not to throw.
		// The check is that the table lands on the camera added afterwards.
		CameraSet.Instance.ResetMainCamera();
		var main = NewCamera("Main", "MainCamera");
		CameraSet.Instance.ResetMainCamera();
		Assert.Equal(CullTable, main.layerCullDistances);
	}

	[Fact]
	public void RestOtherCameras_SkipsTheMainAndTheUiLayerCameras()
	{
		var main = NewCamera("Main", "MainCamera");
		var other = NewCamera("Other");
		var ui = NewCamera("UI");
		ui.gameObject.layer = 5;
		CameraSet.Instance.RestOtherCameras();
		Assert.Equal(CullTable, other.layerCullDistances);
		// A new float[32] is all zeros, the default each Camera starts with, so these two cameras
		// must be left untouched.
		Assert.Equal(new float[32], main.layerCullDistances);
		Assert.Equal(new float[32], ui.layerCullDistances);
	}

	[Fact]
	public void EffectRoot_IsCreatedOnceAndFoundAgainAfterItIsDestroyed()
	{
		var root = AnimNodeCollection.EffectRoot;
		Assert.Equal("EffectRoot", root.tag);
		Assert.Same(root, AnimNodeCollection.EffectRoot);
		// DestroyObject only queues the root. After the frame it is destroyed, and the old
		// reference compares equal to null.
		UnityEngine.Object.DestroyObject(root);
		Host.Frame(0.1f);
		// A fresh object carrying the tag is then expected to be picked up, rather than a new root
		// being made.
		var tagged = new GameObject("Tagged") { tag = "EffectRoot" };
		Assert.Same(tagged, AnimNodeCollection.EffectRoot);
	}

	[Fact]
	public void HierarchyLookups()
	{
		var a = Obj("A");
		var deep = Obj("T", Obj("B", a));
		var direct = Obj("T", a);
		// A's children are B, then the direct T, so a depth-first search reaches the deep T first.
		// FindContainChildIndex is expected to give the index of A's direct child that holds the
		// target, and -1 for A itself.
		Assert.Same(deep, AnimNodeCollection.FindFirstByName(a, "T"));
		Assert.Same(deep.transform, AnimNodeCollection.FindChildRecursive(a.transform, deep));
		Assert.Same(a.transform, AnimNodeCollection.FindChildRecursive(a.transform, a));
		Assert.Equal(0, AnimNodeCollection.FindContainChildIndex(a, deep));
		Assert.Equal(1, AnimNodeCollection.FindContainChildIndex(a, direct));
		Assert.Equal(-1, AnimNodeCollection.FindContainChildIndex(a, a));
		Assert.Equal("A/B/T", AnimNodeCollection.GetFullPath(deep));
	}

	[Fact]
	public void BeginAnim_BindsTheCharacterAndBeginsEachNode()
	{
		var character = Character(V(0, 0, 0), V(0, 1, 0), V(1, 1, 0));
		var parent = Obj("Parent");
		character.transform.parent = parent.transform;
		// Scaling the parent after the character is attached gives the character a world scale of
		// 2, which the collection is expected to copy as its local scale.
		parent.transform.localScale = V(2, 2, 2);
		var collection = Collection();
		var effect = Effect(collection, Binding.BT_BoneSocket);
		Begin(collection, character);
		Assert.Same(AnimNodeCollection.EffectRoot.transform, collection.transform.parent);
		Assert.Same(character, collection.RefObjectNode);
		Assert.Same(character.transform.Find("DM_ROOT/Bip01"), collection.RefRootBip01);
		Near(V(2, 2, 2), collection.transform.localScale);
		Assert.Same(character.transform.Find("DM_ROOT/Bip01/Hand").gameObject, effect.TargetNode);
		Assert.True(collection.IsBegin);
	}

	[Fact]
	public void UpdateRootBip01_PrefersDmRootThenDmFootCenterThenAnyBip01_AndKeepsTheOldOne()
	{
		var collection = Collection();
		var character = Obj("Character");
		var stray = Obj("Bip01", Obj("Other", character));
		// With only Other/Bip01 present, the stray bone is taken. Each later call adds a preferred
		// parent, and a bare object leaves the last choice in place.
		collection.UpdateRootBip01(character);
		Assert.Same(stray.transform, collection.RefRootBip01);
		var foot = Obj("Bip01", Obj("DM_FOOT_CENTER", character));
		collection.UpdateRootBip01(character);
		Assert.Same(foot.transform, collection.RefRootBip01);
		var root = Obj("Bip01", Obj("DM_ROOT", character));
		collection.UpdateRootBip01(character);
		Assert.Same(root.transform, collection.RefRootBip01);
		collection.UpdateRootBip01(Obj("Bare"));
		Assert.Same(root.transform, collection.RefRootBip01);
	}

	[Fact]
	public void Update_SamplesTheClipBeforeTheNodes_UnlessBlocked()
	{
		var character = Character(V(0, 0, 0), V(0, 1, 0), V(0, 1, 0));
		var collection = Collection();
		// Bip01's local x runs from 0 to 10 over one second. At 0.5 it stands at world (5,1,0),
		// and the under-feet effect is expected at (5,0,0).
		collection.AnimClip = Clip("DM_ROOT/Bip01", "localPosition.x", 1, 10);
		var effect = Effect(collection, Binding.BT_UnderFeet, directBinding: true);
		Begin(collection, character);
		Play(0.5f, collection);
		Near(V(5, 0, 0), effect.transform.position);
		collection.SetBlockUpdate(true);
		// With updates blocked, time 1 would put x at 10. The bone staying at 5 shows the clip was
		// not sampled.
		Play(1, collection);
		Near(V(5, 1, 0), collection.RefRootBip01.position);
		Near(V(5, 0, 0), effect.transform.position);
	}

	[Fact]
	public void Awake_HidesTheReferenceObjectWhenPlaying_ShowsItInEditMode()
	{
		foreach (var playing in new[] { true, false })
		{
			// One pass runs as a playing build and one as the editor in edit mode.
			Host.Start(editor: !playing, playing: playing);
			var character = Obj("Character");
			var go = Obj("Collection");
			// The object is inactive while the component is added, since Awaken skips inactive
			// objects. This lets RefObjectNode be set before SetActive(true) brings Awake.
			go.SetActive(false);
			go.AddComponent<AnimNodeCollection>().RefObjectNode = character;
			go.SetActive(true);
			Assert.Equal(!playing, character.activeInHierarchy);
		}
	}

	[Fact]
	public void GetMaxPlayingTime_IsTheLongestOfTheClipAndTheNodes()
	{
		var collection = Collection();
		Assert.Equal(0, collection.GetMaxPlayingTime());
		// A clip alone gives 0 until RefObjectNode is set. After that its length, 2, counts, and a
		// node's 3-second clip raises the maximum to 3.
		collection.AnimClip = Clip("", "localPosition.x", 2, 1);
		Assert.Equal(0, collection.GetMaxPlayingTime());
		collection.RefObjectNode = Obj("Character");
		Assert.Equal(2, collection.GetMaxPlayingTime());
		Obj("Node", collection.gameObject).AddComponent<GenericAnimNode>().AnimClip = Clip("", "localPosition.x", 3, 1);
		Assert.Equal(3, collection.GetMaxPlayingTime());
	}

	[Fact]
	public void MakeUniqueName_TakesTheFirstFreeSuffix()
	{
		var collection = Collection();
		Obj("fx", collection.gameObject);
		Obj("fx_0", collection.gameObject);
		var duplicate = Obj("fx", collection.gameObject);
		var unique = Obj("smoke", collection.gameObject);
		// fx and fx_0 are already taken under the collection, so the duplicate is expected to get
		// the first free suffix, fx_1. The name smoke is left as it is.
		collection.MakeUniqueName(duplicate);
		collection.MakeUniqueName(unique);
		Assert.Equal("fx_1", duplicate.name);
		Assert.Equal("smoke", unique.name);
	}

	[Fact]
	public void DestroyEffect_DetachesAndHidesAtOnce_DestroysAtTheEndOfTheFrame()
	{
		var collection = Collection();
		collection.transform.parent = Obj("Root").transform;
		collection.DestroyEffect();
		Assert.Null(collection.transform.parent);
		Assert.False(collection.gameObject.activeInHierarchy);
		// The implicit bool is still true here, because the destroy waits for the end of the
		// frame.
		Assert.True(collection);
		Host.Frame(0.1f);
		Assert.False(collection);
	}

	[Fact]
	public void GenericAnimNode_SamplesItsClipOnItsNode()
	{
		var collection = Collection();
		var node = Obj("Node", collection.gameObject).AddComponent<GenericAnimNode>();
		node.Node = Obj("Target");
		node.AnimClip = Clip("", "localPosition.y", 2, 4);
		Play(1, collection, node);
		// Halfway through the 2-second clip, y is at 2 of its 4.
		Near(V(0, 2, 0), node.Node.transform.localPosition);
		Assert.Equal(2, node.GetPlayingTime());
		node.AnimClip = null;
		Assert.Equal(0, node.GetPlayingTime());
	}

	[Fact]
	public void EffectsBelowTheQuality_AreDeactivatedAtBeginAndAtUpdate()
	{
		var collection = Collection();
		var necessary = Effect(collection, Binding.BT_Ground);
		var optional = Effect(collection, Binding.BT_Ground);
		optional.Level = EffectAnimNode.EffectLevel.EL_Optional;
		NodeCollectionManager.instance.GlobalEffectQuality = NodeCollectionManager.EffectQuality.EQ_Medium;
		Begin(collection, Obj("Character"));
		Assert.False(optional.gameObject.activeInHierarchy);
		Assert.True(necessary.gameObject.activeInHierarchy);
		// Dropping to Low after Begin must hide the necessary effect during the next Update, not
		// only at Begin.
		NodeCollectionManager.instance.GlobalEffectQuality = NodeCollectionManager.EffectQuality.EQ_Low;
		Play(0.1f, collection);
		Assert.False(necessary.gameObject.activeInHierarchy);
	}

	[Fact]
	public void CheckActive_FollowsTheQualityTable()
	{
		var effect = Effect(Collection(), Binding.BT_Ground);
		// Rows High, Medium, Low; columns Necessary, Optional, Persist.
		var shown = new[] { "111", "101", "001" };
		// At High all three levels show, at Medium Optional is hidden, and at Low only Persist
		// shows.
		for (int quality = 0; quality < 3; quality++)
		{
			NodeCollectionManager.instance.GlobalEffectQuality = (NodeCollectionManager.EffectQuality)quality;
			for (int level = 0; level < 3; level++)
				Assert.Equal(shown[quality][level] == '1', effect.CheckActive((EffectAnimNode.EffectLevel)level));
		}
	}

	[Fact]
	public void OnBegin_BindsTheBoneFromTheMapElseThePath_AndLogsAMissingCurAimTran()
	{
		var character = Character(V(0, 0, 0), V(0, 1, 0), V(1, 1, 0));
		var collection = Collection();
		var socket = Effect(collection, Binding.BT_BoneSocket);
		Effect(collection, Binding.BT_Transfrom);
		var mapped = Obj("Mapped");
		var log = new StringWriter();
		// Debug.Log writes to Console, so redirecting Console catches the log line.
		Console.SetOut(log);
		// The map holds the hand's path but no CurAimTran key. The socket should take the mapped
		// object, and the Transfrom effect should log its missing aim.
		Begin(collection, character, new Dictionary<string, Transform> { { "DM_ROOT/Bip01/Hand", mapped.transform } });
		Assert.Same(mapped, socket.TargetNode);
		Assert.Contains("failed to find CurAimTran!!!", log.ToString());
		Begin(collection, character);
		Assert.Same(character.transform.Find("DM_ROOT/Bip01/Hand").gameObject, socket.TargetNode);
		socket.TargetNodeName = "Nowhere";
		// A name with no matching bone and no map entry is expected to leave TargetNode null.
		Begin(collection, character);
		Assert.Null(socket.TargetNode);
	}

	[Fact]
	public void BoneSocket_MovesTheBoneOffsetToTheCharacter_InAGameBuild()
	{
		var effect = BoneSocketExample();
		Host.Frame(0.1f);
		// The effect is expected at (12,2,0) in a playing game build, with the collection taking
		// the character's scale of 2.
		Near(V(12, 2, 0), effect.transform.position);
		Near(V(2, 2, 2), effect.Collection.transform.localScale);
	}

	[Fact]
	public void GroundAndTransfrom_ArePlacedWhenPlayStarts_UnderFeetEveryFrame()
	{
		var character = Character(V(1, 0, 0), V(1, 1, 0), V(1, 1, 0));
		var collection = Collection();
		var ground = Effect(collection, Binding.BT_Ground);
		var feet = Effect(collection, Binding.BT_UnderFeet);
		var transfrom = Effect(collection, Binding.BT_Transfrom);
		var aim = Obj("Aim");
		aim.transform.position = V(7, 0, 7);
		Begin(collection, character, new Dictionary<string, Transform> { { "CurAimTran", aim.transform } });
		// At play time 0 the ground and transfrom effects are expected to still be at the origin,
		// and at 0.5 to take the character's and the aim's places. They then stay put when both
		// move, while the under-feet effect follows to (3,0,0).
		Play(0, collection, ground, feet, transfrom);
		Near(V(0, 0, 0), ground.transform.position);
		Near(V(0, 0, 0), transfrom.transform.position);
		Play(0.5f, collection, ground, feet, transfrom);
		Near(V(1, 0, 0), ground.transform.position);
		Near(V(7, 0, 7), transfrom.transform.position);
		character.transform.position = V(3, 0, 0);
		aim.transform.position = V(8, 0, 8);
		Play(1, collection, ground, feet, transfrom);
		Near(V(1, 0, 0), ground.transform.position);
		Near(V(7, 0, 7), transfrom.transform.position);
		Near(V(3, 0, 0), feet.transform.position);
	}

	[Fact]
	public void DirectBinding_PutsTheEffectsOnTheBones()
	{
		var character = Character(V(10, 5, 0), V(1, 3, 0), V(3, 2, 0));
		var collection = Collection();
		var socket = Effect(collection, Binding.BT_BoneSocket, directBinding: true);
		var ground = Effect(collection, Binding.BT_Ground, directBinding: true);
		Begin(collection, character);
		Play(0.5f, collection, socket, ground);
		// Direct binding puts the socket at the hand's world position, and puts the ground effect
		// at the root bone's x and z with y at 0.
		Near(V(3, 2, 0), socket.transform.position);
		Near(V(1, 0, 0), ground.transform.position);
	}

	[Fact]
	public void EditorPlacement_ScalesTheNode_AndInAnimationModeTakesLocalOffsets()
	{
		Host.Start(editor: true);
		var socket = BoneSocketExample();
		Host.Frame(0.1f);
		Near(V(12, 2, 0), socket.transform.position);
		// In the editor while playing, the scale 2 is expected on the effect node itself, leaving
		// the collection at scale 1.
		Near(V(2, 2, 2), socket.transform.localScale);
		Near(V(1, 1, 1), socket.Collection.transform.localScale);

		Host.Start(editor: true, playing: false);
		var collection = Collection();
		var ground = Effect(collection, Binding.BT_Ground);
		Begin(collection, Character(V(1, 0, 1), V(2, 1, 3), V(2, 1, 3)));
		AnimationMode.StartAnimationMode();
		Selection.activeGameObject = collection.gameObject;
		Play(0.5f, collection, ground);
		// The expected (1,0,2) equals the root bone's x and z, (2,3), minus the character's,
		// (1,1), with y at 0.
		Near(V(1, 0, 2), ground.transform.localPosition);
	}

	[Fact]
	public void TargetNodeName_FindsTheBoneByNameAtAwake()
	{
		var character = Character(V(0, 0, 0), V(0, 1, 0), V(1, 1, 0));
		var collection = Collection();
		collection.RefObjectNode = character;
		var go = Obj("Effect", collection.gameObject);
		// The object is inactive so that Awake waits until the target name is set.
		go.SetActive(false);
		var effect = go.AddComponent<EffectAnimNode>();
		effect.SetTargetNodeName("Hand");
		go.SetActive(true);
		Assert.Same(character.transform.Find("DM_ROOT/Bip01/Hand").gameObject, effect.TargetNode);
	}

	[Fact]
	public void CameraNode_FollowsTheCharacterAndSwitchesCameras()
	{
		var main = NewCamera("Main", "MainCamera");
		var collection = Collection();
		var node = Obj("Camera Node", collection.gameObject).AddComponent<CameraAnimNode>();
		var own = NewCamera("Own", parent: node.gameObject);
		var character = Obj("Character");
		character.transform.position = V(4, 0, 2);
		// This is 90 degrees of yaw, about y.
		character.transform.rotation = Quaternion.Euler(0, 90, 0);
		Begin(collection, character);
		Host.Frame(0.1f);
		Near(V(4, 0, 2), node.transform.position);
		// Only the y component of the two quaternions is compared.
		Assert.Equal(character.transform.rotation.y, node.transform.rotation.y, 3);
		Assert.True(main.enabled);
		Assert.False(own.enabled);
		node.Triggered = true;
		Host.Frame(0.1f);
		Assert.False(main.enabled);
		Assert.True(own.enabled);
	}

	[Fact]
	public void CameraNode_WithoutTheMainCameraOrACharacter_DoesNothing()
	{
		var collection = Collection();
		var node = Obj("Camera Node", collection.gameObject).AddComponent<CameraAnimNode>();
		var own = NewCamera("Own", parent: node.gameObject);
		var character = Obj("Character");
		character.transform.position = V(4, 0, 2);
		Begin(collection, character);
		Host.Frame(0.1f);
		// With no camera tagged MainCamera, the node is expected to stay at the origin, and its
		// own camera stays enabled.
		Near(V(0, 0, 0), node.transform.position);
		Assert.True(own.enabled);

		Host.Start();
		var main = NewCamera("Main", "MainCamera");
		collection = Collection();
		node = Obj("Camera Node", collection.gameObject).AddComponent<CameraAnimNode>();
		own = NewCamera("Own", parent: node.gameObject);
		// Here the main camera exists but the character is null, and neither camera is expected to
		// be switched off.
		Begin(collection, null);
		Host.Frame(0.1f);
		Assert.True(main.enabled);
		Assert.True(own.enabled);
	}

	[Fact]
	public void OnPreUpdate_SmoothsTheMainCameraTowardTheNodeFor23Seconds()
	{
		var main = NewCamera("Main", "MainCamera");
		var collection = Collection();
		var node = Obj("Camera Node", collection.gameObject).AddComponent<CameraAnimNode>();
		NewCamera("Own", parent: node.gameObject);
		var character = Obj("Character");
		character.transform.position = V(10, 0, 0);
		Begin(collection, character);
		// The first frame runs Start. After OnPreUpdate, one more second must move the main
		// camera's x toward 10 without passing it. After 25 more seconds it must have stopped.
		Host.Frame(1);
		node.OnPreUpdate();
		var before = main.transform.position.x;
		Host.Frame(1);
		Assert.InRange(main.transform.position.x, before + 0.01f, 10);
		for (int second = 0; second < 25; second++)
			Host.Frame(1);
		var stopped = main.transform.position;
		Host.Frame(1);
		Near(stopped, main.transform.position);
	}

	[Fact]
	public void Manager_IsFoundByName_ElseCreatedAndKeptAcrossScenes()
	{
		// The first read is expected to create an object named NodeCollectionManager, and
		// LoadScene keeps it. Host.Start clears even kept objects, so the next lookup finds the
		// one placed in the scene.
		var manager = NodeCollectionManager.instance;
		Assert.Same(GameObject.Find("NodeCollectionManager"), manager.gameObject);
		Host.LoadScene();
		Assert.Same(manager, NodeCollectionManager.instance);
		Assert.True(manager);
		Host.Start();
		var inScene = Obj("NodeCollectionManager").AddComponent<NodeCollectionManager>();
		Assert.Same(inScene, NodeCollectionManager.instance);
	}

	[Fact]
	public void EditorManager_UpdatesOnlyTheSelectedCollectionInAnimationMode()
	{
		// In editor mode Host.Start also runs [InitializeOnLoad] static constructors. This is how
		// EditorNodeCollectionManager's constructor gets to set NodeCollectionManager.type.
		Host.Start(editor: true, playing: false);
		var (selected, other) = (BoneSocketExample(), BoneSocketExample());
		AnimationMode.StartAnimationMode();
		Selection.activeGameObject = selected.Collection.gameObject;
		Host.Frame(0.1f);
		// Only the selected collection is expected to move its effect, while the other keeps local
		// (0,0,0).
		Near(V(-7, -3, 0), selected.transform.localPosition);
		Near(V(0, 0, 0), other.transform.localPosition);
		AnimationMode.StopAnimationMode();
		// Out of animation mode, the reset position must survive a frame.
		selected.transform.localPosition = Vector3.zero;
		Host.Frame(0.1f);
		Near(V(0, 0, 0), selected.transform.localPosition);

		Host.Start();
		(selected, other) = (BoneSocketExample(), BoneSocketExample());
		Host.Frame(0.1f);
		// As a game build, both collections place their effects with no selection needed.
		Near(V(12, 2, 0), selected.transform.position);
		Near(V(12, 2, 0), other.transform.position);
	}
}
