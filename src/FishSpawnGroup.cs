/*
 * Holds the settings for one fish spawn group: the prefabs to pick from, how many to place, their
 * spacing, the depth band, the scale range and the facing. GetDepthFractions turns the chosen
 * depth zone into lower and upper fractions of the swim band, where 0 is the seabed side and 1 is
 * the surface.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Being serializable lets lists of groups be edited inline in the inspector.
    /// </summary>
    [System.Serializable]
    public sealed class FishSpawnGroup
    {
        [Tooltip("Label for this group in the inspector.")]
        public string name = "Fish";

        [Tooltip("Creature prefabs to pick from. Add swimmer controllers on the prefabs for movement.")]
        public List<GameObject> prefabs = new List<GameObject>();

        [Tooltip("How many creatures to try placing from this group.")]
        [Min(0)] public int count = 8;

        [Tooltip("Minimum horizontal gap between creatures in this group (metres).")]
        [Min(0f)] public float minSpacing = 2.5f;

        [Header("Depth")]
        [Tooltip("Quick preset for vertical placement inside the water column.")]
        public FishSpawnDepthZone depthZone = FishSpawnDepthZone.MidWater;

        [Tooltip("0 = seabed side of the swim band, 1 = just under the surface. Used when Depth Zone = Custom.")]
        [Range(0f, 1f)] public float depthMinFraction = 0.25f;

        [Tooltip("Upper end of the depth band. Used when Depth Zone = Custom.")]
        [Range(0f, 1f)] public float depthMaxFraction = 0.75f;

        [Header("Size")]
        [Min(0.001f)] public float scaleMin = 0.9f;
        [Min(0.001f)] public float scaleMax = 1.1f;

        [Header("Orientation")]
        [Tooltip("Random horizontal facing when spawned.")]
        public bool randomYRotation = true;

        /// <summary>
        /// The preset bands keep a margin at both ends. For example, NearSurface spans 0.72 to
        /// 0.94, so it never reaches 1.
        /// </summary>
        public void GetDepthFractions(out float minT, out float maxT)
        {
            switch (depthZone)
            {
                case FishSpawnDepthZone.NearSurface:
                    minT = 0.72f;
                    maxT = 0.94f;
                    break;
                case FishSpawnDepthZone.MidWater:
                    minT = 0.32f;
                    maxT = 0.68f;
                    break;
                case FishSpawnDepthZone.NearBottom:
                    minT = 0.04f;
                    maxT = 0.28f;
                    break;
                default:
                    // Custom values are ordered here, so entering 0.8 and 0.3 still yields a band
                    // from 0.3 to 0.8.
                    minT = Mathf.Min(depthMinFraction, depthMaxFraction);
                    maxT = Mathf.Max(depthMinFraction, depthMaxFraction);
                    break;
            }
        }
    }
}
