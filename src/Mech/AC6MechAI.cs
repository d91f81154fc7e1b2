using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using System.Collections.Generic;
using UnityEngine;

namespace AC6Mod.Mech
{
    public static class AC6MechAI
    {
        public static void AddDrivers( UnityEngine.GameObject master )
        {
            var ai = master.GetComponent< BaseAI >();
            // A short damp time and a high turn rate let the mech aim close to instantly.
            ai.aimVectorDampTime = AC6MechStaticValues.aiAimDampTime;
            ai.aimVectorMaxSpeed = AC6MechStaticValues.aiAimMaxSpeed;

            var skills = MechSetup.BodyPrefab.GetComponent< SkillLocator >();
            var hands = HandWeapons( skills );

            // Assault Armor first, so it outranks all drivers behind it.
            if ( MechSetup.AssaultArmorSkill != null )
            {
                var armor = Use( master, SkillSlot.Utility, MechSetup.AssaultArmorSkill, AC6MechStaticValues.assaultArmorAiRange );
                // Fires without sight or aim, as it needs neither.
                armor.selectionRequiresTargetLoS = false;
                armor.activationRequiresAimConfirmation = false;
            }

            // One driver per back weapon the body offers, whatever its selection: only the skill that
            // is actually equipped can satisfy a driver's required skill.
            foreach ( var variant in skills.special.skillFamily.variants )
            {
                if ( variant.skillDef == null || !AC6MechBackWeapons.bySkillDef.TryGetValue( variant.skillDef, out var weapon ) ) continue;
                Use( master, SkillSlot.Special, variant.skillDef, weapon.aiRange );
            }

            // Single-launcher back weapons also get drivers on the special and utility slots.
            foreach ( var weapon in AC6MechBackWeapons.All )
            {
                // Only weapons that have a single-launcher skill get these extra drivers.
                if ( !AC6MechBackWeapons.singleLauncherSkillDef.TryGetValue( weapon, out var primaryDef ) ) continue;
                Use( master, SkillSlot.Special, primaryDef, weapon.aiRange, closeIn: false );
                Use( master, SkillSlot.Utility, primaryDef, weapon.aiRange, closeIn: false );
            }

            // Hand weapons, earliest first: full-body weapons, then key-press weapons, then the rest,
            // which the AI holds down.
            foreach ( var h in hands )
                if ( h.Weapon.fullBody ) Use( master, h.Slot, h.Def, h.Weapon.aiRange, h.Weapon.aiCloseIn );
            foreach ( var h in hands )
                if ( !h.Weapon.fullBody && h.Weapon.mustKeyPress ) Use( master, h.Slot, h.Def, h.Weapon.aiRange, h.Weapon.aiCloseIn );
            foreach ( var h in hands )
                if ( !h.Weapon.fullBody && !h.Weapon.mustKeyPress ) Use( master, h.Slot, h.Def, h.Weapon.aiRange, h.Weapon.aiCloseIn ).buttonPressType
                    = AISkillDriver.ButtonPressType.Hold;

            // Boost dodge toward the target while it is farther than 30m, once per selection.
            if ( MechSetup.BoostDodgeSkill != null )
            {
                // No upper range, so only minDistance limits when it is picked.
                var dodge = Use( master, SkillSlot.Utility, MechSetup.BoostDodgeSkill, float.PositiveInfinity, closeIn: true );
                dodge.minDistance = AC6MechStaticValues.boostDodgeAiMinRange;
                dodge.selectionRequiresTargetLoS = false;
                dodge.activationRequiresAimConfirmation = false;
                dodge.noRepeat = true;
            }

            // Added after every skill driver so chasing is chosen only when no skill can be used.
            var chase = Move( master, "Chase", AISkillDriver.TargetType.CurrentEnemy );
            chase.movementType = AISkillDriver.MovementType.ChaseMoveTarget;

            // Without an enemy to chase, follow the leader while farther than 20m.
            var follow = Move( master, "Follow owner", AISkillDriver.TargetType.CurrentLeader );
            follow.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            follow.minDistance = AC6MechStaticValues.aiFollowOwnerDistance;
        }

        private struct HandWeaponList
        {
            /// <summary>
            /// Wrapped in a struct so it can be passed by ref while each slot's variants are added.
            /// </summary>
            public List<( SkillSlot Slot, SkillDef Def, WeaponDef Weapon )> list;
        }

        // In loadout menu order: the secondary slot's variants first, then the primary's, so the AI
        // works whatever the player has chosen.
        private static List<( SkillSlot Slot, SkillDef Def, WeaponDef Weapon )> HandWeapons( SkillLocator skills )
        {
            var a = new HandWeaponList { list = new List<( SkillSlot, SkillDef, WeaponDef )>() };
            AddHandWeapons( SkillSlot.Secondary, skills.secondary, ref a );
            AddHandWeapons( SkillSlot.Primary, skills.primary, ref a );
            return a.list;
        }

        // maxDistance is the weapon's AI range.
        private static AISkillDriver Use( GameObject master, SkillSlot slot, SkillDef def, float range,
                                          bool closeIn = false )
        {
            var d = master.AddComponent< AISkillDriver >();
            d.customName = def.skillName + " (" + slot + ")";
            d.skillSlot = slot;
            d.requiredSkill = def;
            d.requireSkillReady = true;
            d.minDistance = 0f;
            // minDistance is 0, so the driver can be chosen anywhere from point-blank out to this
            // range.
            d.maxDistance = range;
            d.selectionRequiresTargetLoS = true;
            d.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            d.aimType = AISkillDriver.AimType.AtMoveTarget;
            // Skill drivers by default need sight of the target and aim confirmation before
            // firing.
            d.activationRequiresAimConfirmation = true;

            // closeIn: walk toward the target rather than strafing around it.
            d.movementType   = closeIn ? AISkillDriver.MovementType.ChaseMoveTarget
                                       : AISkillDriver.MovementType.StrafeMovetarget;
            d.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            return d;
        }

        // A movement-only driver: no skill slot, no button pressed.
        private static AISkillDriver Move( GameObject master, string name, AISkillDriver.TargetType target )
        {
            var d = master.AddComponent< AISkillDriver >();
            d.customName = name;
            d.skillSlot = SkillSlot.None;
            d.moveTargetType = target;
            d.aimType = AISkillDriver.AimType.AtMoveTarget;
            d.buttonPressType = AISkillDriver.ButtonPressType.Abstain;
            return d;
        }

        private static void AddHandWeapons( SkillSlot slot, GenericSkill skill, ref HandWeaponList a )
        {
            foreach ( var v in skill.skillFamily.variants )
            {
                if ( v.skillDef != null && AC6MechWeapons.bySkillDef.TryGetValue( v.skillDef, out var m ) )
                {
                    // Only the first part of the lookup value is kept as the weapon.
                    a.list.Add( ( slot, v.skillDef, m.def ) );
                }
            }
        }
    }
}
