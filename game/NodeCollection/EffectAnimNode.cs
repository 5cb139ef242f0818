/*
 * Each frame, first checks the node's level against the global effect quality, then samples its
 * clip through the base class and moves this node's own transform by binding type. The editor and
 * the built game use separate placement rules. OnBegin prepares per-play state: it resolves the
 * bone for BT_BoneSocket, captures the aim transform for BT_Transfrom and clears
 * OldCurrentPlayTime. OnUpdate stores CurrentPlayTime in OldCurrentPlayTime at the end of each
 * call. The ground and transfer placements compare the two to act once, on the frame time first
 * rises above 0. Most placements need Collection.RefObjectNode, and several also need
 * Collection.RefRootBip01.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.ComponentModel;

namespace NodeCollection
{
    /// <summary>
    /// Places its Node by binding type and hides itself when its level is below the global quality.
    /// </summary>
    public class EffectAnimNode : GenericAnimNode
    {
        // 绑定类型，1.地面道具 2.脚下特效 3.骨骼绑定
        public enum BindingType
        {
            /// <summary>
            /// Values run from 0 for BT_Ground to 4 for BT_QTE; BT_QTE matches no placement branch
            /// below, so such a node only samples its clip.
            /// </summary>
            [DescriptionAttribute("地面")]      BT_Ground = 0,
            [DescriptionAttribute("脚底")]      BT_UnderFeet,
            [DescriptionAttribute("骨骼点")]    BT_BoneSocket,
            [DescriptionAttribute("位移")]      BT_Transfrom,
            [DescriptionAttribute("QTE")]       BT_QTE
        }
        
        /// <summary>
        /// CheckActive tests levels by equality only, so their numeric order does not rank them.
        /// </summary>
        public enum EffectLevel
        {
            [DescriptionAttribute("必要")]      EL_Necessary = 0,
            [DescriptionAttribute("可选")]      EL_Optional,
            [DescriptionAttribute("保留")]      EL_Persist
        }

        /// <summary>
        /// Defaults to EL_Necessary, value 0. It is checked in both OnBegin and OnUpdate.
        /// </summary>
        public EffectLevel Level;
        // 直接绑定，强制绑定到主骨骼
        public bool DirectBinding = false;
        // 类型
        public BindingType Type = BindingType.BT_UnderFeet;
        // 绑定的骨骼节点
        public GameObject TargetNode;
        /// <summary>
        /// Set only in OnBegin for BT_Transfrom, from the "CurAimTran" entry of transMap.
        /// </summary>
        Transform CurAimTran = null;

        /// <summary>
        /// Used two ways. UpdateTargetNode searches the whole tree for this name, while OnBegin
        /// uses it as a transMap key and then as a Find path.
        /// </summary>
        [HideInInspector]
        public System.String TargetNodeName;

        public void SetTargetNodeName(System.String name)
        {
            TargetNodeName = name;
        }

        public System.String GetTargetNodeName()
        {
            return TargetNodeName;
        }

        /// <summary>
        /// Looks up the bone by name again because the stored TargetNode reference can go stale
        /// when the character changes.
        /// </summary>
        public void UpdateTargetNode()
        {
            // 实时修复 绑定骨骼名
            if (TargetNodeName != "" && Collection.RefObjectNode != null)
            {
                // FindFirstByName returns null when no object has the name, so TargetNode is
                // cleared rather than kept.
                TargetNode = AnimNodeCollection.FindFirstByName(Collection.RefObjectNode, TargetNodeName);
            }
        }
        
        void Awake() {
            // With an empty TargetNodeName the serialized TargetNode is left as it is.
            UpdateTargetNode();
        }

        /// <summary>
        /// Persist always shows; High shows every level; Medium shows only Necessary; Low shows
        /// only Persist.
        /// </summary>
        public bool CheckActive(EffectLevel l)
        {
            if (l == EffectLevel.EL_Persist)
            {
                return true;
            }
            else if (NodeCollectionManager.instance.GlobalEffectQuality == NodeCollectionManager.EffectQuality.EQ_High)
            {
                return true;
            }
            else if (NodeCollectionManager.instance.GlobalEffectQuality == NodeCollectionManager.EffectQuality.EQ_Medium && l == EffectLevel.EL_Necessary)
            {
                return true;
            }
            
            // Reached for EL_Optional below High, and for EL_Necessary at any quality other than
            // High or Medium; for example, Medium with EL_Optional gives false.
            return false;
        }

        float OldCurrentPlayTime = 0;
        public override void OnBegin(Dictionary<string, Transform> transMap)
        {
            if (!CheckActive(this.Level))
            {
                // Once deactivated, the node is no longer updated, so it stays hidden even if
                // quality rises later.
                if (this.gameObject.activeInHierarchy)
                {
                    this.gameObject.SetActive(false);
                }
                return;
            }
            // Runs only when the collection has a reference object; otherwise TargetNode keeps
            // whatever UpdateTargetNode or the inspector set.
            if (Type == BindingType.BT_BoneSocket && Collection.RefObjectNode != null)
            {
                Transform tran = null;
                // The transMap entry wins; otherwise Find takes TargetNodeName as a path relative
                // to the reference object, not a deep name search.
                transMap.TryGetValue(TargetNodeName, out tran);
                if (tran == null)
                {
                    tran = Collection.RefObjectNode.transform.Find(TargetNodeName);
                }
                if (tran != null)
                {
                    TargetNode = tran.gameObject;
                }
                else
                {
                    // Cleared on a miss, which switches off bone-socket placement because those
                    // branches require a non-null TargetNode.
                    TargetNode = null;
                }
            }

            if (Type == BindingType.BT_Transfrom && Collection.RefObjectNode != null)
            {
                Transform tran = null;
                // A missing entry only logs. The null CurAimTran then makes the start-of-play
                // placement use the character position.
                transMap.TryGetValue("CurAimTran", out tran);
                if (tran == null)
                {
                    Debug.Log("failed to find CurAimTran!!!");
                }
                CurAimTran = tran;
            }

            // Reset so the first-frame placements run again when playback starts.
            OldCurrentPlayTime = 0;
        }

        void OnEditorMode()
        {
            // Application.isEditor is also true in editor play mode, so these rules apply there
            // too, with animationMode choosing the preview branches.
            bool animationMode = NodeCollectionManager.instance.InAnimationMode();
            // Ground effects are placed only on the frame playback leaves 0, so they then stay
            // where the character stood.
            if (Type == BindingType.BT_Ground && Collection.RefObjectNode != null && OldCurrentPlayTime == 0 && CurrentPlayTime > 0)
            {
                if (animationMode && Collection.RefRootBip01 != null)
                {
                    var newPo = Collection.RefRootBip01.position;
                    newPo -= Collection.RefObjectNode.transform.position;
                    // y set to 0 keeps the effect on the ground plane, for example a root bone at
                    // (2, 1, 3) with the character at (1, 0, 1) gives a local position of (1, 0,
                    // 2).
                    newPo.y = 0;

                    this.transform.localPosition = newPo;
                }
                else if (DirectBinding)
                {
                    // Snaps to the root bone in world space, then zeroes the local height. For
                    // example, root bone (2, 1, 3) under an identity parent gives (2, 0, 3).
                    if (Collection.RefRootBip01 != null)
                    {
                        this.transform.position = Collection.RefRootBip01.position;
                        var newPo = this.transform.localPosition;
                        newPo.y = 0;
                        this.transform.localPosition = newPo;
                    }
                }
                else
                {
                    // Copies the character's world position and rotation but its local scale, so
                    // the result matches only when both parents share scale.
                    this.transform.position = Collection.RefObjectNode.transform.position;
                    this.transform.rotation = Collection.RefObjectNode.transform.rotation;
                    this.transform.localScale = Collection.RefObjectNode.transform.localScale;
                }
            }
            // Unlike ground effects, under-feet effects are placed on every update, so they keep
            // following the character.
            if (Type == BindingType.BT_UnderFeet && Collection.RefObjectNode != null)
            {
                if (animationMode)
                {
                    if (Collection.RefRootBip01 != null)
                    {
                        var newPo = Collection.RefRootBip01.position;
                        newPo -= Collection.RefObjectNode.transform.position;
                        newPo.y = 0;

                        this.transform.localPosition = newPo;
                    }
                }
                else if (DirectBinding)
                {
                    if (Collection.RefRootBip01 != null)
                    {
                        this.transform.position = Collection.RefRootBip01.position;
                        var newPo = this.transform.localPosition;
                        newPo.y = 0;
                        this.transform.localPosition = newPo;
                    }
                }
                else
                {
                    this.transform.position = Collection.RefObjectNode.transform.position;
                    this.transform.rotation = Collection.RefObjectNode.transform.rotation;
                    this.transform.localScale = Collection.RefObjectNode.transform.localScale;
                }
            }
            // In animation mode the offset is assigned as a local position, so it assumes the
            // collection sits at an unrotated, unscaled origin.
            if (Type == BindingType.BT_BoneSocket && TargetNode != null && Collection.RefObjectNode != null)
            {
                if (animationMode)
                {
                    // Subtracting the character position turns the bone's world position into an
                    // offset from the character.
                    var toPos = TargetNode.transform.position;

                    toPos -= Collection.RefObjectNode.transform.position;

                    this.transform.localPosition = toPos;
                }
                else if (DirectBinding)
                {
                    // Only position follows the bone; rotation and scale keep their current
                    // values.
                    this.transform.position = TargetNode.transform.position;
                }
                else
                {
                    // The offset from the root bone moves to the character, keeping the bone's
                    // height. For example bone (3, 2, 0), root bone (1, 0, 0), character (10, 5,
                    // 0) gives (12, 2, 0).
                    var toPos = TargetNode.transform.position;
                    // Without a root bone this branch moves nothing, so the node stays where it
                    // was.
                    if (Collection.RefRootBip01 != null)
                    {
                        toPos -= Collection.RefRootBip01.transform.position;
                        toPos.y += Collection.RefRootBip01.transform.position.y;

                        toPos += Collection.RefObjectNode.transform.position;
                        toPos.y -= Collection.RefObjectNode.transform.position.y;
                        this.transform.position = toPos;
                        this.transform.rotation = Collection.RefObjectNode.transform.rotation;
                        this.transform.localScale = Collection.RefObjectNode.transform.localScale;
                    }
                }
            }

            if (Type == BindingType.BT_Transfrom && Collection.RefObjectNode != null)
            {
                if (animationMode)
                {
                    // While previewing, the node follows the character on every frame, and only
                    // when a root bone has been found.
                    if (Collection.RefRootBip01 != null)
                    {
                        this.transform.position = Collection.RefObjectNode.transform.position;
                        this.transform.rotation = Collection.RefObjectNode.transform.rotation;
                        this.transform.localScale = Collection.RefObjectNode.transform.localScale;
                    }
                }
                else if (OldCurrentPlayTime == 0 && CurrentPlayTime > 0)
                {
                    if (CurAimTran == null)
                    {
                        this.transform.position = Collection.RefObjectNode.transform.position;
                    }
                    else
                    {
                        this.transform.position = CurAimTran.position;
                    }
                }
            }
        }
        
        void OnGameMode()
        {
            // Same first-frame gate as the editor path, without the animation-mode preview branch.
            if (Type == BindingType.BT_Ground && Collection.RefObjectNode != null && OldCurrentPlayTime == 0 && CurrentPlayTime > 0)
            {
                if (DirectBinding)
                {
                    if (Collection.RefRootBip01 != null)
                    {
                        this.transform.position = Collection.RefRootBip01.position;
                        var newPo = this.transform.localPosition;
                        newPo.y = 0;
                        this.transform.localPosition = newPo;
                    }
                }
                else
                {
                    this.transform.position = Collection.RefObjectNode.transform.position;
                    this.transform.rotation = Collection.RefObjectNode.transform.rotation;
                    this.transform.localScale = Collection.RefObjectNode.transform.localScale;
                }
            }
            if (Type == BindingType.BT_UnderFeet && Collection.RefObjectNode != null)
            {
                // The DirectBinding result depends on the parent's transform, since only the local
                // y is zeroed.
                if (DirectBinding)
                {
                    if (Collection.RefRootBip01 != null)
                    {
                        this.transform.position = Collection.RefRootBip01.position;
                        var newPo = this.transform.localPosition;
                        newPo.y = 0;
                        this.transform.localPosition = newPo;
                    }
                }
                else
                {
                    this.transform.position = Collection.RefObjectNode.transform.position;
                    this.transform.rotation = Collection.RefObjectNode.transform.rotation;
                    this.transform.localScale = Collection.RefObjectNode.transform.localScale;
                }
            }
            if (Type == BindingType.BT_BoneSocket && TargetNode != null && Collection.RefObjectNode != null)
            {
                
                // Position-only snap to the bone, as in the editor.
                if (DirectBinding)
                {
                    this.transform.position = TargetNode.transform.position;
                }
                else
                {
                    
                    var toPos = TargetNode.transform.position;

                    if (Collection.RefRootBip01 != null)
                    {
                        toPos -= Collection.RefRootBip01.transform.position;
                        toPos.y += Collection.RefRootBip01.transform.position.y;
                        toPos += Collection.RefObjectNode.transform.position;
                        toPos.y -= Collection.RefObjectNode.transform.position.y;
                        // Unlike the editor path, this scales the parent, which is the collection,
                        // rather than this node; first, so that it does not move the position set below.
                        this.transform.parent.transform.localScale = Collection.RefObjectNode.transform.localScale;
                        this.transform.position = toPos;
                        this.transform.rotation = Collection.RefObjectNode.transform.rotation;
                    }
                }
            }

            // Placed once, on the first frame past 0, at the aim transform when OnBegin found one.
            if (Type == BindingType.BT_Transfrom && Collection.RefObjectNode != null && OldCurrentPlayTime == 0 && CurrentPlayTime > 0)
            {
                if (CurAimTran == null)
                {
                    this.transform.position = Collection.RefObjectNode.transform.position;
                }
                else
                {
                    this.transform.position = CurAimTran.transform.position;
                }
            }
        }

        public override void OnUpdate()
        {
            // Tested every frame, so lowering the global quality hides the node during play;
            // nothing in this class activates it again.
            if (!CheckActive(this.Level))
            {
                if (this.gameObject.activeInHierarchy)
                {
                    this.gameObject.SetActive(false);
                }
                return;
            }
            
            // A null Node skips both clip sampling and placement, though the play time is still
            // recorded below.
            if (Node != null)
            {
                base.OnUpdate();
                
                // Placement runs after base.OnUpdate has sampled the clip, so it overrides any
                // position the clip set on this node.
                if (Application.isEditor)
                {
                    OnEditorMode();
                }
                else
                {
                    OnGameMode();
                }
            }

            // Recorded even when Node is null, so the start-of-playback test fires only on the one
            // frame where time first rises above 0.
            OldCurrentPlayTime = this.CurrentPlayTime;
        }
    }
}
