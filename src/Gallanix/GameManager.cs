using System;
using Gallanix.BattleSystem;
using TelneRen.Extensions;
using UnityEngine;

namespace Gallanix
{
    /// <summary>
    /// The level's switch between platforming and battle; the object is tagged "GameManager".
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public BattleManager battleManager;

        public EventHandler OnBattleEnded;
        public Action OnBackToPlataforming;

        private bool inBattle;

        /// <summary>
        /// Brings the battle up and starts it against the monster the spawner put in the level.
        /// </summary>
        public void SwitchToBattle(MonsterData monsterData, PlataformerEnemySpawner spawner)
        {
            inBattle = true;
            battleManager.gameObject.SetActive(true);
            battleManager.StartBattle(monsterData);
        }

        public bool IsCurrentlyInBattle()
        {
            return inBattle;
        }

        /// <summary>
        /// Called by the buttons of the screens that end a battle: sends the battle's log and goes
        /// back to platforming.
        /// </summary>
        public void BackToPlataforming()
        {
            inBattle = false;
            BattleLogger.Instance.SendToServer();
            battleManager.Reset();
            battleManager.battlePanel.Hide();
            OnBattleEnded.SafeInvoke(this, EventArgs.Empty);
            OnBackToPlataforming.SafeInvoke();
        }
    }
}
