using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Holds the digging a player did so it survives Play mode (Unity rolls
    /// scene-object changes back on exit).
    ///
    /// On Start() the list is replayed onto the terrain. For save files use
    /// LandscapeDestructionStore (JSON files) instead.
    /// </summary>
    [CreateAssetMenu(menuName = "BelnoDor/Ultimate Procedural Underwater And Islands/Landscape Dig Info", fileName = "LandscapeDigInfo")]
    public sealed class LandscapeDigInfo : ScriptableObject
    {
        [Tooltip("Every digging operation, in the order it was applied. Replayed onto the terrain on load.")]
        public List<LandscapeDeformOperation> operations = new List<LandscapeDeformOperation>();

        /// <summary>
        /// Reports 0 when the serialized list is null, so callers can test Count without a null
        /// check.
        /// </summary>
        public int Count => operations == null ? 0 : operations.Count;

        /// <summary>Replace the whole list with a snapshot (mutates in place — keeps the live reference).</summary>
        public void SetOperations(IReadOnlyList<LandscapeDeformOperation> ops)
        {
            // The list is cleared and refilled rather than replaced, so anyone holding a reference
            // to operations sees the new snapshot.
            if (operations == null) operations = new List<LandscapeDeformOperation>();
            operations.Clear();
            if (ops == null) return;
            // Copies element by element; the stored order is the replay order, so the snapshot
            // order must be kept.
            for (int i = 0; i < ops.Count; i++) operations.Add(ops[i]);
        }

        public void Clear()
        {
            operations?.Clear();
        }
    }
}
