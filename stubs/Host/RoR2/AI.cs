// Stand-in for the game's RoR2 monster AI (not the real library): the master's AI picks a skill driver each fixed step and works its body's input.
using System.Linq;
using UnityEngine;

namespace RoR2.CharacterAI
{
    // Each fixed step: the nearest living body of another team is the enemy; the first driver whose
    // conditions hold is used: the body aims at its target (turning at most aimVectorMaxSpeed degrees a
    // second) and presses the driver's skill button. There is no navigation: the body stays where it is.
    public partial class BaseAI
    {
        private AISkillDriver lastDriver;
        private bool tapped;

        private void FixedUpdate()
        {
            CharacterMaster master = GetComponent<CharacterMaster>();
            CharacterBody body = master ? master.GetBody() : null;
            if (!body || !body.healthComponent.alive) return;
            InputBankTest bank = body.inputBank;
            CharacterBody enemy = CharacterBody.readOnlyInstancesList
                .Where(b => b && b.teamComponent && b.teamComponent.teamIndex != master.teamIndex && b.healthComponent && b.healthComponent.alive)
                .OrderBy(b => (b.corePosition - body.corePosition).sqrMagnitude).FirstOrDefault();
            AISkillDriver driver = GetComponents<AISkillDriver>().FirstOrDefault(d => Holds(d, body, enemy));
            if (driver != lastDriver && driver != null) HostLog.Game(body.name + " AI: " + driver.customName);
            lastDriver = driver;
            bool press = false;
            if (driver != null && driver.aimType != AISkillDriver.AimType.None)
            {
                Vector3 toEnemy = AimPoint(enemy) - bank.aimOrigin;
                bank.aimDirection = Vector3.RotateTowards(bank.aimDirection, toEnemy.normalized, aimVectorMaxSpeed * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f);
                bool aimed = Vector3.Angle(bank.aimDirection, toEnemy) < 5f;
                press = driver.skillSlot != SkillSlot.None && (aimed || !driver.activationRequiresAimConfirmation);
            }
            if (press && driver.buttonPressType == AISkillDriver.ButtonPressType.TapContinuous) press = tapped = !tapped;
            press &= driver != null && driver.buttonPressType != AISkillDriver.ButtonPressType.Abstain;
            bank.skill1.PushState(press && driver.skillSlot == SkillSlot.Primary);
            bank.skill2.PushState(press && driver.skillSlot == SkillSlot.Secondary);
            bank.skill3.PushState(press && driver.skillSlot == SkillSlot.Utility);
            bank.skill4.PushState(press && driver.skillSlot == SkillSlot.Special);
        }

        // The driver's skill is the one equipped (and ready if asked), and its target is there, within its
        // distances. Sight is always clear: there is no world geometry.
        private bool Holds(AISkillDriver driver, CharacterBody body, CharacterBody enemy)
        {
            if (driver.moveTargetType != AISkillDriver.TargetType.CurrentEnemy || !enemy) return false;
            if (driver.noRepeat && driver == lastDriver) return false;
            float distance = Vector3.Distance(body.corePosition, enemy.corePosition);
            if (distance < driver.minDistance || distance > driver.maxDistance) return false;
            if (driver.skillSlot == SkillSlot.None) return true;
            GenericSkill skill = body.skillLocator ? body.skillLocator.GetSkill(driver.skillSlot) : null;
            if (!skill || driver.requiredSkill != null && skill.skillDef != driver.requiredSkill) return false;
            return !driver.requireSkillReady || skill.IsReady();
        }

        private static Vector3 AimPoint(CharacterBody enemy)
        {
            Transform model = enemy.modelLocator ? enemy.modelLocator.modelTransform : null;
            HurtBoxGroup group = model ? model.GetComponent<HurtBoxGroup>() : null;
            return group && group.mainHurtBox ? group.mainHurtBox.transform.position : enemy.corePosition;
        }
    }
}

namespace RoR2
{
    public static partial class HostPlay
    {
        // The mech's AI master as a foe, standing the distance away along the player's aim and facing them.
        public static void Ai(float distance)
        {
            CharacterBody player = user.cachedBody;
            Vector3 forward = player.inputBank.aimDirection;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0f ? forward.normalized : Vector3.forward;
            CharacterMaster prefab = MasterCatalog.allMasters.First(m => m.name == "AC6MechMonsterMaster");
            CharacterMaster master = Object.Instantiate(prefab.gameObject).GetComponent<CharacterMaster>();
            CharacterBody body = master.SpawnBody(player.transform.position + forward * distance, Quaternion.LookRotation(-forward));
            HostLog.Game("AI " + master.name + " spawned " + body.name + " at " + body.transform.position + " with "
                + string.Join(", ", master.GetComponents<CharacterAI.AISkillDriver>().Select(d => d.customName + " " + d.minDistance + "-" + d.maxDistance + " m")));
        }
    }
}
