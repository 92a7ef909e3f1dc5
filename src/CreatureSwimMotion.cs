using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Procedural pitch/yaw/roll wobble on a child mesh while creature scripts move the parent.
    /// Add manually to any spawned creature prefab, or use the Add Component menu.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Example Studio/Ultimate Procedural Underwater And Islands/Creature Swim Motion")]
    public sealed class CreatureSwimMotion : MonoBehaviour
    {
        [Tooltip("Mesh root to wobble. Empty = first child, or this transform if there are no children.")]
        public Transform visualRoot;

        public CreatureSwimMotionPreset preset = CreatureSwimMotionPreset.Custom;

        [Header("Custom overrides (used when Preset = Custom)")]
        [Min(0f)] public float pitchAmplitudeDeg = 5f;
        [Min(0f)] public float rollAmplitudeDeg = 4f;
        [Min(0f)] public float yawAmplitudeDeg = 2f;
        [Min(0f)] public float surgeAmplitude = 0.035f;
        [Min(0f)] public float heaveAmplitude = 0.02f;
        [Min(0f)] public float swayAmplitude = 0.015f;
        [Min(0.1f)] public float frequency = 2f;
        [Min(0f)] public float turnBankFactor = 10f;

        [Header("Smoothing")]
        [Tooltip("How quickly the wobble eases toward its target. Lower = smoother.")]
        [Min(0.5f)] public float motionSmoothing = 4.5f;

        int _motionSlot;
        SwimMotionParams _params;
        int _lodStride = 1;
        Vector3 _baseLocalPos;
        Quaternion _baseLocalRot;
        Vector3 _lastParentPos;
        float _phaseA;
        float _phaseB;
        float _freqMul;
        float _smoothPitch;
        float _smoothRoll;
        float _smoothYaw;
        float _smoothBank;
        float _smoothPitchVel;
        float _smoothRollVel;
        float _smoothYawVel;
        float _smoothBankVel;
        Vector3 _smoothOffset;
        Vector3 _smoothOffsetVel;

        void Awake()
        {
            _motionSlot = Mathf.Abs(GetInstanceID()) & 15;
            ResolveVisualRoot();
            CacheBasePose();
            _freqMul = Random.Range(0.82f, 1.18f);
            _phaseA = Random.Range(0f, Mathf.PI * 2f);
            _phaseB = Random.Range(0f, Mathf.PI * 2f);
            ApplyPreset(preset);
        }

        void OnEnable()
        {
            _lastParentPos = transform.position;
        }

        /// <summary>Adds motion with a preset after instantiation. Safe to call multiple times.</summary>
        public static CreatureSwimMotion EnsureOn(GameObject root, CreatureSwimMotionPreset motionPreset)
        {
            if (root == null)
                return null;
            CreatureSwimMotion m = root.GetComponent<CreatureSwimMotion>();
            if (m == null)
                m = root.AddComponent<CreatureSwimMotion>();
            m.ApplyPreset(motionPreset);
            return m;
        }

        /// <summary>Higher = fewer pose updates (LOD for dense schools).</summary>
        public void SetLodStride(int stride)
        {
            _lodStride = Mathf.Max(1, stride);
        }

        public void ApplyPreset(CreatureSwimMotionPreset motionPreset)
        {
            preset = motionPreset;
            _params = motionPreset switch
            {
                CreatureSwimMotionPreset.Fish => new SwimMotionParams
                {
                    pitchAmplitudeDeg = 3.2f,
                    rollAmplitudeDeg = 2.4f,
                    yawAmplitudeDeg = 1.2f,
                    surgeAmplitude = 0.018f,
                    heaveAmplitude = 0.010f,
                    swayAmplitude = 0.008f,
                    frequency = 1.05f,
                    turnBankFactor = 6f
                },
                CreatureSwimMotionPreset.Shark => new SwimMotionParams
                {
                    pitchAmplitudeDeg = 2.6f,
                    rollAmplitudeDeg = 1.8f,
                    yawAmplitudeDeg = 0.9f,
                    surgeAmplitude = 0.014f,
                    heaveAmplitude = 0.008f,
                    swayAmplitude = 0.007f,
                    frequency = 0.85f,
                    turnBankFactor = 5f
                },
                CreatureSwimMotionPreset.Ray => new SwimMotionParams
                {
                    pitchAmplitudeDeg = 1.8f,
                    rollAmplitudeDeg = 6.5f,
                    yawAmplitudeDeg = 1f,
                    surgeAmplitude = 0.028f,
                    heaveAmplitude = 0.008f,
                    swayAmplitude = 0.018f,
                    frequency = 0.75f,
                    turnBankFactor = 4f
                },
                CreatureSwimMotionPreset.Jellyfish => new SwimMotionParams
                {
                    pitchAmplitudeDeg = 2f,
                    rollAmplitudeDeg = 3.5f,
                    yawAmplitudeDeg = 2f,
                    surgeAmplitude = 0.008f,
                    heaveAmplitude = 0.040f,
                    swayAmplitude = 0.015f,
                    frequency = 0.55f,
                    turnBankFactor = 3f
                },
                CreatureSwimMotionPreset.Crab => new SwimMotionParams
                {
                    pitchAmplitudeDeg = 2.5f,
                    rollAmplitudeDeg = 3.5f,
                    yawAmplitudeDeg = 3f,
                    surgeAmplitude = 0.010f,
                    heaveAmplitude = 0.005f,
                    swayAmplitude = 0.012f,
                    frequency = 1.8f,
                    turnBankFactor = 8f
                },
                _ => new SwimMotionParams
                {
                    pitchAmplitudeDeg = pitchAmplitudeDeg,
                    rollAmplitudeDeg = rollAmplitudeDeg,
                    yawAmplitudeDeg = yawAmplitudeDeg,
                    surgeAmplitude = surgeAmplitude,
                    heaveAmplitude = heaveAmplitude,
                    swayAmplitude = swayAmplitude,
                    frequency = frequency,
                    turnBankFactor = turnBankFactor
                }
            };
        }

        void LateUpdate()
        {
            if ((Time.frameCount + _motionSlot) % _lodStride != 0)
                return;
            if (visualRoot == null)
                ResolveVisualRoot();
            if (visualRoot == null)
                return;

            float dt = Time.deltaTime * _lodStride;
            _phaseA += dt * _params.frequency * _freqMul * Mathf.PI * 2f;
            _phaseB += dt * _params.frequency * 0.73f * _freqMul * Mathf.PI * 2f;

            float pitch = Mathf.Sin(_phaseA) * _params.pitchAmplitudeDeg;
            float roll = Mathf.Sin(_phaseB) * _params.rollAmplitudeDeg;
            float yaw = Mathf.Sin(_phaseA * 0.47f + 0.6f) * _params.yawAmplitudeDeg;

            Vector3 worldPos = transform.position;
            Vector3 worldVelocity = (worldPos - _lastParentPos) / Mathf.Max(dt, 0.0001f);
            _lastParentPos = worldPos;
            Vector3 localVelocity = transform.InverseTransformDirection(worldVelocity);
            float bank = Mathf.Clamp(-localVelocity.x * _params.turnBankFactor, -12f, 12f);
            pitch += Mathf.Clamp(localVelocity.y * _params.turnBankFactor * 0.25f, -5f, 5f);

            // Without a child the wobble goes on this transform, which the creature's scripts move,
            // so the base is the pose they left, less last frame's wobble.
            if (visualRoot == transform)
            {
                _baseLocalPos = visualRoot.localPosition - _smoothOffset;
                _baseLocalRot = visualRoot.localRotation * Quaternion.Inverse(Quaternion.Euler(_smoothPitch, _smoothYaw, _smoothRoll + _smoothBank));
            }

            float smoothTime = 1f / Mathf.Max(motionSmoothing, 0.5f);
            _smoothPitch = Mathf.SmoothDamp(_smoothPitch, pitch, ref _smoothPitchVel, smoothTime, Mathf.Infinity, dt);
            _smoothRoll = Mathf.SmoothDamp(_smoothRoll, roll, ref _smoothRollVel, smoothTime, Mathf.Infinity, dt);
            _smoothYaw = Mathf.SmoothDamp(_smoothYaw, yaw, ref _smoothYawVel, smoothTime, Mathf.Infinity, dt);
            _smoothBank = Mathf.SmoothDamp(_smoothBank, bank, ref _smoothBankVel, smoothTime * 1.2f, Mathf.Infinity, dt);

            Vector3 targetOffset = new Vector3(
                Mathf.Cos(_phaseA * 0.85f) * _params.swayAmplitude,
                Mathf.Sin(_phaseB * 1.25f) * _params.heaveAmplitude,
                Mathf.Sin(_phaseA) * _params.surgeAmplitude);
            _smoothOffset = Vector3.SmoothDamp(_smoothOffset, targetOffset, ref _smoothOffsetVel, smoothTime, Mathf.Infinity, dt);

            visualRoot.localRotation = _baseLocalRot * Quaternion.Euler(_smoothPitch, _smoothYaw, _smoothRoll + _smoothBank);
            visualRoot.localPosition = _baseLocalPos + _smoothOffset;
        }

        void ResolveVisualRoot()
        {
            if (visualRoot != null)
                return;
            visualRoot = transform.childCount > 0 ? transform.GetChild(0) : transform;
        }

        void CacheBasePose()
        {
            if (visualRoot == null)
                return;
            _baseLocalPos = visualRoot.localPosition;
            _baseLocalRot = visualRoot.localRotation;
        }
    }
}
