/*
 * Runs a pile-bunker swing whose timings are clip frame numbers, turned into seconds by
 * Fraction(frame) * duration. OnEnter interrupts sprint flight, roots the body on the authority,
 * raises windup armour, rolls crit once and starts the camera and animation. On each fixed tick,
 * the authority sends the right and back weapon machines back to main. The first tick inside the
 * hit window drops armour, applies recoil and fires one blast at the model anchor. Update turns a
 * flattened heading toward the aim until a set frame, then holds it; OnExit releases the lock,
 * camera, armour and debug wire.
 */
using AC6Mod.Mech;
using AC6Mod.Core;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace AC6Mod.Mech.States
{
    // Pile bunker: a 52-frame swing that fires one 2.276 m blast sphere at the
    // model's anchor between frames 40 and 43; windup armour holds until then.
    public class PileBunker : BaseSkillState
    {
        /// <summary>
        /// Clip length in seconds; for example, 52 frames at 30 fps is about 1.73 s.
        /// </summary>
        private static float Duration => AC6Names.PileBunkerClipFrames / AC6Names.ClipFps;

        /// <summary>
        /// Turns a clip frame into a 0–1 fraction, which times duration gives a time. For example,
        /// frame 40 of 52 is about 1.33 s at 30 fps.
        /// </summary>
        private static float Fraction(float frame) => frame / AC6Names.PileBunkerClipFrames;

        private float duration;
        private bool windowEntered;
        private bool isCrit;
        private Transform hitboxAnchor;
        private MechMovementLock moveLock;
        private Vector3 facingDir;
        private EntityStateMachine weaponSM, weapon2SM;
        private GameObject debugSphere;
        private const int WireSegments = 64;
        private const int WireSides = 8;
        private const float WireThickness = 0.16f;
        /// <summary>
        /// The wire material and ring mesh are built once and shared by every swing.
        /// </summary>
        private static Material wireMaterial;
        private static Mesh wireMesh;
        private MechCamera camera;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = Duration;
            // The aim timer outlasts the swing by half a second.
            characterBody.SetAimTimer(duration + 0.5f);
            var ctx = MechContext.Of(gameObject);
            if (ctx != null && ctx.SprintFlight != null) ctx.SprintFlight.Interrupt();
            if (ctx != null && ctx.BackWeapons != null) ctx.BackWeapons.ForceExtend();
            if (isAuthority && ctx != null && ctx.MoveLock != null)
            {
                moveLock = ctx.MoveLock;
                // The body stays rooted from entry until pileBunkerStopFrame, converted to
                // seconds.
                moveLock.Begin(this, Fraction(AC6MechStaticValues.pileBunkerStopFrame) * duration);
            }
            // The starting horizontal heading. If the current forward is nearly vertical, it falls
            // back to the transform's forward.
            facingDir = characterDirection ? characterDirection.forward : transform.forward;
            facingDir.y = 0f;
            if (facingDir.sqrMagnitude < 0.0001f) facingDir = transform.forward;
            facingDir.Normalize();
            weaponSM = ctx != null ? ctx.RightMachine : null;
            weapon2SM = ctx != null ? ctx.BackMachine : null;
            camera = ctx != null ? ctx.Camera : null;
            if (camera != null) camera.PileBunker.Begin(this);
            PlayAnimation("FullBody, Override", "PileBunker", "PileBunker.playbackRate", duration);
            AC6MechBuffs.SetWindupArmor(characterBody, true);
            // Crit is rolled on entry and reused when the blast fires.
            isCrit = RollCrit();
            // If the model has no such child, GetSphereOrigin uses the body position instead.
            hitboxAnchor = FindModelChild("PileBunkerAnchor");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority sets moveLock, so other peers skip this.
            if (moveLock != null) moveLock.Tick(this);
            if (isAuthority)
            {
                // Any weapon machine that isn't Idle is sent back to main on every tick, which
                // keeps the arm weapons out of action during the swing.
                LockWeaponMachine(weaponSM);
                LockWeaponMachine(weapon2SM);
            }
            // The hit window includes both ends and runs from the start frame to the end frame,
            // converted to seconds.
            if (fixedAge >= Fraction(AC6MechStaticValues.pileBunkerHitStartFrame) * duration
                && fixedAge <= Fraction(AC6MechStaticValues.pileBunkerHitEndFrame) * duration)
            {
                // Limits the armour drop, recoil, blast and debug spawn to the first tick inside
                // the window.
                if (!windowEntered)
                {
                    windowEntered = true;
                    AC6MechBuffs.SetWindupArmor(characterBody, false);
                    if (isAuthority)
                    {
                        var r = AC6MechStaticValues.pileBunkerRecoil;
                        AddRecoil(r.x, r.y, r.z, r.w);
                        FireBlast();
                    }
                    TrySpawnHitboxDebug();
                }
                // The debug sphere follows the anchor only while the window lasts; after that it
                // stays put until OnExit destroys it.
                UpdateHitboxDebug();
            }
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override void Update()
        {
            base.Update();
            if (!isAuthority || !characterDirection) return;
            // Clears movement intent every frame, so the heading is set only by facingDir.
            characterDirection.moveVector = Vector3.zero;
            if (age < Fraction(AC6MechStaticValues.pileBunkerRotateUntilFrame) * duration)
            {
                Vector3 aim = GetAimRay().direction;
                aim.y = 0f;
                if (aim.sqrMagnitude > 0.0001f)
                {
                    aim.Normalize();
                    // The turn rate is 2π radians per second, one full turn a second. At 60 fps a
                    // frame allows about 0.105 rad, or 6 degrees.
                    float maxStep = 2f * Mathf.PI * Time.deltaTime;
                    facingDir = Vector3.RotateTowards(facingDir, aim, maxStep, 0f);
                    facingDir.y = 0f;
                    facingDir.Normalize();
                }
            }
            // Set every frame, so once the rotate-until frame passes the last facingDir is held.
            characterDirection.forward = facingDir;
        }

        public override void OnExit()
        {
            if (moveLock != null) moveLock.End(this);
            if (camera != null) camera.PileBunker.End(this);
            AC6MechBuffs.SetWindupArmor(characterBody, false);
            if (debugSphere) Destroy(debugSphere);
            debugSphere = null;
            base.OnExit();
        }

        private Vector3 GetSphereOrigin()
        {
            if (!hitboxAnchor) return transform.position;
            return hitboxAnchor.position;
        }

        private void FireBlast()
        {
            Vector3 origin = GetSphereOrigin();
            // Copied into a local so the callback uses the heading at the moment the blast fires.
            Vector3 facing = facingDir;
            // With no falloff and no line-of-sight test, everything within the radius of the
            // anchor takes full damage. The blast carries zero force; each hit's force comes from
            // the callback.
            var attack = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = origin,
                radius = AC6MechStaticValues.pileBunkerHitRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                losType = BlastAttack.LoSType.None,
                baseDamage = AC6MechStaticValues.pileBunkerDamageCoefficient * damageStat,
                baseForce = 0f,
                crit = isCrit,
                procCoefficient = AC6MechStaticValues.pileBunkerProcCoefficient,
                damageColorIndex = DamageColorIndex.Bleed,
                damageType = DamageTypeCombo.GenericSecondary | DamageType.IgniteOnHit | DamageType.Stun1s,
                modifyOutgoingBlastInfoCallback = (ref BlastAttack.BlastAttackDamageInfo info, BlastAttack.HitPoint hit) =>
                {
                    // Clears the AOE flag on each hit and replaces its force with a horizontal
                    // push away from the origin.
                    info.damageType.damageType &= ~DamageType.AOE;
                    info.force = FlatPushDir(origin, hit.hitPosition, facing) * AC6MechStaticValues.pileBunkerPushForce;
                },
            };
            var result = attack.Fire();
            // Spawns one impact effect per hit point, facing back toward the blast origin.
            if (VanillaRefs.PistolHitEffect)
                foreach (var hitPoint in result.hitPoints)
                    EffectManager.SimpleImpactEffect(VanillaRefs.PistolHitEffect, hitPoint.hitPosition,
                        -FlatPushDir(origin, hitPoint.hitPosition, facing), true);
        }

        private static Vector3 FlatPushDir(Vector3 origin, Vector3 hitPos, Vector3 facing)
        {
            // The height difference is dropped so the push is horizontal; for example, origin
            // (0,0,0) and hit (3,5,4) give (0.6,0,0.8). A hit straight above or below the origin
            // uses the facing instead.
            Vector3 d = hitPos - origin;
            d.y = 0f;
            return d.sqrMagnitude > 0.0001f ? d.normalized : facing;
        }

        private static void LockWeaponMachine(EntityStateMachine esm)
        {
            if (esm && !(esm.state is EntityStates.Idle)) esm.SetNextStateToMain();
        }

        private void TrySpawnHitboxDebug()
        {
            if (AC6MechConfig.pileBunkerHitboxDebug == null || !AC6MechConfig.pileBunkerHitboxDebug.Value) return;
            Material mat = GetWireMaterial();
            if (mat == null) return;
            Mesh ring = GetWireMesh();
            debugSphere = new GameObject("AC6PileBunkerHitboxWire");
            // Three copies of the ring, in perpendicular planes, form a wire sphere around the
            // anchor.
            Quaternion[] planes = { Quaternion.identity, Quaternion.Euler(90f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f) };
            foreach (Quaternion q in planes)
            {
                var go = new GameObject("Ring");
                go.transform.SetParent(debugSphere.transform, false);
                go.transform.localRotation = q;
                var mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = ring;
                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = mat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            UpdateHitboxDebug();
            // Logs the centre, radius and shader of the wire each time it spawns.
            Log.Info($"[AC6] pile bunker hitbox wire: centre {debugSphere.transform.position}, radius {AC6MechStaticValues.pileBunkerHitRadius} m, shader {mat.shader.name}");
        }

        private void UpdateHitboxDebug()
        {
            if (!debugSphere) return;
            debugSphere.transform.position = GetSphereOrigin();
        }

        private static Mesh GetWireMesh()
        {
            // Builds a torus in the XY plane: WireSegments stations around a circle of the hit
            // radius, each ringed by WireSides vertices at distance 0.08. The radius is read only
            // on the first build, since the mesh is cached afterwards.
            if (wireMesh) return wireMesh;
            float radius = AC6MechStaticValues.pileBunkerHitRadius;
            float thickness = 0.08f;

            int verts = WireSegments * WireSides;
            var vertices = new Vector3[verts];
            var normals = new Vector3[verts];
            var uvs = new Vector2[verts];
            var tris = new int[WireSegments * WireSides * 6];
            int t = 0;
            for (int i = 0; i < WireSegments; i++)
            {
                float a = i * Mathf.PI * 2f / WireSegments;
                Vector3 center = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                for (int j = 0; j < WireSides; j++)
                {
                    float b = j * Mathf.PI * 2f / WireSides;
                    // Each tube cross-section lies in the plane spanned by the outward direction
                    // and Z, so the normals point away from the tube's centre line.
                    Vector3 radial = center * Mathf.Cos(b) + Vector3.forward * Mathf.Sin(b);
                    vertices[i * WireSides + j] = center * radius + radial * thickness;
                    normals[i * WireSides + j] = radial;
                    uvs[i * WireSides + j] = new Vector2(i / (float)WireSegments, j / (float)WireSides);
                }
            }
            for (int i = 0; i < WireSegments; i++)
            {
                for (int j = 0; j < WireSides; j++)
                {
                    // The modulo wraps the last station and side back to the first, closing the
                    // torus. Each quad gives two triangles: 64 × 8 × 6 = 3072 indices.
                    int i2 = (i + 1) % WireSegments, j2 = (j + 1) % WireSides;
                    int a = i * WireSides + j, b = i2 * WireSides + j, c = i * WireSides + j2, d = i2 * WireSides + j2;
                    tris[t++] = a; tris[t++] = b; tris[t++] = c;
                    tris[t++] = b; tris[t++] = d; tris[t++] = c;
                }
            }
            wireMesh = new Mesh
            {
                name = "AC6PileBunkerHitboxRing",
                hideFlags = HideFlags.HideAndDontSave,
                vertices = vertices,
                normals = normals,
                uv = uvs,
                triangles = tris,
            };
            wireMesh.RecalculateBounds();
            return wireMesh;
        }

        private static Material GetWireMaterial()
        {
            if (wireMaterial) return wireMaterial;
            // Without the HG standard material this returns null, and TrySpawnHitboxDebug draws
            // nothing.
            if (VanillaRefs.HGStandard == null) return null;
            wireMaterial = new Material(VanillaRefs.HGStandard)
            {
                name = "matAC6PileBunkerHitboxWire",
                hideFlags = HideFlags.HideAndDontSave,
            };
            // Both the base colour and the emission are red, with emission power 2.
            wireMaterial.SetColor("_Color", Color.red);
            wireMaterial.SetColor("_EmColor", Color.red);
            wireMaterial.SetFloat("_EmPower", 2f);
            return wireMaterial;
        }

        public override InterruptPriority GetMinimumInterruptPriority() => AC6MechPriority.StateMin(MechAction.PileBunker);
    }
}
