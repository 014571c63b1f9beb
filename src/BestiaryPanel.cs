using Gallanix.BattleSystem;
using TelneRen.UI;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bestiary: a button per monster, and the details of the one chosen, or its silhouette
/// while it has not been caught.
/// </summary>
public class BestiaryPanel : PanelBase
{
    public BestiaryMonsterButton buttonPrefab;
    public Transform buttonHolder;
    public Image monsterImage;
    public GameObject monsterDetails;

    public void HandleShow()
    {
        Show();
    }

    protected override void UpdateInfo()
    {
        for (int i = buttonHolder.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(buttonHolder.GetChild(i).gameObject);
        }

        foreach (MonsterData monster in MonoSingleton<MonsterManager>.Instance.MonsterList)
        {
            BestiaryMonsterButton button = Instantiate(buttonPrefab, buttonHolder, false);
            button.UpdateInfo(monster, this);
            button.GetComponent<Button>().onClick.AddListener(button.SetMonsterData);
        }
    }

    public void SetMonsterData(MonsterData monsterData, bool available)
    {
        monsterImage.sprite = monsterData.sprite;
        monsterImage.color = available ? Color.white : Color.black;
        monsterDetails.SetActive(available);
    }
}
