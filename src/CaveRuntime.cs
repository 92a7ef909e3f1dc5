/*
 * Declares two byte-backed enums, CaveStartPlacement and CaveDigMode, each with two values and no
 * behavior of its own.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using UnityEngine.Rendering;
namespace UltimateProceduralUnderwaterAndIslands
{
    public enum CaveStartPlacement : byte
    {
        AboveSurface,
        BelowSurface,
    }

    public enum CaveDigMode : byte
    {
        Carve,
        Build,
    }
}
