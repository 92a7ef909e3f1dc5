/*
 * Declares PropPlacementZone, an int-backed enum whose zero default is Anywhere.
 */
namespace UltimateProceduralUnderwaterAndIslands
{
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.InputSystem;

    public enum PropPlacementZone
    {
        Anywhere,
        Island,
        Underwater,
    }
}
