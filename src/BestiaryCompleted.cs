/*
 * Shows a completion panel once, when play returns to platforming and the captured-monster set
 * holds exactly 24 entries, and loads the main menu on request. The game manager is found by tag
 * and cached, subscribed to on each level load and unsubscribed on disable.
 */
using UnityEngine;
using TelneRen.UI;
using TelneRen.Utils;

public class BestiaryCompleted : MonoBehaviour
{
    public PanelBase myPanel;
    bool _hasShown;

    Gallanix.GameManager _gameManagerObj;
    Gallanix.GameManager GameManagerObj
    {
        get
        {
            // The tag search runs only while the cache is null, so a missing object means it
            // repeats on every access and the result can be null.
            if (_gameManagerObj == null)
            {
                GameObject gameObj = GameObject.FindWithTag("GameManager");
                if (gameObj != null)
                {
                    _gameManagerObj = gameObj.GetComponent<Gallanix.GameManager>();
                }
            }

            return _gameManagerObj;
        }
    }

    void OnDisable()
    {
        if (GameManagerObj != null)
        {
            GameManagerObj.OnBackToPlataforming -= BackToPlataforming;
        }
    }

    void Start()
    {
        
    }

    void OnLevelWasLoaded(int level)
    {
        if (GameManagerObj != null)
        {
            GameManagerObj.OnBackToPlataforming += BackToPlataforming;
        }
    }

    public void LoadMainMenu()
    {
        LoadingManager.Instance.LoadLevel("MainMenu");
    }

    void BackToPlataforming()
    {
        // _hasShown keeps the panel from showing again for this component's lifetime, however
        // often the event fires.
        if(PlayerDataManager.Instance.CapturedMonsterSet.Count == 24 && !_hasShown)
        {
            myPanel.Show(true);
            _hasShown = true;
        }
    }
}
