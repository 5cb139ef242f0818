using UnityEditor;

namespace NodeCollection
{
    /// <summary>
    /// Installed when the editor loads scripts, so the manager added through NodeCollectionManager.type
    /// follows the editor's animation mode and selection.
    /// </summary>
    [InitializeOnLoad]
    public class EditorNodeCollectionManager : NodeCollectionManager
    {
        static EditorNodeCollectionManager()
        {
            type = typeof(EditorNodeCollectionManager);
        }

        public override bool InAnimationMode()
        {
            return AnimationMode.InAnimationMode();
        }

        public override UnityEngine.Object SelectObject()
        {
            return Selection.activeGameObject;
        }
    }
}
