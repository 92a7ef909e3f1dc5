/*
 * Gathers the baked deform operations held by the cave and island modules on one landscape object
 * and hands them to that landscape's deformer as a single fresh list, caves first and islands
 * second; without the rebuild flag the caller still has to regenerate the landscape.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Collects baked deform operations (caves and islands) from a landscape's modules and
    /// pushes them into its deformer, so every producer stays one call away from the world.
    /// </summary>
    public static class LandscapeBakedEdits
    {
        /// <summary>
        /// Appends without clearing into, and finds modules with GetComponent, so only modules on
        /// the landscape object itself are included.
        /// </summary>
        public static void Collect(List<LandscapeDeformOperation> into, Component landscapeRoot)
        {
            if (into == null || landscapeRoot == null)
            {
                return;
            }

            CavesModule caves = landscapeRoot.GetComponent<CavesModule>();
            if (caves != null && caves.BakedCaves != null)
            {
                into.AddRange(caves.BakedCaves);
            }

            IslandsModule islands = landscapeRoot.GetComponent<IslandsModule>();
            if (islands != null && islands.BakedIslands != null)
            {
                into.AddRange(islands.BakedIslands);
            }
        }
        public static void ApplyToDeformer(ProceduralWorldGenerator landscape, bool rebuild = false)
        {
            if (landscape == null || landscape.Deformer == null)
            {
                return;
            }

            List<LandscapeDeformOperation> baked = new List<LandscapeDeformOperation>();
            Collect(baked, landscape);
            landscape.Deformer.SetBakedOperations(baked, rebuild);
        }
    }
}
