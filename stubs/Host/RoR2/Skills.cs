// Stand-in for the game's RoR2 skills and state machines (not the real library): skill defs, skill slots, entity state machines.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData
        {
        }

        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool mustKeyPress;
        public bool beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return null;
        }

        public virtual void OnUnassigned(GenericSkill skillSlot)
        {
        }

        public virtual bool IsReady(GenericSkill skillSlot)
        {
            return skillSlot.stock >= requiredStock;
        }

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine != null && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(activationState.stateType);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return state;
        }

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
            CharacterBody body = skillSlot.GetComponent<CharacterBody>();
            if (body != null && cancelSprintingOnActivation) body.isSprinting = false;
        }

        /// <summary>
        /// Only recharges here. The game's SkillDef also sends the machine back to its main state
        /// when canceledFromSprinting is set and the body sprints during the activation state.
        /// </summary>
        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            skillSlot.RunRecharge(deltaTime);
        }

        public virtual int GetMaxStock(GenericSkill skillSlot)
        {
            return baseMaxStock;
        }

        public virtual int GetRechargeStock(GenericSkill skillSlot)
        {
            return rechargeStock;
        }

        public virtual float GetRechargeInterval(GenericSkill skillSlot)
        {
            return baseRechargeInterval;
        }

        public virtual Sprite GetCurrentIcon(GenericSkill skillSlot)
        {
            return icon;
        }

        public virtual string GetCurrentNameToken(GenericSkill skillSlot)
        {
            return skillNameToken;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
        }

        public Variant[] variants = Array.Empty<Variant>();
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef => defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }
}

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;

        public GenericSkill FindSkill(string skillName)
        {
            foreach (GenericSkill skill in GetComponents<GenericSkill>())
                if (skill.skillName == skillName) return skill;
            return null;
        }

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (skill == null) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }
    }

    // One skill slot: the family's chosen skill (or an override), its stock and its recharge.
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority
        {
            Default,
            Loadout,
            Upgrade,
            Replacement,
            Contextual,
            Network
        }

        private struct SkillOverride
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        public string skillName;
        public string loadoutTitleToken;
        public SkillFamily _skillFamily;

        public int stock;
        public float rechargeStopwatch;
        public float cooldownScale = 1f;
        public float flatCooldownReduction;
        public float temporaryCooldownPenalty;

        public SkillFamily skillFamily
        {
            get { return _skillFamily; }
            set { _skillFamily = value; }
        }

        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; set; }
        public EntityStateMachine stateMachine { get; private set; }
        public int bonusStockFromBody { get; private set; }
        public int maxStock { get; private set; } = 1;
        public float finalRechargeInterval { get; private set; }
        public bool mustKeyPress => skillDef != null && skillDef.mustKeyPress;

        private readonly List<SkillOverride> overrides = new List<SkillOverride>();

        private void Start()
        {
            if (baseSkill == null && _skillFamily != null) SetBaseSkill(_skillFamily.defaultSkillDef);
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkill = newSkillDef;
            Refresh();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
            Refresh();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            int index = overrides.FindIndex(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            if (index < 0) return;
            overrides.RemoveAt(index);
            Refresh();
        }

        // The highest-priority override wins over the base skill; a change reassigns the skill.
        private void Refresh()
        {
            SkillDef next = baseSkill;
            int best = -1;
            foreach (SkillOverride o in overrides)
            {
                if ((int)o.priority < best) continue;
                next = o.skillDef;
                best = (int)o.priority;
            }
            if (next == skillDef) return;
            if (skillDef != null) skillDef.OnUnassigned(this);
            skillDef = next;
            skillInstanceData = null;
            stateMachine = null;
            if (skillDef == null) return;
            stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            skillInstanceData = skillDef.OnAssigned(this);
            RecalculateValues();
            if (skillDef.fullRestockOnAssign) stock = maxStock;
        }

        public void RecalculateValues()
        {
            if (skillDef == null) return;
            maxStock = skillDef.GetMaxStock(this) + bonusStockFromBody;
            float interval = skillDef.GetRechargeInterval(this);
            finalRechargeInterval = Mathf.Min(interval, Mathf.Max(0.5f, interval * cooldownScale - flatCooldownReduction)) + temporaryCooldownPenalty;
        }

        public void SetBonusStockFromBody(int newBonusStock)
        {
            bonusStockFromBody = newBonusStock;
            RecalculateValues();
        }

        /// <summary>
        /// beginSkillCooldownOnSkillEnd is never read in this stub, so the stopwatch runs even
        /// while the activation state is still on. The game holds the recharge until that state
        /// ends.
        /// </summary>
        public void RunRecharge(float deltaTime)
        {
            if (stock >= maxStock) return;
            rechargeStopwatch += deltaTime;
            if (rechargeStopwatch < finalRechargeInterval) return;
            rechargeStopwatch -= finalRechargeInterval;
            stock = Mathf.Min(maxStock, stock + skillDef.GetRechargeStock(this));
        }

        public void DeductStock(int count)
        {
            stock = Mathf.Max(0, stock - count);
        }

        public bool IsReady()
        {
            return skillDef != null && skillDef.IsReady(this);
        }

        public bool CanExecute()
        {
            return skillDef != null && skillDef.CanExecute(this);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        private void FixedUpdate()
        {
            if (skillDef != null) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
        }
    }

    // Runs one entity state at a time: the next state is swapped in on the following fixed step.
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        public EntityState state { get; private set; }
        private EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (gameObject == null) return null;
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
                if (machine.customName == customName) return machine;
            return null;
        }

        private void Start()
        {
            if (state == null && nextState == null)
            {
                EntityState initial = EntityStateCatalog.InstantiateState(initialStateType.stateType) ?? new Idle();
                SetState(initial);
            }
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            if (state != null) state.OnExit();
            state = newState;
            HostLog.Game(name + " " + customName + ": " + newState.GetType().Name);
            state.OnEnter();
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
            if (state != null) state.ModifyNextState(newNextState);
        }

        public void SetNextStateToMain()
        {
            SetNextState(EntityStateCatalog.InstantiateState(mainStateType.stateType) ?? new Idle());
        }

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState current = nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState()
        {
            return nextState != null;
        }

        public bool IsInMainState()
        {
            return state != null && state.GetType() == mainStateType.stateType;
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            if (state != null) state.FixedUpdate();
        }

        private void Update()
        {
            if (state != null) state.Update();
        }

        private void OnDestroy()
        {
            if (state != null) state.OnExit();
        }
    }

    /// <summary>
    /// Only holds the list here, and no state is sent over the network. The game's
    /// NetworkStateMachine syncs these machines' states between peers.
    /// </summary>
    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = Array.Empty<EntityStateMachine>();
    }
}
