using System.Collections.Generic;
using TelneRen.Utils;
using UnityEngine;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// A side of the battle: its energy toward winning, its status and the modifiers on the values
    /// it plays.
    /// </summary>
    public class Character : OptimizedGameObject
    {
        public enum Status
        {
            NORMAL,
            HIDDEN,
            CRYING
        }

        public AudioClip attackSFX;
        public AudioClip earnPointSFX;

        public float energyToWin;
        public Status currentStatus;
        public int currentStatusRemainingTurns;

        private float energy;
        private readonly List<Modifier> modifiers = new List<Modifier>();

        #region Status
        public void ApplyStatus(Status status, int turns)
        {
            currentStatus = status;
            currentStatusRemainingTurns = turns;
        }

        public void AdvanceStatusTrack(int turns)
        {
            currentStatusRemainingTurns -= turns;
        }

        public void RemoveCurrentStatus()
        {
            currentStatus = Status.NORMAL;
            currentStatusRemainingTurns = 0;
        }
        #endregion

        #region Energy
        public float GetCurrentEnergy()
        {
            return energy;
        }

        public void AddEnergy(float amount)
        {
            energy += amount;
        }

        /// <summary>
        /// 1 or more means the character has won.
        /// </summary>
        public float GetEnergyProgress()
        {
            return energyToWin > 0 ? energy / energyToWin : 0f;
        }
        #endregion

        #region Modifiers
        public void AddModifier(Modifier modifier)
        {
            modifiers.Add(modifier);
        }

        /// <summary>
        /// Applies the active modifiers in the order they were added.
        /// </summary>
        public virtual float ApplyModifiersToValue(float value)
        {
            foreach (Modifier modifier in modifiers)
            {
                value = modifier.type == Modifier.ModifierType.Multiply ? value * modifier.value : modifier.value;
            }

            return value;
        }

        /// <summary>
        /// Retires the modifiers whose turns are over.
        /// </summary>
        public virtual void AdvanceModifierTrack(int turns)
        {
            foreach (Modifier modifier in modifiers)
            {
                modifier.remainingTurns -= turns;
            }

            modifiers.RemoveAll(modifier => modifier.remainingTurns <= 0);
        }
        #endregion

        public virtual void ResetValues()
        {
            energy = 0;
            RemoveCurrentStatus();
            modifiers.Clear();
        }
    }
}
