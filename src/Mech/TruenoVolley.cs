/*
 * Fires a back-weapon volley as single straight bullets. Begin rolls the crit once into a field
 * that each FireShot call reuses, so every shot of a volley shares one crit result until the next
 * Begin. Each shot picks its muzzle by side and by whether it is the volley's first shot, falls
 * back to the body's core position when no muzzle is found, and aims from that origin.
 */
using AC6Mod.Core;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Back-weapon volley: one bullet per shot from the side's muzzle, with the crit
    /// rolled once per volley.
    /// </summary>
    public class TruenoVolley : IBackWeaponVolley
    {
        bool crit;

        public void Begin(CharacterBody body, bool left, System.Collections.Generic.List<HurtBox> lockedTargets)
        {
            // Begin has to run before a volley's shots; the side and locked targets are not used
            // here.
            crit = Util.CheckRoll(body.crit, body.master);
        }

        public void FireShot(CharacterBody body, bool left, int index)
        {
            // Index 0 maps to one muzzle name and every other index to the second one, so shots 1,
            // 2, 3 and on all leave from the same muzzle.
            string name = AC6Names.Child.TruenoMuzzle(left ? WeaponHand.Left : WeaponHand.Right, index == 0);
            MechContext context = MechContext.Of(body);
            ChildLocator childLocator = context == null ? null : context.ChildLocator;
            Transform muzzle = childLocator ? childLocator.FindChild(name) : null;
            Vector3 origin = muzzle ? muzzle.position : body.corePosition;
            EffectManager.SimpleMuzzleFlash(VanillaRefs.RebarMuzzleFlash, body.gameObject, name, true);

            // Zero spread and no falloff: each bullet travels straight along the aim vector at
            // full damage out to truenoRange, and only world geometry stops it.
            new BulletAttack
            {
                owner = body.gameObject,
                weapon = body.gameObject,
                origin = origin,
                aimVector = MechAim.DirectionFrom(body, origin),
                muzzleName = name,
                damage = AC6MechStaticValues.truenoDamageCoefficient * body.damage,
                procCoefficient = AC6MechStaticValues.truenoProcCoefficient,
                isCrit = crit,
                force = AC6MechStaticValues.truenoForce,
                falloffModel = BulletAttack.FalloffModel.None,
                maxDistance = AC6MechStaticValues.truenoRange,
                stopperMask = LayerIndex.world.mask,
                hitMask = LayerIndex.CommonMasks.bullet,
                radius = AC6MechStaticValues.truenoBulletRadius,
                smartCollision = true,
                minSpread = 0f,
                maxSpread = 0f,
                damageType = DamageTypeCombo.GenericSpecial,
                tracerEffectPrefab = VanillaRefs.RebarTracer,
                hitEffectPrefab = VanillaRefs.RebarImpact,
            }.Fire();
        }
    }
}
