/*
 * Caches every MonsterData under Resources/Monsters on the first read of MonsterList, then filters
 * that cache by bestiary page.
 */
using System.Collections.Generic;
using TelneRen.Utils;
using UnityEngine;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// Loads the monsters from Resources/Monsters once and serves them by bestiary page.
    /// </summary>
    public class MonsterManager : MonoSingleton<MonsterManager>
    {
        private List<MonsterData> monsterList;

        public List<MonsterData> MonsterList
        {
            get
            {
                if (monsterList == null)
                {
                    // The load happens once. An empty folder yields an empty list, which stays
                    // cached because it is not null.
                    monsterList = new List<MonsterData>(Resources.LoadAll<MonsterData>("Monsters"));
                }

                return monsterList;
            }
        }

        public List<MonsterData> GetMonstersByBestiaryPage(int page)
        {
            // FindAll returns a new list, which is empty for a page without monsters.
            return MonsterList.FindAll(monster => monster.bestiaryPage == page);
        }
    }
}
