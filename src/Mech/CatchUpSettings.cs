namespace AC6Mod.Mech
{
    /// <summary>
    /// How a held camera pivot catches up with the mech: SmoothDamp smoothing time,
    /// speed cap, and whether only the horizontal position follows.
    /// </summary>
    public struct CatchUpSettings
    {
        public float smoothTime;   // s
        public float maxSpeed;     // m/s
        /// <summary>
        /// When true, only the horizontal position catches up and the pivot height stays as it is.
        /// </summary>
        public bool horizontalOnly;

        public CatchUpSettings(float smoothTime, float maxSpeed, bool horizontalOnly)
        {
            this.smoothTime = smoothTime;
            this.maxSpeed = maxSpeed;
            this.horizontalOnly = horizontalOnly;
        }
    }
}
