/*
 * Handles the main-menu buttons. Each Show method finds its panel the first time it is needed,
 * using FindObjectOfType or, for the info panel, the "TutoPanel" tag. It caches the panel and then
 * calls its HandleShow. Home music starts one second after the menu is enabled. LogOut asks for
 * confirmation, then saves, destroys the persistent UI holder and loads the Login scene.
 */
using TelneRen.Utils;
using UnityEngine;
using I2.Loc;
public class MainMenuPanel : MonoBehaviour
{
    #region Private Variables

    private BestiaryPanel _bestiary;
    private MojiMixPanel _mojiMix;
    private ClosetPanel _closet;
    private Drawing _drawing;

    private void StartMusic()
    {
        MusicManager.Instance.PlayMusic(EMusic.HomeMusic);
    }

    private void OnEnable()
    {
        // Invoke looks the method up by its name string, so renaming StartMusic requires changing
        // this string too.
        Invoke("StartMusic", 1f);
    }

    #endregion

    #region Button Methods

    public void ShowMojiMix()
    {
        // Unity's == null is also true for a destroyed object, so a cached panel that was
        // destroyed is looked up again instead of being reused.
        if(_mojiMix == null)
        {
            _mojiMix = FindObjectOfType<MojiMixPanel>();
        }

        if(_mojiMix != null)
        {
            _mojiMix.HandleShow();
        }
    }

    public void ShowBestiary()
    {
        if(_bestiary == null)
        {
            _bestiary = FindObjectOfType<BestiaryPanel>();
        }

        if(_bestiary != null)
        {
            _bestiary.HandleShow();
        }
    }

    public void ShowCloset()
    {
        if(_closet == null)
        {
            _closet = FindObjectOfType<ClosetPanel>();
        }

        if(_closet != null)
        {
            _closet.HandleShow();
        }
    }

    public void ShowDrawing()
    {
        if(_drawing == null)
        {
            _drawing = FindObjectOfType<Drawing>();
        }

        if(_drawing != null)
        {
            _drawing.HandleShow();
        }
    }

    public void LoadMenu()
    {
        MonoSingleton<LoadingManager>.Instance.LoadLevel("MainMenu");
    }

    InfoPanel _info;
    public void ShowInfo()
    {
        if (_info == null)
        {
            _info = GameObject.FindGameObjectWithTag("TutoPanel").GetComponent<InfoPanel>();
        }

        if (_info != null)
        {
            _info.HandleShow();
        }
    }

    SettingsPanel _settings;
    public void ShowSettings()
    {
        if (_settings == null)
        {
            _settings = FindObjectOfType<SettingsPanel>();
        }

        if (_settings != null)
        {
            _settings.HandleShow();
        }
    }

    public void LogOut()
    {
        MonoSingleton<PopupManager>.Instance.ShowDialogue(I2.Loc.ScriptLocalization.Get("UI/MainMenu/LOGOUT_WARNING"), LoadLoginScreen);
    }

    private void LoadLoginScreen()
    {
        // Follows the same save pattern as MojiMixPanel.HandleHide: when connected, it saves to
        // the server and then locally with false; when offline, it saves only locally with true.
        if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            MonoSingleton<SaveStateManager>.Instance.SaveToServer();
            MonoSingleton<SaveStateManager>.Instance.SaveLocally(false);
        }
        else
        {
            MonoSingleton<SaveStateManager>.Instance.SaveLocally(true);
        }

        // The tag string "PersinstantUI" must match the tag set on the holder exactly as written
        // here.
        GameObject persistantUIHolder = GameObject.FindWithTag("PersinstantUI");
        if (persistantUIHolder != null)
        {
            Destroy(persistantUIHolder);
        }

		MonoSingleton<LoadingManager>.Instance.LoadLevel("Login");
    }
    #endregion
}
