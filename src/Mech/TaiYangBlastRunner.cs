using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Mech {
    /// <summary>Runs a volley of blasts at a list of points, one point after another: after a
    /// lead-up delay each point goes off one interval after the previous, timed from the
    /// volley's launch fixed time. The server spawns the explosion effect and fires a
    /// BlastAttack per point; a health component is hit at most once per volley. With the
    /// hitbox debug config on, each point also shows a short-lived red sphere, on clients
    /// too.</summary>
    public class TaiYangBlastRunner : MonoBehaviour {
        private class Volley {
            public GameObject attacker;
            public TeamIndex team;
            public float damage;
            public bool crit;
            public Vector3[] points;
            // every blast is scheduled against this launch time
            public float launchTime;
            // index of the next point to blast
            public int next;
            public bool server;
            public HashSet<HealthComponent> hit = new HashSet<HealthComponent>();
        }

        private static Material debugMat;
        private readonly List<Volley> volleys = new List<Volley>();
        private static TaiYangBlastRunner instance;

        public static void Schedule(GameObject attacker, TeamIndex team, float damage, bool crit, Vector3[] points) {
            // A null or empty point list schedules nothing.
            if (points == null || points.Length == 0) return;
            var server = NetworkServer.active;
            var debug = AC6MechConfig.taiYangHitboxDebug != null && AC6MechConfig.taiYangHitboxDebug.Value;
            // Clients run a volley only for the debug spheres; the damage is server-only.
            if (!server && !debug) return; // clients without the debug sphere have nothing to run
            // One shared runner object is created lazily and serves every volley.
            if (instance == null) instance = new GameObject("AC6TaiYangBlastRunner").AddComponent<TaiYangBlastRunner>();
            instance.volleys.Add(new Volley {
                attacker = attacker,
                team = team,
                damage = damage,
                crit = crit,
                points = points,
                launchTime = Time.fixedTime,
                server = server
            });
        }

        private void FixedUpdate() {
            // Point k fires at launch + delay + k × interval: with 3 points, at 0.267 s, 0.333 s
            // and 0.4 s.
            var delay = 0.26666668f;
            var interval = 0.06666667f;
            // Walked backwards so RemoveAt doesn't skip the next volley.
            for (var i = volleys.Count - 1; i >= 0; i--) {
                var vol = volleys[i];
                // The while loop fires every point that is due, so a long fixed step catches up
                // instead of falling behind.
                while (vol.next < vol.points.Length && Time.fixedTime >= vol.launchTime + delay + (vol.next * interval)) {
                    Blast(vol, vol.points[vol.next]);
                    vol.next++;
                }
                if (vol.next >= vol.points.Length) volleys.RemoveAt(i);
            }
        }

        private static void Blast(Volley vol, Vector3 pos) {
            if (AC6MechConfig.taiYangHitboxDebug != null && AC6MechConfig.taiYangHitboxDebug.Value) ShowHitSphere(vol, pos);
            // server-only below: the explosion effect spawned by the server replicates like any
            // other effect
            if (!vol.server || !NetworkServer.active) return;
            if (AC6MechAssets.taiYangBlastEffect) EffectManager.SpawnEffect(AC6MechAssets.taiYangBlastEffect, new EffectData { origin = pos, scale = 1f }, true);
            new BlastAttack {
                attacker = vol.attacker,
                inflictor = vol.attacker,
                teamIndex = vol.team,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = pos,
                radius = AC6MechStaticValues.taiYangBlastRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = vol.damage,
                baseForce = AC6MechStaticValues.taiYangForce,
                crit = vol.crit,
                procCoefficient = AC6MechStaticValues.taiYangProcCoefficient,
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageTypeCombo.GenericSecondary,
                losType = BlastAttack.LoSType.None,
                modifyOutgoingBlastInfoCallback = (ref BlastAttack.BlastAttackDamageInfo info, BlastAttack.HitPoint hp) => {
                    // Blanking the health component drops the hit, so overlapping blasts of one
                    // volley damage each target once.
                    if (info.hitHealthComponent && !vol.hit.Add(info.hitHealthComponent)) info.hitHealthComponent = null;
                }
            }.Fire();
        }

        private static void ShowHitSphere(Volley vol, Vector3 pos) {
            // The debug material is copied once from the first mech renderer found, then shared by
            // every sphere.
            if (debugMat == null) {
                var mech = MechContext.Of(vol.attacker);
                var model = mech != null ? mech.Model : null;
                var anyRenderer = model ? model.GetComponentInChildren<Renderer>() : null;
                if (anyRenderer == null || anyRenderer.sharedMaterial == null) return;
                debugMat = new Material(anyRenderer.sharedMaterial);
                if (debugMat.HasProperty("_Color")) debugMat.SetColor("_Color", new Color(1f, 0.1f, 0.1f, 0.5f));
                if (debugMat.HasProperty("_EmColor")) debugMat.SetColor("_EmColor", new Color(1f, 0f, 0f));
                if (debugMat.HasProperty("_EmPower")) debugMat.SetFloat("_EmPower", 4f);
            }

            var markerSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The collider is removed so the sphere never blocks movement or shots.
            Destroy(markerSphere.GetComponent<Collider>());
            markerSphere.transform.position = pos;
            // The primitive sphere is 1 unit across, so a scale of 20 gives a diameter equal to
            // the blast's radius-10 area.
            markerSphere.transform.localScale = Vector3.one * 20f;
            markerSphere.GetComponent<Renderer>().sharedMaterial = debugMat;
            Destroy(markerSphere, 0.5f);
        }
    }
}
