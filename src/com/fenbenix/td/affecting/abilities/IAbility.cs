using System;
using System.Xml;
using System.Collections.Generic;

using Debug = UnityEngine.Debug;

using com.fenbenix.td;
using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.entities.towers;
using com.fenbenix.td.ai;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.render;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.utils.xml;
using com.fenbenix.td.affecting.modifiers;


namespace com.fenbenix.td.affecting.abilities
{
    public enum AbilityLifecycle
    {
        Once,
        Ticker,
        Timer,
        Passive
    }

    public interface IAbilitable
    {
        Ability currentAbilities { get; set; }
    }

    #region IAbility

    /// <summary>
    /// IComparable lets abilities be sorted. IReusable lets them be pooled, so Reset has to clear
    /// all state left over from an earlier use.
    /// </summary>
    public interface IAbility : IComparable, IReusable
    {
        #region Xml properties

        AbilitySettingsSL settings { get; set; }

        #endregion

        // обозначают состояние, когда способность оказывает влияние
        // на своего хозяина (напр заставляет стрелять в полтора раза чаще)
        bool IsWorking { get; }

        // обозначает состояние, когда способность активирована
        // (напр. передвигается к башне, чтобы улучшить её)
        bool IsEnchanting { get; set; }

        // делает способность резидентной (не исчезающей при смерти)
        bool IsPersistent { get; set; }

        // обозначает, что способность ждет обратного вызова
        // (напр. Шообучитель ждет вердикта о том, сколько пуль в него попало)
        bool WaitForPingUp { get; set; }

        // обозначает, что способность ждет отключения хивателя
        // (напр. условия отключения не выполняются, но мы все равно ждем,
        // чтобы знать, что можно выключиться (костыльно))
        bool WaitForPingDown { get; set; }

        // способность, у которой eё abilityTarget подходит под все требования
        // (напр. при установке башни на место, не дающее след-е в streight=line=mode=behavior)
        bool CouldBeApplied { get; set; }

        // способность была выключена в ручную??!?!
        bool Deactivated { get; set; }

        // обозначает, как долго способность будет работать перед удалением
        AbilityLifecycle Lifecycle { get; }

        /// <summary>
        /// AbilityTypes is a Flags enum. Code that needs one exact type should compare with
        /// equality, not HasFlag, because Unknown is 0x1 and not 0.
        /// </summary>
        AbilityTypes AbilityType { get; }

        // флаг абилителей, которые блокирует после наложения
        AbilityTypes blockAbilitiesOnApply { get; }

        AbilityComponent parentComponent { get; set; }

        AbilityTypes blockerType { get; set; }  // blockers type
        bool blocked { get; set; }              // способность заблокирована?

        /// <summary>
        /// These flags track whether the ability is applied to a modifier at this moment, so an
        /// apply or unapply is not run twice.
        /// </summary>
        bool wasApplied { get; set; }
        bool wasUnapplied { get; set; }
        bool wasReplaced { get; }
        bool wasStarted { get; }
        bool notReplaceable { get; }
        bool reactOnLoseFocus { get; }

        float nextApplyTime { get; }
        float nextUnapplyTime { get; set; }
        float applyTimer { get; }

        void WarmUp();
        void Start();
        void Stop();
        void Deactivate();
        void Reset();
        void Update();
        /// <summary>
        /// The modifier is passed by ref, so the method can replace the caller's value as well as
        /// change it.
        /// </summary>
        bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier);
        bool UnapplyFromModifier(ref Modifier modifier);
        void RemoveAbilityFromModifier(ref Modifier modifier);
        bool ReplaceAbility(IAbility replacedAbility);
        void LoseFocus();
        void PingUp(bool up);
        void PingDown(bool down);

        #region Listener Method

        /// <summary>
        /// Listeners are told about the same four events that IAffectable receives as callbacks.
        /// </summary>
        void AddListener(IAbilityListener listener);
        void RemoveListener(IAbilityListener listener);

        #endregion

        #region Abilities FXs

        List<GameEntity> AbilityFXs { get; set; }
        GameEntity AbilityFX { get; set; }

        #endregion

        float GetAbilityFirstValue(Modifier modifier);
        float GetAbilitySecondValue(Modifier modifier);
        float GetAbilityDPS(Modifier modifier);
        float GetAbilityMultiplierDPS(Modifier modifier);

        /// <summary>
        /// This is a bool getter that the interface itself does not describe.
        /// </summary>
        bool IsVirable { get; }

        void GamePlayStateHasChangedHandler(GamePlayStates state, EventArgs e);
        void LateUpdateHandler();
    }

    #region IAbilityListener

    public interface IAbilityListener
    {
        void OnAbilityStart(IAbility sender);
        void OnAbilityStop(IAbility sender);
        void OnAbilityPingUp(IAbility sender);
        void OnAbilityPingDown(IAbility sender);
    }

    #endregion

    #endregion
}
