using EntityStates;

namespace AC6Mod.Modules.BaseStates
{
    // Here you can see inheritence in action since every BaseTimedSkillState is going to have a duration, cast start and end time.
    // Also seehow we reimplement the different kinds of skill states!
    public class ExampleTimedSkillState : BaseTimedSkillState
    {
        // Length of the state in seconds
        public override float TimedBaseDuration
        {
            // The state's total length. The cast window below is placed inside it.
            get => 1.5f;
        }

        // Time to cast the skill in seconds.
        public override float TimedBaseCastStartPercentTime
        {
            // 0.2 is used as a fraction of the duration. For example, 0.2 × 1.5 s puts the cast at
            // 0.3 s.
            get => 0.2f;
        }

        /// <summary>
        /// This is the end of the cast window, on the same scale as the start value. 0.9 × 1.5 s =
        /// 1.35 s.
        /// </summary>
        public override float TimedBaseCastEndPercentTime
        {
            get => 0.9f;
        }

        // This is where we implement the functionality of our skill state.
        protected override void OnCastEnter()
        {
        }

        /// <summary>
        /// Left empty in the example. Put per-tick skill logic here.
        /// </summary>
        protected override void OnCastFixedUpdate()
        {
        }

        protected override void OnCastExit()
        {
        }
    }

    // This is another example for a timed state.
    public class ExampleDelayedSkillState : BaseTimedSkillState
    {
        // Length of the state in seconds
        public override float TimedBaseDuration
        {
            get => 1.5f;
        }

        // Time to cast the skill in seconds.
        public override float TimedBaseCastStartPercentTime
        {
            // No end time is overridden here, so this state uses whatever end time the base class
            // supplies.
            get => 0.2f;
        }

        // This is where we implement the functionality of our skill state.
        protected override void OnCastEnter()
        {
        }

    }
}
