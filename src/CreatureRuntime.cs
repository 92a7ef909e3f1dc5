/*
 * Declares a byte-backed depth-zone enum, a serializable struct of swim-motion tuning values, and
 * a byte-backed swim-motion preset enum; none contains logic.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UltimateProceduralUnderwaterAndIslands
{
    public enum FishSpawnDepthZone : byte
    {
        /// <summary>
        /// Custom is pinned to 0, so an unassigned field of this type reads as Custom.
        /// </summary>
        Custom = 0,
        NearSurface = 1,
        MidWater = 2,
        NearBottom = 3,
    }

    [Serializable]
    internal struct SwimMotionParams
    {
        public float pitchAmplitudeDeg;
        public float rollAmplitudeDeg;
        public float yawAmplitudeDeg;
        public float surgeAmplitude;
        public float heaveAmplitude;
        public float swayAmplitude;
        public float frequency;
        public float turnBankFactor;
    }

    public enum CreatureSwimMotionPreset : byte
    {
        Fish,
        Shark,
        Ray,
        Jellyfish,
        Crab,
        /// <summary>
        /// Custom sits at 255, the top of the byte range, apart from presets 0 through 4.
        /// </summary>
        Custom = 255,
    }
}
