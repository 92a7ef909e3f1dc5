/*
 * Declares IslandShape, a byte-backed enum whose zero default is Round.
 */
namespace UltimateProceduralUnderwaterAndIslands
{
    using UnityEngine;

    public enum IslandShape : byte
    {
        Round,
        Archipelago,
        Harbor,
        Atoll,
        Plateau,
        Peninsula,
    }
}
