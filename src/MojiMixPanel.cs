/*
 * Controls the mixing-lab panel, which can be opened from the top bar, from the pause panel or
 * through HandleShow. Showing it starts home music, resets the mixers and refreshes the ingredient
 * and product lists. Hiding it stops the music only in scenes whose name contains "Level", then
 * resets the mixers once the hide finishes. HandleHide saves progress before hiding unless a
 * battle is running. The show and hide animations slide the panel vertically over one second.
 */
using DG.Tweening;
using Gallanix;
using Gallanix.LabSystem;
using TelneRen.UI;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MojiMixPanel : PanelBase
{
    public LabPanel labPanel;

    private TopBarPanel _topBarPanel;
    private PausePanel _pausePanel;

    #region Private Variables

    GameManager _gameManagerObj;

    /// <summary>
    /// Looks up the object tagged "GameManager" lazily and returns null when there is none; a
    /// missing manager is searched for again on each access until it is found.
    /// </summary>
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

    private void OnEnable()
    {
        // Subscribes to whichever TopBarPanel and PausePanel exist at enable time; the same
        // references are used in OnDisable to unsubscribe.
        _topBarPanel = FindObjectOfType<TopBarPanel>();
        if (_topBarPanel != null)
        {
            _topBarPanel.OnShowMixer += HandleShow;
        }

        _pausePanel = FindObjectOfType<PausePanel>();
        if (_pausePanel != null)
        {
            _pausePanel.OnShowMixer += HandleShow;
        }
        OnShowStarted += OnShowStartedHandler;
        OnHideStarted += OnHideStartedHandler;
        OnHideEnded += OnHideEndHandler;
    }

    private void OnDisable()
    {
        if (_topBarPanel != null)
        {
            _topBarPanel.OnShowMixer -= HandleShow;
        }

        if (_pausePanel != null)
        {
            _pausePanel.OnShowMixer -= HandleShow;
        }
        OnShowStarted -= OnShowStartedHandler;
        OnHideStarted -= OnHideStartedHandler;
        OnHideEnded -= OnHideEndHandler;

    }

    private void OnHideStartedHandler()
    {
        StopMusic();
    }

    private void OnHideEndHandler()
    {
        labPanel.ResetMixers();
    }

    private void OnShowStartedHandler()
    {
        PlayMusic();
        labPanel.ResetMixers();
        UpdateInfo();
    }

    private void PlayMusic()
    {
        MusicManager.Instance.PlayMusic(EMusic.HomeMusic);
    }

    private void StopMusic()
    {
        string levelName = SceneManager.GetActiveScene().name;
        // Music stops only in scenes whose name contains "Level"; elsewhere the home music started
        // on show keeps playing.
        if (levelName.Contains("Level"))
        {
            MusicManager.Instance.StopMusic();
        }
    }

    public void HandleShow()
    {
        // The trashcan button is refreshed before Show starts the show sequence.
        labPanel.UpdateTrashcanButton();
        Show();
    }

    public void HandleHide()
    {
        Debug.Log("HandleHide");
        // Saves only outside battle; a scene without a GameManager, such as the main menu, is not
        // in battle.
        if (GameManagerObj == null || !GameManagerObj.IsCurrentlyInBattle())
        {
            if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
            {
                MonoSingleton<SaveStateManager>.Instance.SaveToServer();
                MonoSingleton<SaveStateManager>.Instance.SaveLocally(false);
            }
            else
            {
                MonoSingleton<SaveStateManager>.Instance.SaveLocally(true);
            }
        }
        Hide();
    }

    public void RemovePause()
    {
        if (GameManagerObj != null)
        {
            // Deactivates the top-bar pause only when a GameManager exists and no battle is
            // running.
            if (!GameManagerObj.IsCurrentlyInBattle())
            {
                if (_topBarPanel != null)
                    _topBarPanel.DeactivatePause();
            }
        }
    }

    protected override System.Collections.IEnumerator ShowAnimation()
    {
        // The coroutine waits as long as the tween, so it finishes when the slide does.
        CachedRectTransform.DOAnchorPosY(0, 1f).SetEase(Ease.InOutExpo);

        yield return new WaitForSeconds(1f);
    }

    protected override System.Collections.IEnumerator HideAnimation()
    {
        // Moves the panel up by its own height, so it ends one full panel height above its shown
        // position.
        CachedRectTransform.DOAnchorPosY(CachedRectTransform.rect.size.y, 1f).SetEase(Ease.InOutExpo);

        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// The instant counterparts set the same end positions as the animations, without tweening.
    /// </summary>
    protected override void ShowImmediate()
    {
        CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, 0);
    }

    protected override void HideImmediate()
    {
        CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, CachedRectTransform.rect.size.y);
    }

    protected override void UpdateInfo()
    {
        base.UpdateInfo();

        labPanel.ingredentPanel.UpdateIngredients(MonoSingleton<PlayerDataManager>.Instance.Ingredients);
        // ProductPanel's display is rebuilt here and again by its own Show, so both entry points
        // give a current list.
        labPanel.productPanel.UpdateEmojiDisplay(MonoSingleton<PlayerDataManager>.Instance.Products);
    }
}
