/*
 * An entity state that adds nothing to the base EntityState behavior.
 */
namespace AC6Mod.Mech.States
{
    public class JetpackOn : EntityStates.EntityState
    {
    }
}
