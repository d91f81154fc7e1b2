/*
 * Queues TaiYang blast volleys and detonates each volley's points one after another on a fixed
 * timer. Schedule adds a volley to a lazily created singleton runner object. The runner's
 * FixedUpdate then calls Blast for every point whose time has come and drops the volley once all
 * its points are spent. Blast can draw a debug sphere, spawns the effect and fires a BlastAttack,
 * and it does the last two only on the server. Each volley keeps its own set of hit health
 * components, so a target caught by several of its blasts is struck once.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    public class TaiYangBlastRunner : MonoBehaviour
    {
        /// <summary>
        /// Shared across all volleys; it is built on first use from the attacker model's first
        /// renderer material.
        /// </summary>
        private static Material debugMat;

        private class Volley
        {
            public GameObject attacker;
            public TeamIndex team;
            public float damage;
            public bool crit;
            public Vector3[] points;
            public float launchTime;
            /// <summary>
            /// Index of the next point to detonate; the volley is finished once it reaches
            /// points.Length.
            /// </summary>
            public int next;
            /// <summary>
            /// Captured at Schedule time; on a client it stays false, so that volley only draws
            /// debug spheres.
            /// </summary>
            public bool server;
            /// <summary>
            /// Per-volley record of every health component already damaged, consulted by the blast
            /// callback.
            /// </summary>
            public HashSet<HealthComponent> hit = new HashSet<HealthComponent>();
        }

        private readonly List<Volley> volleys = new List<Volley>();
        /// <summary>
        /// Lazily created singleton that hosts FixedUpdate for all queued volleys.
        /// </summary>
        private static TaiYangBlastRunner instance;

        public static void Schedule(GameObject attacker, TeamIndex team, float damage, bool crit, Vector3[] points)
        {
            if (points == null || points.Length == 0)
                return;
            bool server = NetworkServer.active;
            bool debug = AC6MechConfig.taiYangHitboxDebug != null && AC6MechConfig.taiYangHitboxDebug.Value;
            // A client without the hitbox debug setting has nothing to do, so it queues nothing; a
            // client with it queues volleys only to draw the spheres.
            if (!server && !debug)
                return;
            if (instance == null)
                instance = new GameObject("AC6TaiYangBlastRunner").AddComponent<TaiYangBlastRunner>();
            instance.volleys.Add(new Volley
            {
                attacker = attacker,
                team = team,
                damage = damage,
                crit = crit,
                points = points,
                launchTime = Time.fixedTime,
                server = server
            });
        }

        private void FixedUpdate()
        {
            // First blast lands 0.8/3 ≈ 0.267 s after launch, and each later point follows 0.267/4
            // ≈ 0.067 s after the one before. With three points launched at t0, they go off at
            // t0+0.267, t0+0.333 and t0+0.400.
            float firstDelay = 0.8f / 3f;
            float gap = firstDelay / 4f;
            // Iterates backwards so RemoveAt does not shift a volley that has not been visited
            // yet.
            for (int i = volleys.Count - 1; i >= 0; i--)
            {
                Volley v = volleys[i];
                // A while loop, not an if, so that several points that fall due within one fixed
                // step all detonate in order.
                while (v.next < v.points.Length && Time.fixedTime >= v.launchTime + firstDelay + v.next * gap)
                {
                    Blast(v, v.points[v.next]);
                    v.next++;
                }
                if (v.next >= v.points.Length)
                    volleys.RemoveAt(i);
            }
        }

        private static void Blast(Volley vol, Vector3 pos)
        {
            if (AC6MechConfig.taiYangHitboxDebug != null && AC6MechConfig.taiYangHitboxDebug.Value)
                ShowHitSphere(vol, pos);

            // Rechecks the live server flag as well as the one captured at scheduling.
            if (!vol.server || !NetworkServer.active)
                return;

            if (AC6MechAssets.taiYangBlastEffect)
                EffectManager.SpawnEffect(AC6MechAssets.taiYangBlastEffect, new EffectData
                {
                    origin = pos,
                    scale = 1f
                }, true);

            BlastAttack bomb = new BlastAttack();
            bomb.attacker = vol.attacker;
            bomb.inflictor = vol.attacker;
            bomb.teamIndex = vol.team;
            bomb.attackerFiltering = AttackerFiltering.NeverHitSelf;
            bomb.position = pos;
            bomb.radius = AC6MechStaticValues.taiYangBlastRadius;
            bomb.falloffModel = BlastAttack.FalloffModel.None;
            bomb.baseDamage = vol.damage;
            bomb.baseForce = 300f;
            bomb.crit = vol.crit;
            bomb.procCoefficient = AC6MechStaticValues.taiYangProcCoefficient;
            bomb.damageColorIndex = DamageColorIndex.Default;
            bomb.damageType = DamageTypeCombo.GenericSecondary;
            bomb.losType = BlastAttack.LoSType.None;
            // HashSet.Add returns false for a component this volley has already hit; clearing
            // hitHealthComponent then drops that repeat hit from this blast.
            bomb.modifyOutgoingBlastInfoCallback = delegate (ref BlastAttack.BlastAttackDamageInfo info, BlastAttack.HitPoint hp)
            {
                if (info.hitHealthComponent && !vol.hit.Add(info.hitHealthComponent))
                    info.hitHealthComponent = null;
            };
            bomb.Fire();
        }

        // Temporary visual: scaled red sphere at the blast spot,
        // destroyed after 0.5s. Debug-only aid for hitbox calibration.
        private static void ShowHitSphere(Volley vol, Vector3 pos)
        {
            // If the attacker has no model renderer with a material, no sphere is drawn and the
            // build is tried again on the next blast.
            if (debugMat == null)
            {
                CharacterBody ownerBody = vol.attacker ? vol.attacker.GetComponent<CharacterBody>() : null;
                Transform model = ownerBody && ownerBody.modelLocator ? ownerBody.modelLocator.modelTransform : null;
                Renderer first = model ? model.GetComponentInChildren<Renderer>() : null;
                if (first == null || first.sharedMaterial == null)
                    return;
                debugMat = new Material(first.sharedMaterial);
                if (debugMat.HasProperty("_Color"))
                    debugMat.SetColor("_Color", new Color(1f, 0.1f, 0.1f, 0.5f));
                if (debugMat.HasProperty("_EmColor"))
                    debugMat.SetColor("_EmColor", new Color(1f, 0f, 0f));
                if (debugMat.HasProperty("_EmPower"))
                    debugMat.SetFloat("_EmPower", 4f);
            }
            GameObject s = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Removing the collider keeps the marker from blocking movement or projectiles during
            // its 0.5 s life.
            Destroy(s.GetComponent<Collider>());
            s.transform.position = pos;
            // A Unity primitive sphere has a diameter of 1, so this scale draws a sphere 20 units
            // across, 10 in radius.
            s.transform.localScale = Vector3.one * 20f;
            s.GetComponent<Renderer>().sharedMaterial = debugMat;
            Destroy(s, 0.5f);
        }
    }
}
