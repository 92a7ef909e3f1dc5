/*
 * Declares three int-backed enums for landscape coloring, flatten shape and deform type; each
 * defaults to its first value.
 */
namespace UltimateProceduralUnderwaterAndIslands
{
    using UnityEngine;
    using UnityEngine.InputSystem;

    public enum LandscapeColoringMode
    {
        HeightGradient,
        TextureLayers,
    }

    public enum LandscapeFlattenShape
    {
        Box,
        RoundedBox,
        Capsule,
    }

    public enum LandscapeDeformType
    {
        Carve,
        Fill,
        Flatten,
    }
}
