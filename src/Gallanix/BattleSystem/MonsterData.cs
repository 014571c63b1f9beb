using System.Collections.Generic;
using Gallanix.LabSystem;
using UnityEngine;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// A monster of the bestiary and what it plays in battle.
    /// </summary>
    public class MonsterData : ScriptableObject
    {
        public enum MonsterType
        {
            GOOD,
            NAUGHTY
        }

        /// <summary>
        /// "monster_N".
        /// </summary>
        public string ID;
        public MonsterType type;
        /// <summary>
        /// 1 to 5.
        /// </summary>
        public int level;
        /// <summary>
        /// The energy either side needs to win the battle.
        /// </summary>
        public int energy;
        public Sprite sprite;
        public Sprite bestiaryIcon;
        public int bestiaryPage;
        /// <summary>
        /// The moves the monster plays in battle, in turn.
        /// </summary>
        public List<EnemyProductData> moves;
    }
}
