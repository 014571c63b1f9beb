using TelneRen.UI;
using TelneRen.Utils;
using UnityEngine;

/// <summary>
/// The drawings screen: each level's drawing shows once the player has found it.
/// </summary>
public class Drawing : PanelBase
{
    /// <summary>
    /// The drawing of each level, by level number.
    /// </summary>
    public GameObject[] levelDrawings;

    /// <summary>
    /// Set when a drawing was just found: the next showing first takes the found drawings from the
    /// session into PlayerDataManager.
    /// </summary>
    public bool shouldUpdatePropManager;

    public void HandleShow()
    {
        ShowDrawingScreen();
    }

    public void ShowDrawingScreen()
    {
        if (shouldUpdatePropManager)
        {
            MonoSingleton<PlayerDataManager>.Instance.levelPicturesEnabled = MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.levelPicturesEnabled;
            shouldUpdatePropManager = false;
        }

        Show();
    }

    protected override void UpdateInfo()
    {
        for (int i = 0; i < levelDrawings.Length; i++)
        {
            levelDrawings[i].SetActive(MonoSingleton<PlayerDataManager>.Instance.AreLevelPicturesEnabled(i));
        }
    }
}
