/*
 * Drives one level-select button. On Start it shows captured versus total monsters for the
 * bestiary page matching its level. It unlocks itself once the total number of captured monsters
 * reaches monstersToUnlock. Loading goes through LoadingManager under the name "Level-" plus the
 * level number.
 */
using Gallanix.BattleSystem;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

public class MenuLevelButton : MonoBehaviour
{
    public Text capturedMonstersLabel;
    public GameObject lockImage;
    public int monstersToUnlock;
    public int level;

    Button _button;

    private void Start()
    {
        capturedMonstersLabel.text = string.Format("{0}/{1}",
            MonoSingleton<PlayerDataManager>.Instance.GetCapturedBestiaryMonsters(level).Count, MonoSingleton<MonsterManager>.Instance.GetMonstersByBestiaryPage(level).Count);

        _button = GetComponent<Button>();
        // Compares against all captured monsters, not just this page's. With monstersToUnlock = 5
        // and 5 captured, the lock image hides and the button becomes clickable; otherwise both
        // keep their scene-set state.
        if (MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterSet.Count >= monstersToUnlock)
        {
            lockImage.SetActive(false);
            _button.interactable = true;
        }
    }

    public void LoadLevel()
    {
        // A player who has captured nothing and picks level 1 is sent to "Level-0" instead.
        if(level == 1 && MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterSet.Count <= 0)
        {
            MonoSingleton<LoadingManager>.Instance.LoadLevel("Level-" + 0);
        }
        else
        {
            MonoSingleton<LoadingManager>.Instance.LoadLevel("Level-" + level);
        }
    }
}
