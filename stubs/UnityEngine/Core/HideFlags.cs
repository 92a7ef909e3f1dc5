// Stand-in for the Unity engine: HideFlags (how an object shows in the editor and whether it is saved).
using System;

namespace UnityEngine
{
    /// <summary>Bit mask that controls object destruction, saving and visibility in the editor.</summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = DontSaveInEditor | DontSaveInBuild | DontUnloadUnusedAsset,
        HideAndDontSave = HideInHierarchy | DontSave | NotEditable
    }
}
