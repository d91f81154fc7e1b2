// Stand-in for KinematicCharacterController (not the real library): the motor's capsule and its unground timer.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        private CapsuleCollider capsule;
        // Time.time until which the motor must not snap to the ground.
        private float ungroundUntil = -1f;

        // The body's capsule collider, found on first use.
        public CapsuleCollider Capsule
        {
            get
            {
                if (!capsule) capsule = GetComponent<CapsuleCollider>();
                return capsule;
            }
        }

        public bool MustUnground => Time.time < ungroundUntil;

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            CapsuleCollider c = Capsule;
            if (!c) return;
            c.radius = radius;
            c.height = height;
            c.center = new Vector3(0f, yOffset, 0f);
        }

        public void ForceUnground(float time)
        {
            ungroundUntil = Time.time + time;
        }
    }
}
