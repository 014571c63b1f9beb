/*
 * Bestiary entry button: UpdateInfo stores the monster and panel and tints the icon white if the
 * monster is captured or black if not, and SetMonsterData later forwards both and that
 * availability flag to the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TelneRen.Utils;
using DG.Tweening;
using Gallanix.BattleSystem;

public class BestiaryMonsterButton : MonoBehaviour
{
   public Image monsterIcon;

   MonsterData monsterData;
   BestiaryPanel bestiaryPanel;

   bool available;

   public void UpdateInfo(MonsterData monsterData, BestiaryPanel bestiaryPanel)
   {
       this.monsterData = monsterData;
       this.bestiaryPanel = bestiaryPanel;

       monsterIcon.sprite = monsterData.bestiaryIcon;

       if(PlayerDataManager.Instance.GetCapturedMonsters().Contains(monsterData))
       {
           monsterIcon.color = Color.white;
           available = true;
       }
       else
       {
           monsterIcon.color = Color.black;
           available = false;
       }
   }

   /// <summary>
   /// UpdateInfo must run first, or bestiaryPanel is null.
   /// </summary>
   public void SetMonsterData()
   {
       bestiaryPanel.SetMonsterData(monsterData, available);
   }
}
