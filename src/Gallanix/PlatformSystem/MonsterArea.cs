/*
 * Reveals a monster's sprite from MonsterData. Start hides it. The coroutine shows it 3 units
 * higher, pops its scale up from 0, then after 0.8 s bounces it down to local y 0. It disables
 * this component 1.5 s later. The activating flag makes calls during a run end at once.
 */
using Gallanix.BattleSystem;
using DG.Tweening;
using UnityEngine;

namespace Gallanix.PlatformSystem
{
    public class MonsterArea : MonoBehaviour
    {
        public MonsterData monsterData;
        public SpriteRenderer monsterSprite;
        private bool activating;

        private void Start()
        {
            monsterSprite.sprite = monsterData.sprite;
            monsterSprite.enabled = false;
        }

        public System.Collections.IEnumerator ActivateMonsterCoroutine()
        {
            if (!activating)
            {
                activating = true;
                
                monsterSprite.enabled = true;
                monsterSprite.transform.Translate(Vector3.up * 3);
                // From() makes the tween run from scale 0 up to the current scale.
                monsterSprite.transform.DOScale(0, 1.5f).From().SetEase(Ease.OutElastic);
                yield return new WaitForSeconds(0.8f);
                monsterSprite.transform.DOLocalMoveY(0, 1.5f).SetEase(Ease.OutBounce);
                yield return new WaitForSeconds(1.5f);
                activating = false;
                this.enabled = false;
            }
        }
    }
}
