/*
 * Turns a landmass recipe into a stream of fill, carve and flatten deform operations, handed one
 * at a time to a callback supplied by the caller. Build draws a scale and a height multiplier,
 * then picks a shape. Every shape is made of domes, and each dome is a stack of horizontal discs
 * of fill spheres plus a few scattered spheres near its base. Harbor adds one basin carve and
 * Plateau adds one summit flatten. All randomness comes from UnityEngine.Random, so seeding it
 * first repeats the same op sequence for the same configs and call order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>Named landmass recipe. Shape params live here; the module adds seed/count/scatter.</summary>
    [Serializable]
    public sealed class IslandBuildConfig
    {
        /// <summary>Skip this config when the generator picks a random recipe.</summary>
        [Tooltip("Skip this config when the generator picks a random recipe.")]
        public bool excludeFromGeneration;

        /// <summary>Overall footprint shape.</summary>
        [Tooltip("Overall footprint shape.")]
        public IslandShape shape = IslandShape.Round;

        /// <summary>Name shown in logs and the inspector (e.g. 'Round Island', 'Harbor Cove').</summary>
        [Tooltip("Name shown in logs and the inspector (e.g. 'Round Island', 'Harbor Cove').")]
        public string label = "Round Island";

        /// <summary>
        /// Build draws one multiplier from each range. The scale draw multiplies the shape lengths
        /// and the heights, so a peak is peakHeight × height draw × scale draw, e.g. 14 × 1.1 ×
        /// 1.15 ≈ 17.7 m at the top of both default ranges.
        /// </summary>
        [Header("Size / height")]
        /// <summary>Horizontal extent of the main body, in metres.</summary>
        [Tooltip("Horizontal extent of the main body, in metres.")]
        [Min(1f)] public float baseRadius = 22f;

        /// <summary>Random scale multiplier range applied to the whole island.</summary>
        [Tooltip("Random scale multiplier range applied to the whole island.")]
        public Vector2 scaleRange = new Vector2(0.85f, 1.15f);

        /// <summary>Peak height above the surface point, in metres.</summary>
        [Tooltip("Peak height above the surface point, in metres.")]
        [Min(0.5f)] public float peakHeight = 14f;

        /// <summary>Random peak-height multiplier range.</summary>
        [Tooltip("Random peak-height multiplier range.")]
        public Vector2 heightRange = new Vector2(0.9f, 1.1f);

        /// <summary>
        /// These values go unchanged into every fill op, but carves get half of noiseAmplitude.
        /// Ring and segment counts use buildSpacing clamped to at least 0.4. The smallest fill
        /// sphere radius is 0.5 × buildSpacing × sphereRadiusFactor, which is 1.15 m with the
        /// defaults.
        /// </summary>
        [Header("Build quality")]
        /// <summary>Spacing between fill spheres along the island body, in metres.
        /// Lower = smoother, denser mesh.
        /// Higher = faster, lumpier.</summary>
        [Tooltip("Spacing between fill spheres along the island body, in metres.\nLower = smoother, denser mesh.\nHigher = faster, lumpier.")]
        [Min(0.4f)] public float buildSpacing = 2f;

        /// <summary>Radius of each fill sphere relative to build spacing.</summary>
        [Tooltip("Radius of each fill sphere relative to build spacing.")]
        [Min(0.5f)] public float sphereRadiusFactor = 1.15f;

        /// <summary>How completely each sphere adds material, 0..1.</summary>
        [Tooltip("How completely each sphere adds material, 0..1.")]
        [Range(0.05f, 1f)] public float strength = 1f;

        /// <summary>Soft edge width at each sphere, in metres.</summary>
        [Tooltip("Soft edge width at each sphere, in metres.")]
        [Min(0.01f)] public float blendMargin = 0.55f;

        /// <summary>Surface wobble amplitude for a natural rocky look, in metres.</summary>
        [Tooltip("Surface wobble amplitude for a natural rocky look, in metres.")]
        [Min(0f)] public float noiseAmplitude = 0.35f;

        /// <summary>World scale of the wobble pattern, in metres.</summary>
        [Tooltip("World scale of the wobble pattern, in metres.")]
        [Min(0.05f)] public float noiseScale = 2.4f;

        /// <summary>
        /// Satellites are spaced 360 / satelliteCount degrees apart, starting at the island's yaw;
        /// a count of 0 leaves only the main dome.
        /// </summary>
        [Header("Archipelago")]
        /// <summary>Number of satellite islets (Archipelago only).</summary>
        [Tooltip("Number of satellite islets (Archipelago only).")]
        [Min(0)] public int satelliteCount = 4;

        /// <summary>Orbit radius of satellites around the main island centre, in metres.</summary>
        [Tooltip("Orbit radius of satellites around the main island centre, in metres.")]
        [Min(1f)] public float satelliteOrbitRadius = 34f;

        /// <summary>Radius of each satellite relative to baseRadius.</summary>
        [Tooltip("Radius of each satellite relative to baseRadius.")]
        [Range(0.15f, 0.85f)] public float satelliteRadiusScale = 0.38f;

        /// <summary>Peak height of satellites relative to peakHeight.</summary>
        [Tooltip("Peak height of satellites relative to peakHeight.")]
        [Range(0.2f, 1f)] public float satelliteHeightScale = 0.55f;

        [Header("Harbor")]
        /// <summary>Angular width of the bay opening, in degrees (Harbor only).</summary>
        [Tooltip("Angular width of the bay opening, in degrees (Harbor only).")]
        [Range(30f, 180f)] public float harborOpeningDegrees = 95f;

        /// <summary>Carve a deeper basin inside the horseshoe (Harbor only).</summary>
        [Tooltip("Carve a deeper basin inside the horseshoe (Harbor only).")]
        public bool harborCarveBasin = true;

        /// <summary>Depth of the carved basin below the surface, in metres.</summary>
        [Tooltip("Depth of the carved basin below the surface, in metres.")]
        [Min(0f)] public float harborBasinDepth = 10f;

        /// <summary>Radius of the basin carve relative to baseRadius.</summary>
        [Tooltip("Radius of the basin carve relative to baseRadius.")]
        [Range(0.2f, 0.9f)] public float harborBasinRadiusScale = 0.55f;

        /// <summary>
        /// The ring's centre line lies at atollInnerRadius + atollRingWidth / 2, and baseRadius is
        /// not used for this shape.
        /// </summary>
        [Header("Atoll")]
        /// <summary>Inner radius of the ring (open water), in metres.</summary>
        [Tooltip("Inner radius of the ring (open water), in metres.")]
        [Min(1f)] public float atollInnerRadius = 14f;

        /// <summary>Width of the reef ring, in metres.</summary>
        [Tooltip("Width of the reef ring, in metres.")]
        [Min(1f)] public float atollRingWidth = 12f;

        /// <summary>
        /// The flatten box's vertical half-extent is 0.35 × the dome height, whatever these
        /// horizontal extents are.
        /// </summary>
        [Header("Plateau")]
        /// <summary>Half-extents of the flatten box on the summit (Plateau only), in metres.</summary>
        [Tooltip("Half-extents of the flatten box on the summit (Plateau only), in metres.")]
        public Vector2 plateauFlatHalfExtents = new Vector2(16f, 16f);

        /// <summary>How soft the plateau edge is, 0..3.</summary>
        [Tooltip("How soft the plateau edge is, 0..3.")]
        [Range(0f, 3f)] public float plateauSmoothness = 1.2f;

        /// <summary>
        /// The strip runs from the island centre along the yaw direction, and its domes shrink to
        /// 28% of their starting radius and height at the far end.
        /// </summary>
        [Header("Peninsula")]
        /// <summary>Length of the land strip from the base, in metres.</summary>
        [Tooltip("Length of the land strip from the base, in metres.")]
        [Min(4f)] public float peninsulaLength = 52f;

        /// <summary>Width of the peninsula strip, in metres.</summary>
        [Tooltip("Width of the peninsula strip, in metres.")]
        [Min(2f)] public float peninsulaWidth = 11f;

        /// <summary>
        /// Each preset sets only the fields it lists, so all presets share the initialiser values
        /// for scaleRange, heightRange, strength and blendMargin.
        /// </summary>
        public static IslandBuildConfig RoundIsland() =>
            new IslandBuildConfig
            {
                label = "Round Island",
                shape = IslandShape.Round,
                baseRadius = 22f,
                peakHeight = 14f,
                buildSpacing = 2f,
                sphereRadiusFactor = 1.15f,
                noiseAmplitude = 0.35f,
                noiseScale = 2.4f
            };

        public static IslandBuildConfig Archipelago() =>
            new IslandBuildConfig
            {
                label = "Archipelago",
                shape = IslandShape.Archipelago,
                baseRadius = 18f,
                peakHeight = 12f,
                buildSpacing = 2.2f,
                satelliteCount = 5,
                satelliteOrbitRadius = 38f,
                satelliteRadiusScale = 0.36f,
                satelliteHeightScale = 0.5f,
                noiseAmplitude = 0.3f,
                noiseScale = 2.2f
            };

        public static IslandBuildConfig Harbor() =>
            new IslandBuildConfig
            {
                label = "Harbor Cove",
                shape = IslandShape.Harbor,
                baseRadius = 30f,
                peakHeight = 10f,
                buildSpacing = 2f,
                harborOpeningDegrees = 95f,
                harborCarveBasin = true,
                harborBasinDepth = 10f,
                harborBasinRadiusScale = 0.52f,
                noiseAmplitude = 0.28f,
                noiseScale = 2.6f
            };

        public static IslandBuildConfig Atoll() =>
            new IslandBuildConfig
            {
                label = "Atoll Ring",
                shape = IslandShape.Atoll,
                baseRadius = 28f,
                peakHeight = 8f,
                buildSpacing = 2.4f,
                atollInnerRadius = 16f,
                atollRingWidth = 11f,
                noiseAmplitude = 0.25f,
                noiseScale = 2f
            };

        public static IslandBuildConfig Plateau() =>
            new IslandBuildConfig
            {
                label = "Flat Plateau",
                shape = IslandShape.Plateau,
                baseRadius = 26f,
                peakHeight = 11f,
                buildSpacing = 2f,
                plateauFlatHalfExtents = new Vector2(18f, 18f),
                plateauSmoothness = 1.2f,
                noiseAmplitude = 0.2f,
                noiseScale = 2.8f
            };

        public static IslandBuildConfig Peninsula() =>
            new IslandBuildConfig
            {
                label = "Peninsula",
                shape = IslandShape.Peninsula,
                baseRadius = 16f,
                peakHeight = 9f,
                buildSpacing = 2f,
                peninsulaLength = 54f,
                peninsulaWidth = 12f,
                noiseAmplitude = 0.32f,
                noiseScale = 2.3f
            };

        /// <summary>
        /// Creates fresh config objects on every call, so lists from separate calls never share
        /// instances.
        /// </summary>
        public static List<IslandBuildConfig> DefaultPresetList()
        {
            var list = new List<IslandBuildConfig>();
            list.Add(RoundIsland());
            list.Add(Archipelago());
            list.Add(Harbor());
            list.Add(Atoll());
            list.Add(Plateau());
            list.Add(Peninsula());
            return list;
        }
    }

    /// <summary>Emits smooth sphere fills sized by each config's own margin scale.</summary>
    public sealed class IslandBuilder
    {
        /// <summary>
        /// Reset when Build starts and bumped by every emit path, so after Build returns it holds
        /// that island's op total.
        /// </summary>
        public int EmittedOpCount { get; private set; }

        /// <summary>
        /// Ops are only pushed through emit and never kept here. With a null cfg or emit, nothing
        /// is drawn or emitted and the count stays 0. A shape outside the six cases draws the two
        /// multipliers but emits nothing.
        /// </summary>
        public void Build(
            IslandBuildConfig cfg,
            Vector3 surfacePoint,
            float yawDeg,
            Action<LandscapeDeformOperation> emit)
        {
            EmittedOpCount = 0;
            if (cfg == null || emit == null)
                return;

            // Example: a size draw of 1.1 and a height draw of 0.95 on Round give radius 24.2 m
            // and peak 14 × 0.95 × 1.1 = 14.63 m.
            float size = UnityEngine.Random.Range(cfg.scaleRange.x, cfg.scaleRange.y);
            float height = UnityEngine.Random.Range(cfg.heightRange.x, cfg.heightRange.y);

            switch (cfg.shape)
            {
                case IslandShape.Round:
                    BuildDome(cfg, surfacePoint, cfg.baseRadius * size, cfg.peakHeight * height * size, emit);
                    break;
                case IslandShape.Archipelago:
                    BuildDome(cfg, surfacePoint, cfg.baseRadius * size, cfg.peakHeight * height * size, emit);
                    BuildSatellites(cfg, surfacePoint, yawDeg, size, height, emit);
                    break;
                case IslandShape.Harbor:
                    BuildHarbor(cfg, surfacePoint, yawDeg, size, height, emit);
                    break;
                case IslandShape.Atoll:
                    BuildAtoll(cfg, surfacePoint, size, height, emit);
                    break;
                case IslandShape.Plateau:
                    BuildPlateau(cfg, surfacePoint, size, height, emit);
                    break;
                case IslandShape.Peninsula:
                    BuildPeninsula(cfg, surfacePoint, yawDeg, size, height, emit);
                    break;
            }
        }

        /// <summary>
        /// Stacks horizontal discs of fill spheres from basePoint up to basePoint.y + height, then
        /// adds six loose spheres low on the slope; a non-positive radius or height emits nothing.
        /// </summary>
        private void BuildDome(IslandBuildConfig cfg, Vector3 basePoint, float radius, float height, Action<LandscapeDeformOperation> emit)
        {
            if (radius <= 0f || height <= 0f)
                return;

            float spacing = Mathf.Max(cfg.buildSpacing, 0.4f);
            // With height 14 and spacing 2 this gives 7 layers and a ring step of 1.7 m; even very
            // flat domes get at least 2 layers.
            int rings = Mathf.Max(2, Mathf.CeilToInt(height / spacing));
            float ringStep = Mathf.Max(spacing * 0.85f, 0.5f);

            for (int i = 0; i < rings; i++)
            {
                // Layers sit at the middle of equal height slices, so for 7 layers t runs from
                // 1/14 to 13/14 (1 m to 13 m up for height 14).
                float t = (i + 0.5f) / rings;
                float y = basePoint.y + t * height;
                // Disc radius follows radius × √(1 − 0.92t²): for radius 22 the lowest of 7 layers
                // is about 22 m wide and the top about 10 m.
                float ringRadius = radius * Mathf.Sqrt(Mathf.Max(0.05f, 1f - (t * t) * 0.92f));
                FillDisc(cfg, new Vector3(basePoint.x, y, basePoint.z), ringRadius, ringStep, emit);
            }

            // The scattered spheres spread over 65% of the radius and rise at most 0.35 × 0.35 ≈
            // 12% of the height.
            ScatterBaseNoise(cfg, basePoint, radius * 0.65f, height * 0.35f, 6, emit);
        }

        private void BuildSatellites(IslandBuildConfig cfg, Vector3 center, float yawDeg, float scale, float heightScale, Action<LandscapeDeformOperation> emit)
        {
            if (cfg.satelliteCount <= 0)
                return;

            float orbit = cfg.satelliteOrbitRadius * scale;
            float satRadius = cfg.baseRadius * cfg.satelliteRadiusScale * scale;
            float satHeight = cfg.peakHeight * cfg.satelliteHeightScale * heightScale * scale;
            float baseYaw = yawDeg * Mathf.Deg2Rad;

            for (int i = 0; i < cfg.satelliteCount; i++)
            {
                // Each angle is jittered by up to ±0.18 rad and each distance drawn from 82–112%
                // of the orbit; one draw k then scales both radius and height. For the Archipelago
                // preset at scale 1 this gives five domes 72° apart, about 38 m out, with radius
                // 6.48 × k and height 6 × k.
                float ang = baseYaw + i * (Mathf.PI * 2f / cfg.satelliteCount) + UnityEngine.Random.Range(-0.18f, 0.18f);
                float dist = orbit * UnityEngine.Random.Range(0.82f, 1.12f);
                // Sine goes on x and cosine on z, so angle 0 points along +z; the other shapes use
                // the same convention.
                Vector3 offset = new Vector3(Mathf.Sin(ang) * dist, 0f, Mathf.Cos(ang) * dist);
                float k = UnityEngine.Random.Range(0.75f, 1.15f);
                BuildDome(cfg, center + offset, satRadius * k, satHeight * k, emit);
            }
        }

        private void BuildHarbor(IslandBuildConfig cfg, Vector3 center, float yawDeg, float scale, float heightScale, Action<LandscapeDeformOperation> emit)
        {
            float radius = cfg.baseRadius * scale;
            float height = cfg.peakHeight * heightScale * scale;
            float halfOpening = cfg.harborOpeningDegrees * Mathf.Deg2Rad * 0.5f;
            float baseYaw = yawDeg * Mathf.Deg2Rad;

            float spacing = Mathf.Max(cfg.buildSpacing, 0.4f);
            // The horseshoe covers the full circle minus the opening, and the opening is centred
            // on the yaw. For the default preset a 95° opening leaves a span of about 4.625 rad,
            // and ceil(4.625 × 30 / 2) = 70 segments. The inclusive loop therefore places 71 domes
            // of radius 12.6 m.
            float span = Mathf.PI * 2f - halfOpening * 2f;
            int segments = Mathf.Max(8, Mathf.CeilToInt(span * radius / spacing));

            for (int i = 0; i <= segments; i++)
            {
                float t = segments > 0 ? (float)i / segments : 0f;
                float ang = baseYaw + halfOpening + t * span;
                float dist = radius * UnityEngine.Random.Range(0.88f, 1.05f);
                Vector3 domeCenter = center + new Vector3(Mathf.Sin(ang) * dist, 0f, Mathf.Cos(ang) * dist);
                BuildDome(cfg, domeCenter, radius * 0.42f, height * UnityEngine.Random.Range(0.75f, 1f), emit);
            }

            if (cfg.harborCarveBasin && cfg.harborBasinDepth > 0f)
            {
                float basinRadius = radius * cfg.harborBasinRadiusScale;
                // The carve is emitted after all the horseshoe fills. It is centred 45% of
                // harborBasinDepth below the surface point and is not scaled by the scale draw,
                // e.g. 4.5 m down with radius 30 × 0.52 = 15.6 m.
                Vector3 basin = center + Vector3.down * cfg.harborBasinDepth * 0.45f;
                EmitCarve(cfg, basin, basinRadius, emit);
            }
        }

        private void BuildAtoll(IslandBuildConfig cfg, Vector3 center, float scale, float heightScale, Action<LandscapeDeformOperation> emit)
        {
            float inner = cfg.atollInnerRadius * scale;
            float width = cfg.atollRingWidth * scale;
            float midR = inner + width * 0.5f;
            float height = cfg.peakHeight * heightScale * scale;
            float spacing = Mathf.Max(cfg.buildSpacing, 0.4f);
            // The segment count follows the circumference of the ring's centre line. For the Atoll
            // preset, midR = 21.5 m and 2π × 21.5 / 2.4 ≈ 56.3, so 57 domes of radius 6.05 m are
            // placed, never fewer than 12.
            int segments = Mathf.Max(12, Mathf.CeilToInt((Mathf.PI * 2f) * midR / spacing));

            for (int i = 0; i < segments; i++)
            {
                float ang = i * (Mathf.PI * 2f / segments) + UnityEngine.Random.Range(-0.08f, 0.08f);
                float dist = midR * UnityEngine.Random.Range(0.92f, 1.08f);
                Vector3 domeCenter = center + new Vector3(Mathf.Sin(ang) * dist, 0f, Mathf.Cos(ang) * dist);
                BuildDome(cfg, domeCenter, width * 0.55f, height * UnityEngine.Random.Range(0.7f, 1f), emit);
            }
        }

        private void BuildPlateau(IslandBuildConfig cfg, Vector3 center, float scale, float heightScale, Action<LandscapeDeformOperation> emit)
        {
            float radius = cfg.baseRadius * scale;
            float height = cfg.peakHeight * heightScale * scale;
            BuildDome(cfg, center, radius, height, emit);

            // topY is the dome's peak level, and the flatten box centre sits 8% of the height
            // below it. For the Plateau preset at scale 1, topY is 11 m up, the box centre is
            // 10.12 m up, and the half-extents are 18 × 3.85 × 18 m.
            Vector2 half = cfg.plateauFlatHalfExtents * scale;
            float topY = center.y + height;
            var flatten = LandscapeDeformOperation.Flatten(
                new Vector3(center.x, topY - height * 0.08f, center.z),
                new Vector3(half.x, height * 0.35f, half.y),
                Quaternion.identity,
                topY,
                cfg.strength,
                cfg.blendMargin,
                LandscapeFlattenShape.RoundedBox,
                cfg.plateauSmoothness);
            emit(flatten);
            // The flatten op bypasses EmitFill and EmitCarve, so the count is bumped here.
            EmittedOpCount++;
        }

        private void BuildPeninsula(IslandBuildConfig cfg, Vector3 center, float yawDeg, float scale, float heightScale, Action<LandscapeDeformOperation> emit)
        {
            float baseR = cfg.baseRadius * scale;
            float height = cfg.peakHeight * heightScale * scale;
            float length = cfg.peninsulaLength * scale;
            float width = cfg.peninsulaWidth * scale;
            float spacing = Mathf.Max(cfg.buildSpacing, 0.4f);
            float baseYaw = yawDeg * Mathf.Deg2Rad;
            Vector3 fwd = new Vector3(Mathf.Sin(baseYaw), 0f, Mathf.Cos(baseYaw));

            // The main dome sits a quarter of baseR behind the centre, and the strip starts at the
            // centre itself, so the two overlap.
            Vector3 root = center - fwd * (baseR * 0.25f);
            BuildDome(cfg, root, baseR, height, emit);

            // For the Peninsula preset, ceil(54 / 2) = 27 segments give 28 domes. They run from
            // radius 6 m and height 9 m at the root to 1.68 m and 2.52 m at the tip, each nudged
            // up to ±8% of the width on x and z.
            int segments = Mathf.Max(3, Mathf.CeilToInt(length / spacing));
            for (int i = 0; i <= segments; i++)
            {
                float t = segments > 0 ? (float)i / segments : 0f;
                float taper = 1f - t * 0.72f;
                Vector3 p = center + fwd * (t * length);
                p += new Vector3(UnityEngine.Random.Range(-width * 0.08f, width * 0.08f), 0f, UnityEngine.Random.Range(-width * 0.08f, width * 0.08f));
                BuildDome(cfg, p, width * 0.5f * taper, height * taper, emit);
            }
        }

        /// <summary>
        /// Covers a disc with one centre sphere plus concentric rings spaced ringStep apart; a disc
        /// no wider than 1.2 × ringStep gets only the centre sphere.
        /// </summary>
        private void FillDisc(IslandBuildConfig cfg, Vector3 center, float radius, float ringStep, Action<LandscapeDeformOperation> emit)
        {
            EmitFill(cfg, center, radius, emit);
            if (radius <= ringStep * 1.2f)
                return;

            int rings = Mathf.Max(1, Mathf.FloorToInt(radius / ringStep));
            for (int ring = 1; ring <= rings; ring++)
            {
                float r = ring * ringStep;
                // Rings stop short of 95% of the radius; for radius 22 and step 1.7, all 12 rings
                // (out to 20.4 m) fit.
                if (r >= radius * 0.95f)
                    break;

                float circumference = (Mathf.PI * 2f) * r;
                // Because r is ring × ringStep, this is about ceil(2π × ring): 7 spheres on ring 1
                // and 13 on ring 2, so a large disc emits hundreds of ops.
                int segments = Mathf.Max(4, Mathf.CeilToInt(circumference / ringStep));

                for (int s = 0; s < segments; s++)
                {
                    float ang = s * (Mathf.PI * 2f / segments) + UnityEngine.Random.Range(-0.12f, 0.12f);
                    Vector3 off = new Vector3(Mathf.Sin(ang) * r, 0f, Mathf.Cos(ang) * r);
                    // Child size shrinks toward the rim. With radius 22 and step 1.7 it is 11.2 on
                    // ring 1 but only 0.94 on ring 12, which EmitFill raises to its floor.
                    float childRadius = Mathf.Max(radius - r, ringStep) * 0.55f;
                    EmitFill(cfg, center + off, childRadius, emit);
                }
            }
        }

        private void ScatterBaseNoise(
            IslandBuildConfig cfg,
            Vector3 basePoint,
            float radius,
            float heightRange,
            int count,
            Action<LandscapeDeformOperation> emit)
        {
            for (int i = 0; i < count; i++)
            {
                Vector3 off = UnityEngine.Random.insideUnitSphere;
                // The vertical offset is folded upward and squashed, so every scattered sphere
                // lies at or above basePoint.y.
                off.y = Mathf.Abs(off.y) * 0.35f;
                off.x *= radius;
                off.z *= radius;
                off.y *= heightRange;
                // With positive spacing and factor, the requested 0.85 × buildSpacing ×
                // sphereRadiusFactor falls below EmitFill's floor, so these spheres come out at
                // that floor size.
                EmitFill(cfg, basePoint + off, cfg.buildSpacing * cfg.sphereRadiusFactor * 0.85f, emit);
            }
        }

        private void EmitFill(IslandBuildConfig cfg, Vector3 center, float radius, Action<LandscapeDeformOperation> emit)
        {
            radius = Mathf.Max(radius, 0.05f);
            // The sphere is 42% of the requested radius but never below half of buildSpacing ×
            // sphereRadiusFactor; e.g. a 22 m disc centre gives 9.24 m.
            float sphereRadius = Mathf.Max(radius * 0.42f, cfg.buildSpacing * cfg.sphereRadiusFactor * 0.5f);
            emit(LandscapeDeformOperation.Fill(
                center,
                sphereRadius,
                cfg.strength,
                cfg.blendMargin,
                cfg.noiseAmplitude,
                cfg.noiseScale));
            EmittedOpCount++;
        }

        /// <summary>
        /// Unlike fills, the carve uses the given radius directly and halves the noise amplitude.
        /// </summary>
        private void EmitCarve(IslandBuildConfig cfg, Vector3 center, float radius, Action<LandscapeDeformOperation> emit)
        {
            radius = Mathf.Max(radius, 0.05f);
            emit(LandscapeDeformOperation.Carve(
                center,
                radius,
                cfg.strength,
                cfg.blendMargin,
                cfg.noiseAmplitude * 0.5f,
                cfg.noiseScale));
            EmittedOpCount++;
        }
    }
}
