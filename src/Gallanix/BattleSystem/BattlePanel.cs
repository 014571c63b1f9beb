/*
 * Holds the battle screen's views and the calls that drive them. StartBattle sets the monster's
 * sprite and shows the panel. The intro coroutine loops the enemy's Idle for introDuration
 * seconds. SayEmoji routes a product to one side's bubble, and the Start methods show the won,
 * lost or ran-away screen. ResetValues empties both bubbles and power bars, disables the tray, and
 * hides all three end screens.
 */
using System.Collections;
using Gallanix.LabSystem;
using TelneRen.Spine;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// The battle screen: both sides' animations, speech bubbles and power bars, the emoji tray,
    /// and the screens that end the battle.
    /// </summary>
    public class BattlePanel : PanelBase
    {
        public EmojiSelectionArea emojiSelectionArea;
        public SpeechBubble playerSpeechBubble;
        public SpeechBubble enemySpeechBubble;
        public CharacterInfo playerCharacterInfo;
        public CharacterInfo enemyCharacterInfo;
        public SpineAnimationPlayer playerAnimationPlayer;
        public SpineAnimationPlayer enemyAnimationPlayer;
        public Image enemyImage;
        public PanelBase battleWonPanel;
        public PanelBase battleLostPanel;
        public RanAwayPanel ranAwayPanel;
        public float introDuration = 1f;

        public void ResetValues()
        {
            playerSpeechBubble.ResetValues();
            enemySpeechBubble.ResetValues();
            playerCharacterInfo.SetCharacterPower(0);
            enemyCharacterInfo.SetCharacterPower(0);
            emojiSelectionArea.DisableSelection();
            battleWonPanel.Hide(false);
            battleLostPanel.Hide(false);
            ranAwayPanel.TurnOff();
        }

        public void PlayPlayerAnimation(string animationName, bool loop = false)
        {
            playerAnimationPlayer.Play(0, animationName, 1f, loop);
        }

        /// <summary>
        /// With returnToIdle the enemy idles again once the animation is over.
        /// </summary>
        public void PlayEnemyAnimation(string animationName, bool loop = false, bool returnToIdle = false)
        {
            enemyAnimationPlayer.Play(0, animationName, 1f, loop);

            if (returnToIdle)
            {
                // The coroutine runs on this panel, so it stops if the panel is deactivated before
                // the delay ends. Each call starts its own coroutine, and earlier ones are not
                // stopped.
                StartCoroutine(IdleAfterCoroutine(enemyAnimationPlayer.GetAninmationDuration(animationName)));
            }
        }

        private IEnumerator IdleAfterCoroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            enemyAnimationPlayer.Play(0, "Idle", 1f, true);
        }

        public void StartBattle(MonsterData monsterData)
        {
            enemyImage.sprite = monsterData.sprite;
            Show();
        }

        public IEnumerator BattleIntroAnimationCoroutine()
        {
            PlayEnemyAnimation("Idle", true);
            // Callers can yield on this coroutine to wait introDuration seconds (1 by default)
            // with the enemy idling.
            yield return new WaitForSeconds(introDuration);
        }

        public void SayEmoji(bool player, ProductData product)
        {
            (player ? playerSpeechBubble : enemySpeechBubble).Say(product);
        }

        public void StartBattleWon(MonsterData monsterData)
        {
            battleWonPanel.Show();
        }

        public void StartBattleLost()
        {
            battleLostPanel.Show();
        }

        public void StartRanAway(bool player)
        {
            // The coroutine runs on this panel rather than on the ran-away panel.
            StartCoroutine(ranAwayPanel.ShowRanAwayCoroutine(player));
        }
    }
}
