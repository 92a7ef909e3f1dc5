/*
 * Holds the settings for one prop scatter group: a label, a water-zone filter, the prefab list,
 * and the count, spacing, slope, flatness, scale, orientation and grounding values. It has no
 * methods. Because it is a plain [Serializable] class and not a Unity object, Unity stores each
 * group inside whatever component or asset declares it, and the group is edited there in the
 * Inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// One set of props to scatter on the landscape.
    ///
    /// A group is a list of prefabs plus the rules for where they may go and how they are
    /// turned, so you can configure several independent sets - for example seabed rocks
    /// and bushes together with trees - each with their own rules.
    /// </summary>
    [Serializable]
    public sealed class PropGroup
    {
        /// <summary>
        /// This is the first serialized string field, so when groups sit in a list or array the
        /// Inspector uses it as each element's label.
        /// </summary>
        [Tooltip("A name for this group, just so you can tell them apart (e.g. Trees, Rocks, Bushes).")]
        public string name = "props";

        /// <summary>
        /// This field has no initializer, so a new group starts at the enum's zero value.
        /// </summary>
        [Tooltip("Where this group may spawn relative to the water:\n" +
                 "Anywhere - ignore water (classic behaviour).\n" +
                 "Island - only on terrain above the water surface (beaches, dry land).\n" +
                 "Underwater - only on the seabed below the water surface.\n" +
                 "Uses the scene's Water Module; with no water present, Island spawns everywhere and Underwater spawns nowhere.")]
        public PropPlacementZone placementZone;

        /// <summary>
        /// The list is created with the group, so a new group never has a null list, although it
        /// starts empty.
        /// </summary>
        [Tooltip("The prefabs this group scatters. A random one is picked for each placement, so list a few variants for natural variety.")]
        public List<GameObject> prefabs = new List<GameObject>();

        /// <summary>
        /// The Min and Range attributes only clamp values typed into the Inspector. Code that
        /// assigns these public fields directly is not clamped.
        /// </summary>
        [Tooltip("How many props from this group to try to place.\nHigher = denser cover.\nLower = sparse scatter.")]
        [Min(0)] public int count = 150;

        [Tooltip("Minimum gap between props in this group, in metres.\nHigher = more spread out.\nLower = they can sit close together.")]
        [Min(0f)] public float minSpacing = 3f;

        /// <summary>
        /// This is the Y component of a unit surface normal, which is the cosine of the slope
        /// angle. The default of 0.8 allows slopes up to about 36.9 degrees.
        /// </summary>
        [Tooltip("Steepest ground a prop may stand on (only used when Flat Ground Only is OFF).\n1 = perfectly flat ground only.\nLower = allows placement on steeper and steeper slopes.")]
        [Range(0f, 1f)] public float minSurfaceNormalY = 0.8f;

        [Header("Flat ground")]
        [Tooltip("Only place props on genuinely flat, level ground.\n" +
                 "ON (recommended): the area around each spot is checked, so props never tilt, float over the faceted surface, or hang off the rims of holes/caves — and they stand upright.\n" +
                 "OFF: props are placed on any slope allowed by Min Surface Normal Y.")]
        public bool flatGroundOnly = true;

        [Tooltip("How wide an area around each spot is checked for flatness, in metres. Set it to roughly the prop's footprint.\n" +
                 "Higher = needs a larger flat clearing.\n" +
                 "Lower = fits into smaller flat patches.")]
        [Min(0.05f)] public float flatCheckRadius = 1f;

        [Tooltip("How much the ground may rise or fall across the checked area and still count as flat (metres).\n" +
                 "Lower = stricter (only very level spots; fewer props placed).\n" +
                 "Higher = more forgiving (places on gently uneven ground too).")]
        [Min(0f)] public float flatMaxHeightDiff = 0.4f;

        /// <summary>
        /// With the defaults, each prop is between 3 and 7 times the prefab's size. Each bound is
        /// clamped on its own, so nothing here keeps Scale Min at or below Scale Max.
        /// </summary>
        [Header("Size (uniform scale)")]
        [Tooltip("Smallest size a placed prop can be (1 = the prefab's normal size). Each prop gets a random size between this and Scale Max.")]
        [Min(0.001f)] public float scaleMin = 3f;

        [Tooltip("Largest size a placed prop can be (1 = the prefab's normal size). Widen the gap from Scale Min for more size variety.")]
        [Min(0.001f)] public float scaleMax = 7f;

        /// <summary>
        /// A new group has both this and Flat Ground Only switched on, so slope alignment stays
        /// ignored until Flat Ground Only is turned off.
        /// </summary>
        [Header("Orientation")]
        [Tooltip("Lean the prop to match the slope it sits on.\nON: rocks/debris hug the terrain.\nOFF: always perfectly upright (best for trees). Ignored while Flat Ground Only is on.")]
        public bool alignToSurfaceNormal = true;

        [Tooltip("Spin each prop by a random amount so identical prefabs don't all face the same way.\nON: natural, varied facing.\nOFF: every prop faces forward.")]
        public bool randomYRotation = true;

        [Header("Grounding")]
        [Tooltip("Drop each prop so the bottom of its mesh rests on the surface.\n" +
                 "ON (recommended): fixes prefabs whose pivot isn't at their base (the usual cause of floating or sunken props).\n" +
                 "OFF: the prop's pivot is placed exactly on the surface instead.")]
        public bool snapBaseToGround = true;

        [Tooltip("Push the prop a little into the ground after grounding, in metres.\n" +
                 "Higher = buries the base deeper (hides a flat bottom).\n" +
                 "0 = the base sits exactly on the surface.")]
        [Min(0f)] public float groundSink = 0f;
    }
}
