/*
 * Names the entity state machines that skills activate on; Hand sends Left to Weapon3 and any
 * other hand to Weapon.
 */
namespace AC6Mod.Mech {
	public static class MechMachines {
		public const string Body = "Body";
		public const string Right = "Weapon";
		public const string Back = "Weapon2";
		public const string Left = "Weapon3";
		public const string Jet = "Jet";

		public static string Hand(WeaponHand hand) => hand == WeaponHand.Left ? Left : Right;
	}
}
