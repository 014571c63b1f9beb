using System.Collections.Generic;
using Gallanix.LabSystem;
using UnityEngine;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// The monster's side of the battle: it plays its moves in turn, unless a special card was
    /// forced, and an upgrade adds to the value of its next move.
    /// </summary>
    public class Enemy : Character
    {
        public MonsterData monsterData;

        private List<EnemyProductData> moves = new List<EnemyProductData>();
        private int nextMoveIndex;
        private EnemyProductData forcedMove;
        private float nextMoveUpgrade;

        public void SetMonsterData(MonsterData data)
        {
            monsterData = data;
            energyToWin = data.energy;
            moves = data.moves;
            nextMoveIndex = 0;
        }

        public ProductData GetNextProduct()
        {
            if (forcedMove != null)
            {
                EnemyProductData move = forcedMove;
                forcedMove = null;
                return move;
            }

            EnemyProductData nextMove = moves[nextMoveIndex];
            nextMoveIndex = (nextMoveIndex + 1) % moves.Count;
            return nextMove;
        }

        /// <summary>
        /// The next move will be the special card, found among the enemy products by its category.
        /// </summary>
        public void ForceNextMove(SpecialEmoji specialEmoji)
        {
            EnemyProductData.Category category = specialEmoji == SpecialEmoji.RUN ? EnemyProductData.Category.RUN : EnemyProductData.Category.ASTONISHMENT;

            foreach (EnemyProductData product in Resources.LoadAll<EnemyProductData>("Products/EnemyProducts"))
            {
                if (product.category == category)
                {
                    forcedMove = product;
                    return;
                }
            }
        }

        public void UpgradeNextMove(float amount)
        {
            nextMoveUpgrade += amount;
        }

        public override float ApplyModifiersToValue(float value)
        {
            return base.ApplyModifiersToValue(value + nextMoveUpgrade);
        }

        /// <summary>
        /// The upgrade is spent with the turn it was meant for.
        /// </summary>
        public override void AdvanceModifierTrack(int turns)
        {
            base.AdvanceModifierTrack(turns);
            nextMoveUpgrade = 0;
        }

        public override void ResetValues()
        {
            base.ResetValues();
            forcedMove = null;
            nextMoveUpgrade = 0;
        }
    }
}
