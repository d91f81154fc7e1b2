/*
 * Carries a set of blast points, a crit flag and a hold time with the state. On entry it passes
 * the points and damage to TaiYangBlastRunner.Schedule, then waits holdSeconds. On exit it fades
 * the TaiYang override layer back to Empty.
 */
using AC6Mod.Core;
using AC6Mod.Mech;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Mech.States
{
    // Tai Yang launch: hands the blast points to TaiYangBlastRunner at 5x damage,
    // then holds for holdSeconds. Points, crit and hold time are synced.
    public class TaiYangLaunch : BaseState
    {
        public Vector3[] points;
        public bool crit;
        public float holdSeconds;

        public override void OnEnter()
        {
            base.OnEnter();
            if (points != null && characterBody != null)
            {
                // Runs wherever OnEnter runs with points set. Damage is the coefficient times
                // damageStat, using the synced crit.
                TaiYangBlastRunner.Schedule(gameObject, characterBody.teamComponent.teamIndex,
                    AC6MechStaticValues.taiYangDamageCoefficient * damageStat, crit, points);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // A holdSeconds of zero exits on the first tick.
            if (fixedAge >= holdSeconds && isAuthority) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            PlayCrossfade("TaiYang, Override", "Empty", 0.1f);
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(crit);
            writer.Write(holdSeconds);
            // The point count goes as one byte. Null points are sent as zero, so the reader
            // creates an empty array rather than null.
            int n = points != null ? points.Length : 0;
            writer.Write((byte)n);
            for (int i = 0; i < n; i++) writer.Write(points[i]);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            crit = reader.ReadBoolean();
            holdSeconds = reader.ReadSingle();
            int n = reader.ReadByte();
            points = new Vector3[n];
            // Points are read back in the order they were written, one Vector3 each.
            for (int i = 0; i < n; i++) points[i] = reader.ReadVector3();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => AC6MechPriority.StateMin(MechAction.TaiYang);
    }
}
