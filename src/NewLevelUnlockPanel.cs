/*
 * Shows a panel when play returns to platforming and the captured-monster count is exactly 5 or
 * 10. It subscribes to GameManager's OnBackToPlataforming after each scene load and unsubscribes
 * on disable. The panel also offers a way back to the main menu.
 */
using DG.Tweening;
using Gallanix;
using TelneRen.UI;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

public class NewLevelUnlockPanel : PanelBase
{
    #region Private Variables

    GameManager _gameManagerObj;

    GameManager GameManagerObj
    {
        get
        {
            if (_gameManagerObj == null)
            {
                GameObject go = GameObject.FindWithTag("GameManager");
                if (go != null)
                {
                    _gameManagerObj = go.GetComponent<GameManager>();
                }
            }

            return _gameManagerObj;
        }
    }

    #endregion

    private void OnDisable()
    {
        if(GameManagerObj != null)
        {
            GameManagerObj.OnBackToPlataforming -= BackToPlataforming;
        }
    }

    private new void Start()
    {

    }

    /// <summary>
    /// Runs after each scene load. If the cached GameManager was destroyed with the old scene,
    /// Unity's null check makes GameManagerObj look it up again before subscribing.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        if (GameManagerObj != null)
        {
            GameManagerObj.OnBackToPlataforming += BackToPlataforming;
        }
    }

    public void HandleShow()
    {
        Show();
    }

    public void HandleHide()
    {
        Hide();
    }

    public void LoadMainMenu()
    {
        MonoSingleton<LoadingManager>.Instance.LoadLevel("MainMenu");
    }

    private void BackToPlataforming()
    {
        // Only exact counts trigger the panel: 5 or 10 captured shows it, while 6 or 11 shows
        // nothing.
        if(MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterSet.Count == 5 ||
            MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterSet.Count == 10)
        {
            Show();
        }
    }
}
