using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// One camera contribution, expressed as a DELTA from the standard third-person
    /// mech camera: features compose by addition (per field) with the FOV part by
    /// multiplication. Units are camera units (about one metre each); fovMultiplier 1
    /// keeps the base field of view.
    /// </summary>
    public struct CameraOffset
    {
        /// <summary>The sum identity: the standard camera, unchanged.</summary>
        public static readonly CameraOffset Zero = new CameraOffset(0f, 0f, 0f, 1f);

        public float right;         // + = the camera moves right (camera units)
        public float up;            // + = the camera moves up (camera units)
        public float distance;      // + = farther behind the mech; - = closer (camera units)
        public float fovMultiplier; // 1 = standard; x2 = twice as wide

        public CameraOffset(float right, float up, float distance, float fovMultiplier)
        {
            this.right = right;
            this.up = up;
            this.distance = distance;
            this.fovMultiplier = fovMultiplier;
        }

        /// <summary>
        /// The comparisons are exact floats, so a blended value that merely approaches zero is not
        /// IsZero.
        /// </summary>
        public bool IsZero { get { return right == 0f && up == 0f && distance == 0f && fovMultiplier == 1f; } }

        // Linear mix of the two bounds; t outside [0, 1] clamps to an end.
        public static CameraOffset Lerp(CameraOffset a, CameraOffset b, float t)
        {
            // Returning the endpoints unchanged guarantees exact key values at t = 0 and t = 1.
            if (t >= 1f) return b;
            if (t <= 0f) return a;
            return new CameraOffset(
                a.right + (b.right - a.right) * t,
                a.up + (b.up - a.up) * t,
                a.distance + (b.distance - a.distance) * t,
                a.fovMultiplier + (b.fovMultiplier - a.fovMultiplier) * t);
        }

        // Independent features: positions summed per coordinate, fov multiplied.
        public static CameraOffset Combine(CameraOffset a, CameraOffset b)
        {
            // Field of view multiplies. For example, x1.2 combined with x0.5 gives x0.6, while the
            // other fields add.
            return new CameraOffset(
                a.right + b.right,
                a.up + b.up,
                a.distance + b.distance,
                a.fovMultiplier * b.fovMultiplier);
        }

        public override string ToString()
        {
            return string.Format("right {0:0.###}, up {1:0.###}, distance {2:0.###}, fov x{3:0.###}",
                right, up, distance, fovMultiplier);
        }
    }
}
