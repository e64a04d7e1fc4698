using UnityEngine;

namespace SnowGlobe
{
    /// <summary>
    /// Scrap item whose snow is moved by script in the particle system's local space, so turning
    /// the globe changes where the flakes settle.
    /// </summary>
    public class SnowGlobeItem : GrabbableObject
    {
        // Animated child for the shake bob.
        public Transform visual;

        // Snow particles, simulated by this script.
        public ParticleSystem snowSystem;
        public ParticleSystemRenderer snowRenderer;

        // Sounds.
        public AudioSource audioSource;
        public AudioClip chime;

        public AudioSource musicSource;
        /// <summary>
        /// -1 means no melody is pending; UpdateMelody counts it down only while it is &gt;= 0.
        /// </summary>
        private float _melodyDelay = -1f;

        // Set from the prefab by SnowGlobePrefab.
        public Vector3 domeCenter;
        public float domeRadius;
        public float floorY;
        public float[] groundHeights; // 96x96 terrain height grid
        private const float FlakeMargin = 0.006f; // keep flakes off the glass
        private const float FallSpeed = 0.035f;   // m/s downward
        private const float DriftSpeed = 0.13f;   // m/s toward the scrap

        // Snow simulation state.
        private ParticleSystem.Particle[] _particles;
        private Vector3[] _vel;
        private float[] _speedMul;  // per-flake speed factor
        private float[] _phase;     // per-flake wander phase
        private int _count;
        private float _driftRemaining;
        private float _driftTotal;
        private Transform _target;
        private Vector3 _lastDirWorld;
        private bool _hasDir; // keeps the last direction if the target disappears
        private float _shakeAnim;
        private Vector3 _lastGravityLocal; // local gravity direction at the last simulation step
        private bool _settled;
        private float _stillTime; // how long nothing has moved noticeably
        private bool _initialized;
        private float _nextMelodyNoise; // next monster noise pulse while the melody plays

        private const float ShakeAnimLength = 0.75f;
        private float _floor;
        private float _radius;
        private Vector3 _center;

        public override void Start()
        {
            base.Start();
            // The cooldown is read once at spawn, so a config change only affects globes spawned
            // afterwards.
            useCooldown = Settings.ShakeCooldown.Value;
            AssignMixerGroup();
            InitSnow();
        }

        // Routes the chime source through the game's diegetic mixer.
        private void AssignMixerGroup()
        {
            try
            {
                var mixer = SoundManager.Instance != null ? SoundManager.Instance.diageticMixer : null;
                if (mixer == null || audioSource == null) return;
                var groups = mixer.FindMatchingGroups("Master");
                // If no group is named "Master", an empty-name search is tried, and the first
                // match is used.
                if (groups == null || groups.Length == 0) groups = mixer.FindMatchingGroups(string.Empty);
                if (groups != null && groups.Length > 0) audioSource.outputAudioMixerGroup = groups[0];
            }
            catch (System.Exception e) { SnowGlobePlugin.Log.LogWarning("Could not assign mixer group: " + e.Message); }
        }

        // Snow particles are simulated here — gravity is rotated into the dome's
        // LOCAL frame every frame, so turning the globe changes where the snow falls
        private void InitSnow()
        {
            if (snowSystem == null) return;
            _center = domeCenter;
            // The flake boundary sits FlakeMargin inside the glass and never drops below 0.02,
            // even for a zero or tiny domeRadius.
            _radius = Mathf.Max(0.02f, domeRadius - FlakeMargin);
            _floor = floorY + 0.0018f;
            _count = SnowGlobePrefab.FlakeCount;
            _particles = new ParticleSystem.Particle[_count];
            _vel = new Vector3[_count];
            _speedMul = new float[_count];
            _phase = new float[_count];
            // emit inside the glass, resting on the ground
            float emitRadius = Mathf.Sqrt(Mathf.Max(0.0001f, _radius * _radius - (floorY - _center.y) * (floorY - _center.y))) * 0.92f;
            snowSystem.Play();
            var emit = new ParticleSystem.EmitParams
            {
                velocity = Vector3.zero,
                startColor = Color.white,
                applyShapeToPosition = false
            };
            for (int i = 0; i < _count; i++)
            {
                Vector2 xz = Random.insideUnitCircle * emitRadius;
                float x = _center.x + xz.x, z = _center.z + xz.y;
                emit.position = new Vector3(x, GroundAt(x, z) + 0.0015f + Random.value * 0.003f, z);
                emit.startSize = Random.Range(0.0009f, 0.0019f);
                // A lifetime this long keeps the flake count fixed, so the per-flake arrays stay
                // aligned with the particles.
                emit.startLifetime = 100000f;                   // never expires
                emit.rotation3D = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
                snowSystem.Emit(emit, 1);
                _speedMul[i] = Random.Range(0.55f, 1.25f);
                _phase[i] = Random.value * 6.2832f;
            }
            _settled = false; // emitted flakes must simulate once
            _initialized = true;
            _lastGravityLocal = Vector3.zero;
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            if (!buttonDown) return;
            if (GameNetworkManager.Instance == null || GameNetworkManager.Instance.localPlayerController == null) return;
            Shake();
        }

        // Chime, monster noise, delayed melody and snow drift toward the nearest scrap.
        private void Shake()
        {
            float vol = Settings.ChimeVolume.Value;
            if (audioSource != null && chime != null && vol > 0f)
            {
                audioSource.pitch = Random.Range(0.97f, 1.03f); // tiny human variation
                audioSource.PlayOneShot(chime, vol);
                WalkieTalkie.TransmitOneShotAudio(audioSource, chime, vol); // broadcast to walkie-talkies
            }

            // configurable monster noise
            float range = Settings.ChimeNoiseRange.Value;
            if (range > 0f && RoundManager.Instance != null)
            {
                float loud = Settings.ChimeNoiseLoudness.Value;
                RoundManager.Instance.PlayAudibleNoise(transform.position, range, loud, 0,
                    isInElevator && StartOfRound.Instance != null && StartOfRound.Instance.hangarDoorsClosed, 0);
                // Only loud chimes (>= 0.6) reset the holder's loud-noise timer.
                if (loud >= 0.6f && playerHeldBy != null) playerHeldBy.timeSinceMakingLoudNoise = 0f;
            }

            if (musicSource != null && musicSource.clip != null && Settings.MelodyVolume.Value > 0f)
            {
                // Shaking again restarts the melody and resets its delay.
                musicSource.Stop();
                _melodyDelay = 1.25f; // melody starts after the chime
            }
            // The drift always lasts at least 0.5 s.
            _driftTotal = Mathf.Max(0.5f, Settings.DriftSeconds.Value);
            _driftRemaining = _driftTotal;
            var scrap = FindNearestScrap();
            _target = scrap != null ? scrap.transform : null;
            _hasDir = false;
            if (_target != null)
            {
                // The starting direction is stored so the drift keeps a heading even if the target
                // disappears.
                _lastDirWorld = (_target.position - WorldCenter()).normalized;
                _hasDir = true;
            }
            Stir(0.32f);
            _shakeAnim = ShakeAnimLength;
        }

        // Ground height lookup: bilinear over the 96x96 grid covering the dome's XZ footprint.
        private float GroundAt(float x, float z)
        {
            if (groundHeights == null || domeRadius <= 0f) return floorY;
            const int N = SnowGlobePrefab.GroundGrid;
            // N points span the full diameter. For example, radius 0.1 and N 96 give a step of 0.2
            // / 95 ≈ 0.0021.
            float step = 2f * domeRadius / (N - 1);
            // The grid is indexed from -domeRadius in x and z. The 1.001 clamp keeps ix + 1 and iz
            // + 1 at or below N - 1.
            float gx = Mathf.Clamp((x + domeRadius) / step, 0f, N - 1.001f);
            float gz = Mathf.Clamp((z + domeRadius) / step, 0f, N - 1.001f);
            int ix = (int)gx, iz = (int)gz;
            float fx = gx - ix, fz = gz - iz;
            // The grid is stored row-major, with rows of N along x.
            float h00 = groundHeights[iz * N + ix], h10 = groundHeights[iz * N + ix + 1];
            float h01 = groundHeights[(iz + 1) * N + ix], h11 = groundHeights[(iz + 1) * N + ix + 1];
            return Mathf.Lerp(Mathf.Lerp(h00, h10, fx), Mathf.Lerp(h01, h11, fx), fz);
        }

        // the dome center in world space, via the particle system's frame
        private Vector3 WorldCenter()
        {
            return snowSystem != null
                ? snowSystem.transform.TransformPoint(_center)
                : transform.position;
        }

        private GrabbableObject FindNearestScrap()
        {
            GrabbableObject best = null;
            float bestDist = float.MaxValue;
            Vector3 worldCenter = WorldCenter();
            // Every shake scans all grabbable objects in the scene.
            foreach (var obj in FindObjectsOfType<GrabbableObject>())
            {
                if (obj == null || obj == this || obj.itemProperties == null) continue;
                if (!obj.itemProperties.isScrap) continue;
                if (obj.isInShipRoom || obj.isInElevator) continue;
                if (obj is RagdollGrabbableObject) continue; // bodies don't count
                // Squared distance orders results the same as distance without a square root.
                float d = (obj.transform.position - worldCenter).sqrMagnitude;
                if (d < bestDist) { bestDist = d; best = obj; }
            }
            return best;
        }

        // kick the snow up
        private void Stir(float strength)
        {
            if (!_initialized) return;
            for (int i = 0; i < _count; i++)
                _vel[i] += (Random.onUnitSphere * strength + Vector3.up * strength * 0.4f) * _speedMul[i];
            _settled = false;
        }

        // picking it up gives the snow a small jolt
        public override void EquipItem()
        {
            base.EquipItem();
            Stir(0.12f);
        }

        // landing: gentle stir, no sound, no shake anim
        public override void OnHitGround()
        {
            base.OnHitGround();
            Stir(0.18f);
        }

        public override void EnableItemMeshes(bool enable)
        {
            base.EnableItemMeshes(enable);
            // The snow is hidden and shown along with the item meshes.
            if (snowRenderer != null) snowRenderer.enabled = enable;
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
            UpdateMelody();
            AnimateShake();
            SimulateSnow();
        }

        // starts the melody after its delay and, while it plays, pulses monster noise every 3 s
        private void UpdateMelody()
        {
            if (musicSource == null) return;
            if (_melodyDelay >= 0f)
            {
                _melodyDelay -= Time.deltaTime;
                if (_melodyDelay < 0f)
                {
                    musicSource.volume = Settings.MelodyVolume.Value;
                    musicSource.Play();
                    // The first noise pulse fires right away when the melody starts.
                    _nextMelodyNoise = Time.time;
                    WalkieTalkie.TransmitOneShotAudio(audioSource, musicSource.clip, Settings.MelodyVolume.Value);
                }
            }
            if (musicSource.isPlaying && Settings.MelodyAttractsMonsters.Value && Time.time >= _nextMelodyNoise)
            {
                _nextMelodyNoise = Time.time + 3f;
                float range = Settings.ChimeNoiseRange.Value;
                if (range > 0f && RoundManager.Instance != null)
                    RoundManager.Instance.PlayAudibleNoise(transform.position, range, Settings.ChimeNoiseLoudness.Value * ShakeAnimLength, 0,
                        isInElevator && StartOfRound.Instance != null && StartOfRound.Instance.hangarDoorsClosed, 0);
            }
        }

        private void AnimateShake()
        {
            if (visual == null) return;
            if (_shakeAnim > 0f)
            {
                _shakeAnim -= Time.deltaTime;
                float p = Mathf.Clamp01(_shakeAnim / ShakeAnimLength); // 1 -> 0 as the animation ends
                // Squaring the fade makes the shake die away faster near its end.
                float env = p * p; // ease out so it settles instead of snapping
                float t = Time.time;
                visual.localRotation = Quaternion.Euler(
                    Mathf.Sin(t * 43f) * 16f * env,
                    Mathf.Sin(t * 29f) * 8f * env,
                    Mathf.Sin(t * 37f + 1.3f) * 18f * env);
                visual.localPosition = new Vector3(
                    Mathf.Sin(t * 51f) * 0.012f * env,
                    Mathf.Abs(Mathf.Sin(t * 31f)) * 0.03f * env,
                    Mathf.Sin(t * 47f + 0.7f) * 0.012f * env);
            }
            else if (visual.localPosition != Vector3.zero || visual.localRotation != Quaternion.identity)
            {
                visual.localPosition = Vector3.zero;
                visual.localRotation = Quaternion.identity;
            }
        }

        private void SimulateSnow()
        {
            if (!_initialized) return;
            // Capping dt at 0.04 s stops a long frame from throwing flakes through the glass or
            // ground.
            float dt = Mathf.Min(Time.deltaTime, 0.04f); // cap hitches
            if (dt <= 0f) return;

            bool driftPhase = _driftRemaining > 0f;
            // The drift timer counts down before the distance check, so a drift still expires
            // while the simulation is skipped.
            if (driftPhase) _driftRemaining -= dt;

            // skip the simulation when the local player is more than 50 m away
            var localPlayer = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            // 2500 is 50 squared.
            if (localPlayer != null && (localPlayer.transform.position - transform.position).sqrMagnitude > 2500f) return;

            // gravity is fixed in WORLD space — rotate it into the dome's local frame
            Transform sys = snowSystem.transform;
            Vector3 gravityLocal = sys.InverseTransformDirection(Vector3.down).normalized;
            if (!driftPhase && _settled)
            {
                // settled snow only moves again once the globe is turned noticeably
                if ((gravityLocal - _lastGravityLocal).sqrMagnitude < 0.0004f) return;
                _stillTime = 0f;
            }

            _lastGravityLocal = gravityLocal;

            Vector3 dirLocal = Vector3.zero;
            float driftStrength = 0f;
            if (driftPhase)
            {
                if (_target != null) // follow the scrap while it exists
                {
                    Vector3 w = _target.position - WorldCenter();
                    if (w.sqrMagnitude > 0.0001f) { _lastDirWorld = w.normalized; _hasDir = true; }
                }
                // otherwise keep the last known direction
                if (_hasDir) dirLocal = sys.InverseTransformDirection(_lastDirWorld).normalized;
                // drift eases in over 0.6 s and out over the last 0.9 s
                float drifted = _driftTotal - _driftRemaining;
                // For example, with a 5 s drift and 0.3 s elapsed, this gives SmoothStep(0.5) =
                // 0.5 times the end factor of 1.
                driftStrength = Mathf.SmoothStep(0f, 1f, drifted / 0.6f) * Mathf.SmoothStep(0f, 1f, _driftRemaining / 0.9f);
            }

            snowSystem.GetParticles(_particles, _count);
            float t = Time.time;
            // Exponential smoothing keeps the easing the same at any frame rate. For example, dt
            // 0.02 and 0.7 s give about 0.028 of the way per frame.
            float damp = 1f - Mathf.Exp(-dt / (driftPhase ? 0.55f : 0.7f));
            float maxSpeedSq = 0f;
            for (int i = 0; i < _count; i++)
            {
                var pos = _particles[i].position;
                var prev = pos;
                var vel = _vel[i];
                // Each flake eases toward a terminal speed along local gravity, so "down" follows
                // the globe's orientation.
                Vector3 target = gravityLocal * (FallSpeed * _speedMul[i]);
                if (driftPhase)
                {
                    float ph = _phase[i];
                    // A per-flake wander of at most 0.025 m/s is added, and it is present only
                    // during the drift.
                    target += new Vector3(Mathf.Sin(t * 2.1f + ph), Mathf.Sin(t * 1.7f + ph * 1.9f), Mathf.Sin(t * 2.6f + ph * 0.7f)) * (0.025f * driftStrength);
                    target += dirLocal * (DriftSpeed * driftStrength * _speedMul[i]);
                }
                vel = Vector3.Lerp(vel, target, damp);
                pos += vel * dt;
                // keep flakes inside the glass
                var off = pos - _center;
                float dist = off.magnitude;
                if (dist > _radius)
                {
                    Vector3 outward = off / dist;        // outward pointing unit vector
                    pos = _center + outward * _radius;    // pin on the inner surface
                    float outSpeed = Vector3.Dot(vel, outward);
                    if (outSpeed > 0f) vel -= outward * outSpeed; // stop the outward component only
                }
                float ground = GroundAt(pos.x, pos.z) + 0.0018f;
                // where the ground rises steeply, keep the flake's previous XZ instead of climbing
                if (ground - prev.y > 0.008f) { pos.x = prev.x; pos.z = prev.z; vel.x *= 0.2f; vel.z *= 0.2f; ground = GroundAt(pos.x, pos.z) + 0.0018f; }
                if (pos.y < ground)
                {
                    pos.y = ground;
                    // Only the downward component is removed, so a flake can still leave the
                    // ground upward.
                    if (vel.y < 0f) vel.y = 0f;
                    vel.x *= 0.9f; vel.z *= 0.9f;
                }
                _particles[i].position = pos;
                // Particle velocity is zeroed so the particle system adds no motion of its own.
                _particles[i].velocity = Vector3.zero; // positions are driven here, not by the particle system
                _vel[i] = vel;
                float speedSq = vel.sqrMagnitude;
                if (speedSq > maxSpeedSq) maxSpeedSq = speedSq;
            }
            snowSystem.SetParticles(_particles, _count);

            // settled = no longer drifting AND nothing has moved noticeably for half a second
            _stillTime = !driftPhase && maxSpeedSq < 0.000020f ? _stillTime + dt : 0f;
            // Once settled, the next frames return early until the globe is turned or stirred.
            _settled = _stillTime > 0.5f;
        }
    }
}
