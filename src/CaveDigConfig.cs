/*
 * Serializable settings for the procedural digger: a CaveDigConfig holds mode, movement, radius
 * and wall-noise settings, hall and surface-containment settings, and an ordered list of
 * CaveDigPhase route segments. CaveDigger.Dig reads a config, starts at entryPitchDeg, and then
 * runs the phases in order. Each phase eases toward its own pitch and yaw target while random
 * jitter pushes the heading around. The static factories build a new config and a new phase list
 * on every call, so editing one returned preset never changes another. DefaultPresetList holds
 * only the three carving tunnels; the build-mode ArchBuilder preset is not in it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>A phase of the tunnel route: fly this far, turning/drifting as requested.</summary>
    [Serializable]
    public sealed class CaveDigPhase
    {
        [Tooltip("Label for debugging only (not used by the logic).")]
        public string label = "Phase";
        /// <summary>
        /// CaveDigger skips a phase whose length is zero or less. Distance is added in steps of
        /// speed * dt, so a phase can run past this length by up to one step, for example 0.1 m at
        /// 6 m/s and 1/60 s.
        /// </summary>
        [Tooltip("Length of the phase in world metres. The phase ends once the digger has travelled this far.")]
        [Min(0.1f)]
        public float length = 30f;
        /// <summary>
        /// The delta is added to the pitch the phase starts with, which already includes earlier
        /// jitter. The target is clamped to -85..85, and it can drift further while the phase runs.
        /// </summary>
        [Tooltip("How many degrees to change the pitch (tilt to horizon, positive = up) at the start of the phase.")]
        public float pitchDeltaDeg = 0f;
        /// <summary>
        /// The turn eases with SmoothStep over this many simulated seconds. Yaw uses LerpAngle, so
        /// it takes the shorter way round, for example from 170 to -170 through 180. Pitch
        /// interpolates linearly.
        /// </summary>
        [Tooltip("Seconds the eased turn at the start of the phase takes. 0 = instant.")]
        [Min(0f)]
        public float turnDuration = 1f;
        /// <summary>
        /// The new yaw target is drawn from -180..180 and is reached through the eased turn, not in
        /// a single jump.
        /// </summary>
        [Tooltip("If on, a fresh random yaw (horizontal heading) is chosen at the start of the phase.")]
        public bool randomizeYawAtStart = false;
        /// <summary>
        /// Every step adds a random value in ±rate * dt to the current yaw and half that to the
        /// target yaw, so the heading wanders as a random walk. At 16 deg/s and 1/60 s, one step
        /// moves yaw by at most about 0.27 degrees.
        /// </summary>
        [Tooltip("Max yaw drift amplitude, degrees per second (horizontal wander).")]
        [Min(0f)]
        public float yawJitterDegPerSec = 8f;
        /// <summary>
        /// Works the same way as yaw jitter. The drifting target stays clamped to -85..85 and the
        /// current pitch to -89..89.
        /// </summary>
        [Tooltip("Max pitch drift amplitude, degrees per second (vertical waviness).")]
        [Min(0f)]
        public float pitchJitterDegPerSec = 4f;

        /// <summary>
        /// Copies every field one by one. All fields are value types or strings, so the copy shares
        /// nothing with the source that can be changed.
        /// </summary>
        public CaveDigPhase Clone()
        {
            return new CaveDigPhase
            {
                label = label,
                length = length,
                pitchDeltaDeg = pitchDeltaDeg,
                turnDuration = turnDuration,
                randomizeYawAtStart = randomizeYawAtStart,
                yawJitterDegPerSec = yawJitterDegPerSec,
                pitchJitterDegPerSec = pitchJitterDegPerSec
            };
        }
    }

    /// <summary>
    /// One entry of the procedural gallery: a full route + timing + noise + scale-range.
    /// Plain serializable data without scene references.
    /// </summary>
    [Serializable]
    public sealed class CaveDigConfig
    {
        [Tooltip("Skip this config when CavesModule picks a random one (a quick on/off switch to keep a config in the list without using it).")]
        public bool excludeFromGeneration = false;

        [Header("Mode / start")]
        [Tooltip("Carve - dig a cavity; Build - add material (for overhanging arches).")]
        public CaveDigMode mode = CaveDigMode.Carve;
        /// <summary>
        /// CaveDigger.Dig takes its start point as an argument and does not read this field.
        /// </summary>
        [Tooltip("AboveSurface - start above ground (dig top-down); BelowSurface - start underground (for arches: up, over the surface, then down).")]
        public CaveStartPlacement startPlacement = CaveStartPlacement.AboveSurface;
        [Tooltip("Name of the config - shows up in logs (e.g. 'Wide Tunnel', 'Hall Tunnel', 'Arch Builder').")]
        public string label = "Tunnel";
        [Tooltip("Distance of the start point from the surface (m). For AboveSurface it is the height above ground; for BelowSurface the depth below it.")]
        [Min(0f)]
        public float startOffset = 6f;
        /// <summary>
        /// Sets the first heading together with the yaw passed to Dig. The first phase's
        /// pitchDeltaDeg is added on top. At exactly ±90 the heading would be vertical and its yaw
        /// could not be read back, which is why the range stops at 89.
        /// </summary>
        [Tooltip("Starting pitch (tilt to horizon, DEGREES, positive = UP, negative = DOWN). Mining tunnels start downward (e.g. -55), an arch builder upward (e.g. +45).")]
        [Range(-89f, 89f)]
        public float entryPitchDeg = -55f;

        [Header("Movement")]
        [Tooltip("How fast the digger travels, in m/s. Mostly affects how long the tunnel becomes.\nHigher = longer tunnels.\nLower = shorter ones.")]
        [Min(0.1f)]
        public float speed = 6f;
        [Tooltip("Distance between carve steps along the path, in metres.\nLower = smoother tunnel walls, but more work.\nHigher = faster, but walls can look beaded/lumpy.")]
        [Min(0.05f)]
        public float digSpacingMeters = 0.6f;
        [Tooltip("Safety timeout (simulated seconds) so a digger always stops eventually. Rarely needs changing.")]
        [Min(1f)]
        public float maxRunSeconds = 30f;

        [Header("Size / noise")]
        [Tooltip("How wide the tunnel is, in metres.\nHigher = big galleries.\nLower = tight crawlspaces (too low and the walls can tear).")]
        [Min(0.1f)]
        public float baseRadius = 2.4f;
        [Tooltip("Range of the random radius multiplier [min, max].")]
        public Vector2 scaleRange = new Vector2(0.85f, 1.2f);
        [Tooltip("How often (seconds) to pick a new random radius scale.")]
        [Min(0.05f)]
        public float scaleChangeInterval = 1f;
        [Tooltip("How much the tunnel walls wobble, for a natural rocky look, in metres.\nHigher = rougher, more irregular walls.\n0 = perfectly smooth tube.")]
        [Min(0f)]
        public float digNoiseAmplitude = 0.12f;
        [Tooltip("Size of the wobble pattern on the walls, in metres.\nHigher = big, gentle bulges.\nLower = small, busy bumps.")]
        [Min(0.05f)]
        public float digNoiseScale = 1.2f;
        [Tooltip("Softness of the tunnel edge. Keep it small so thin walls aren't skipped.\nHigher = softer, blended walls.\nLower = crisper walls.")]
        [Min(0.01f)]
        public float blendMargin = 0.4f;
        [Tooltip("How completely each step carves (or builds), 0 to 1.\n1 = fully hollow tunnel (or fully solid arch).\nLower = a partial, softer effect.")]
        [Range(0.05f, 1f)]
        public float strength = 1f;

        [Header("Halls (tunnel widenings)")]
        [Tooltip("Every so often, balloon the tunnel into a big cave room ('hall'). Best with Carve mode.\nON: tunnels punctuated by large chambers.\nOFF: a steady-width tunnel.")]
        public bool createHalls = false;
        [Tooltip("Distance between halls along the tunnel, in metres.\nHigher = halls farther apart.\nLower = halls more often.")]
        [Min(1f)]
        public float hallIntervalMeters = 22f;
        [Tooltip("How much bigger a hall is than the tunnel.\nHigher = cavernous rooms.\nLower = only slightly wider spots.")]
        [Min(1f)]
        public float hallRadiusMultiplier = 3.2f;
        [Tooltip("How lumpy/irregular each hall is.\nHigher = more natural, cave-like rooms.\n0 = a perfectly round chamber.")]
        [Range(0, 10)]
        public int hallExtraSpheres = 5;

        [Header("Surface containment")]
        [Tooltip("Only place operations in the correct zone relative to the surface: Carve digs only at/under the surface (tunnels do not float in the air above it), Build adds only above it. This is the main guard against ugly 'tunnels/pipes hanging over the terrain'.")]
        public bool useSurfaceContainment = true;
        [Tooltip("Margin near the surface (m). Carve starts digging this far BEFORE entering the ground (clean entry) and keeps going this far on exit; Build adds this far BELOW the surface so an arch's foot sits in the ground.")]
        [Min(0f)]
        public float surfaceStartMargin = 1f;
        [Tooltip("End the run as soon as the digger leaves its working zone (Carve - rose back above ground after entering; Build - dropped back into the ground after going airborne). Keeps tunnels/arches from trailing where they should not be.")]
        public bool endRunWhenLeavesSurface = true;

        [Header("Route (phases)")]
        public List<CaveDigPhase> phases = new List<CaveDigPhase>();

        /// <summary>Ready-made preset: a simple, semi-random tunnel.</summary>
        public static CaveDigConfig StandardTunnel()
        {
            // Ignoring jitter, the pitch starts at -55, becomes -5 in the Tunnel phase (+50) and
            // 33 in the Exit phase (+38), a dive followed by a climb out. The route totals 72 m,
            // about 12 s at 6 m/s, well under the 30 s cap.
            return new CaveDigConfig
            {
                label = "Standard Tunnel",
                mode = CaveDigMode.Carve,
                startPlacement = CaveStartPlacement.AboveSurface,
                startOffset = 6f,
                entryPitchDeg = -55f,
                speed = 6f,
                digSpacingMeters = 0.5f,
                maxRunSeconds = 30f,
                baseRadius = 2.4f,
                scaleRange = new Vector2(0.85f, 1.2f),
                scaleChangeInterval = 1f,
                digNoiseAmplitude = 0.12f,
                digNoiseScale = 1.2f,
                blendMargin = 0.4f,
                strength = 1f,
                createHalls = false,
                phases = new List<CaveDigPhase>
                {
                    new CaveDigPhase { label = "Dive",   length = 16f, pitchDeltaDeg = 0f,  turnDuration = 0f,   yawJitterDegPerSec = 2f,  pitchJitterDegPerSec = 1f },
                    new CaveDigPhase { label = "Tunnel", length = 30f, pitchDeltaDeg = 50f, turnDuration = 1.5f, randomizeYawAtStart = true, yawJitterDegPerSec = 16f, pitchJitterDegPerSec = 5f },
                    new CaveDigPhase { label = "Exit",   length = 26f, pitchDeltaDeg = 38f, turnDuration = 1f,   yawJitterDegPerSec = 12f, pitchJitterDegPerSec = 4f }
                }
            };
        }

        /// <summary>Ready-made preset: a wide gallery tunnel with strong wall-noise.</summary>
        public static CaveDigConfig WideTunnel()
        {
            // Ignoring jitter, the pitch goes -45, then -3, then 27. The route totals 88 m, about
            // 13.5 s at 6.5 m/s.
            return new CaveDigConfig
            {
                label = "Wide Tunnel",
                mode = CaveDigMode.Carve,
                startPlacement = CaveStartPlacement.AboveSurface,
                startOffset = 7f,
                entryPitchDeg = -45f,
                speed = 6.5f,
                digSpacingMeters = 0.7f,
                maxRunSeconds = 36f,
                baseRadius = 3.4f,
                scaleRange = new Vector2(0.85f, 1.25f),
                scaleChangeInterval = 1.2f,
                digNoiseAmplitude = 0.5f,
                digNoiseScale = 2.2f,
                blendMargin = 0.5f,
                strength = 1f,
                createHalls = false,
                phases = new List<CaveDigPhase>
                {
                    new CaveDigPhase { label = "Dive",    length = 18f, pitchDeltaDeg = 0f,  turnDuration = 0f,   yawJitterDegPerSec = 2f,  pitchJitterDegPerSec = 1f },
                    new CaveDigPhase { label = "Gallery", length = 40f, pitchDeltaDeg = 42f, turnDuration = 2.2f, randomizeYawAtStart = true, yawJitterDegPerSec = 10f, pitchJitterDegPerSec = 3f },
                    new CaveDigPhase { label = "Exit",    length = 30f, pitchDeltaDeg = 30f, turnDuration = 1.5f, yawJitterDegPerSec = 9f,  pitchJitterDegPerSec = 3f }
                }
            };
        }

        /// <summary>Ready-made preset: a tunnel with big halls (room-style widenings).</summary>
        public static CaveDigConfig HallTunnel()
        {
            // The route totals 92 m with a hall every 20 m, so up to four halls can appear, at 20,
            // 40, 60 and 80 m, if the run is not stopped or gated first.
            return new CaveDigConfig
            {
                label = "Hall Tunnel",
                mode = CaveDigMode.Carve,
                startPlacement = CaveStartPlacement.AboveSurface,
                startOffset = 7f,
                entryPitchDeg = -50f,
                speed = 6f,
                digSpacingMeters = 0.55f,
                maxRunSeconds = 40f,
                baseRadius = 2.4f,
                scaleRange = new Vector2(0.85f, 1.2f),
                scaleChangeInterval = 1f,
                digNoiseAmplitude = 0.18f,
                digNoiseScale = 1.6f,
                blendMargin = 0.45f,
                strength = 1f,
                createHalls = true,
                hallIntervalMeters = 20f,
                hallRadiusMultiplier = 3.4f,
                hallExtraSpheres = 6,
                phases = new List<CaveDigPhase>
                {
                    new CaveDigPhase { label = "Dive",  length = 18f, pitchDeltaDeg = 0f,  turnDuration = 0f,   yawJitterDegPerSec = 2f,  pitchJitterDegPerSec = 1f },
                    new CaveDigPhase { label = "Halls", length = 46f, pitchDeltaDeg = 48f, turnDuration = 1.8f, randomizeYawAtStart = true, yawJitterDegPerSec = 14f, pitchJitterDegPerSec = 4f },
                    new CaveDigPhase { label = "Exit",  length = 28f, pitchDeltaDeg = 34f, turnDuration = 1.2f, yawJitterDegPerSec = 10f, pitchJitterDegPerSec = 4f }
                }
            };
        }

        /// <summary>
        /// Ready-made preset: an overhanging arch / bridge. Starts underground, adds material along a route
        /// that rises above the surface and comes back down. Uses <see cref="CaveDigMode.Build"/>.
        /// </summary>
        public static CaveDigConfig ArchBuilder()
        {
            // Ignoring jitter, the pitch rises at 45, levels to 0 for the span, then drops to -50
            // for the descending leg. A 2.5 m margin lets fill start 2.5 m below the surface, so
            // the arch's foot sits in the ground.
            return new CaveDigConfig
            {
                label = "Arch Builder",
                mode = CaveDigMode.Build,
                startPlacement = CaveStartPlacement.BelowSurface,
                startOffset = 3f,
                entryPitchDeg = 45f,
                speed = 6f,
                digSpacingMeters = 0.5f,
                maxRunSeconds = 26f,
                baseRadius = 3.2f,
                scaleRange = new Vector2(0.9f, 1.15f),
                scaleChangeInterval = 1.2f,
                digNoiseAmplitude = 0.4f,
                digNoiseScale = 2.4f,
                blendMargin = 0.6f,
                strength = 1f,
                createHalls = false,
                surfaceStartMargin = 2.5f,
                phases = new List<CaveDigPhase>
                {
                    new CaveDigPhase { label = "Leg-Up",   length = 8f,  pitchDeltaDeg = 0f,    turnDuration = 0f,   yawJitterDegPerSec = 1f,  pitchJitterDegPerSec = 1f },
                    new CaveDigPhase { label = "Span",     length = 28f, pitchDeltaDeg = -45f,  turnDuration = 2.5f, yawJitterDegPerSec = 3f,  pitchJitterDegPerSec = 2f },
                    new CaveDigPhase { label = "Leg-Down", length = 18f, pitchDeltaDeg = -50f,  turnDuration = 1.8f, yawJitterDegPerSec = 3f,  pitchJitterDegPerSec = 2f }
                }
            };
        }

        /// <summary>Default gallery presets: StandardTunnel, WideTunnel, HallTunnel.</summary>
        public static List<CaveDigConfig> DefaultPresetList()
        {
            // Calls the factories, so every returned config and phase list is a new instance.
            return new List<CaveDigConfig>
            {
                StandardTunnel(),
                WideTunnel(),
                HallTunnel()
            };
        }
    }
}
