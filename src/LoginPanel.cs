/*
 * Handles the login screen, with an online path and an offline path. When connected, it asks the
 * server for a session and waits for the success or failure event. When offline, it checks the
 * credentials against LocalAccountManager and loads that account's local save. After a server
 * success, it stores the credentials locally, keeps whichever of the local or server save is
 * newer, loads StartScreen and hides. The loggingIn flag blocks a second attempt until a reply or
 * an error clears it.
 */
using Gallanix.ServerComms;
using I2.Loc;
using TelneRen.Utils;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.UI;

public class LoginPanel : PanelBase
{
    public GameObject usernameError;
    public GameObject passwordError;

    public InputField usernameField;
    public InputField passwordField;

    public Button loginButton;

    public ForgotPasswordPanel forgotPasswordPanel;

    bool loggingIn;

    bool[] loginCheck = new bool[2];

    protected override void Init()
    {
        MusicManager.Instance.PlayMusic(EMusic.IntroMusic);
        OnShowStarted += PlayMusic;
        // Resets the Volume preference to 1 every time Init runs.
        PlayerPrefs.SetInt("Volume", 1);
        MonoSingleton<ConnectivityManager>.Instance.CheckConnectivity();
    }

    private void PlayMusic()
    {
        Debug.Log("Playing intro music");
        MusicManager.Instance.PlayMusic(EMusic.IntroMusic);
    }

    #region Enables/Disables

    private void OnEnable()
    {
        // Attaches the handlers only when a ServerCommsManager instance exists; OnDisable checks
        // the same way, so adding and removing stay paired.
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnGetSessionSuccess += OnGetSessionSuccess;
            MonoSingleton<ServerCommsManager>.Instance.OnGetSessionFailed += GenericErrorEvent;
        }            
    }

    private void OnDisable()
    {
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnGetSessionSuccess -= OnGetSessionSuccess;
            MonoSingleton<ServerCommsManager>.Instance.OnGetSessionFailed -= GenericErrorEvent;
        }
    }

    #endregion

    public void Login()
    {
        // Guards against a second attempt while the server has not answered the first.
        if (loggingIn)
        {
            return;
        }
        
        if (string.IsNullOrEmpty(usernameField.text))
        {
            MonoSingleton<PopupManager>.Instance.ShowAlert(ScriptLocalization.Get("UI/Login/ENTER_USERNAME"));
            return;
        }
        if (string.IsNullOrEmpty(passwordField.text))
        {
            MonoSingleton<PopupManager>.Instance.ShowAlert(ScriptLocalization.Get("UI/Login/ENTER_PASSWORD"));
            return;
        }

        passwordError.SetActive(false);

        // The online path sets loggingIn and returns at once. The flag is cleared later by
        // OnGetSessionSuccess or GenericErrorEvent.
        if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            loggingIn = true;
            MonoSingleton<ServerCommsManager>.Instance.GetSession(usernameField.text, passwordField.text);
        }
        else if (MonoSingleton<LocalAccountManager>.Instance.UserIdExists(usernameField.text))
        {
            if (MonoSingleton<LocalAccountManager>.Instance.CheckUserLogin(usernameField.text, passwordField.text))
            {
                LocalAccountManager.AccountData account = MonoSingleton<LocalAccountManager>.Instance.GetUserAccount(usernameField.text);
                Debug.Log("Success Logged: " + account.userId);
                MonoSingleton<SaveStateManager>.Instance.LoadLocally(account.userId);
                // Fills in the user name and id from the local account record when the loaded save
                // lacks them or disagrees. SaveStateManager's session and PlayerDataManager are
                // updated together so that they match.
                if (string.IsNullOrEmpty(MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.userName))
                {
                    MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.userName = account.userName;
                    MonoSingleton<PlayerDataManager>.Instance.userName = account.userName;
                }
                if (MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.userId != account.userId)
                {
                    MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.userId = account.userId;
                    MonoSingleton<PlayerDataManager>.Instance.userId = account.userId;
                }
				MonoSingleton<LoadingManager>.Instance.LoadLevel("StartScreen");
                Hide();
                loggingIn = false;
            }
            else
            {
                // A wrong offline password is routed through the same handler as server errors,
                // using code 204, so it shows the ERR_204 alert and clears loggingIn.
                GenericErrorEvent(this, new ResponseErrorArgs(204, "Password is incorrect"));
            }
        }
        else 
        {
			MonoSingleton<PopupManager>.Instance.ShowAlert(ScriptLocalization.Get("ErrorMessages/ERR_203_OFFLINE"));
            loggingIn = false;
        }
    }

    public void ShowForgotPassword()
    {
        if (!MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            MonoSingleton<PopupManager>.Instance.ShowAlert(ScriptLocalization.Get("ErrorMessages/ERR_500_OFFLINE"));
            return;
        }
        forgotPasswordPanel.Show();
    }

    private void OnGetSessionSuccess(object sender, SessionArgs args)
    {
        // Records the typed credentials under the server's user id, which is what makes a later
        // offline login possible.
        MonoSingleton<LocalAccountManager>.Instance.AddUser(usernameField.text, passwordField.text, args.UserData.UserId);
        Debug.Log("Success Logged: " + args.UserData.UserId);
        
        // Key format is "gallanix.savestate." plus user id, the same key the local save is read from.
        if (PlayerPrefs.HasKey("gallanix.savestate." + args.UserData.UserId))
        {
            SaveStateManager.SessionData loadedState = JsonUtility.FromJson<SaveStateManager.SessionData>(PlayerPrefs.GetString("gallanix.savestate." + args.UserData.UserId));
            // Strictly greater, so a tie in save times goes to the server data.
            if (loadedState.lastSaveTime > args.LastServerSaveTime)
            {
                Debug.Log("Local session was more recent, using local data");
                MonoSingleton<SaveStateManager>.Instance.LoadLocally(args.UserData.UserId);
            }
            else
            {
                Debug.Log("Server session was more recent, using server data");
                MonoSingleton<SaveStateManager>.Instance.SetStateFromSessionArgs(args);
            }
        }
        else
        {
            Debug.Log("Local data not found, using server data");
            MonoSingleton<SaveStateManager>.Instance.SetStateFromSessionArgs(args);
        }

		MonoSingleton<LoadingManager>.Instance.LoadLevel("StartScreen");
        loggingIn = false;
        Hide();
    }

    private void GenericErrorEvent(object sender, ResponseErrorArgs args)
    {
        loggingIn = false;

        // Only codes 200 to 299 raise a popup: 203 and 204 get their own messages, and any other
        // code in that range gets ERR_200. A code such as 500 is only logged.
        if (args.ErrorCode >= 200 && args.ErrorCode < 300)
        {
            string errorMessage;
            switch (args.ErrorCode)
            {
                case 203:
                    errorMessage = ScriptLocalization.Get("ErrorMessages/ERR_203");
                    break;
                case 204:
                    errorMessage = ScriptLocalization.Get("ErrorMessages/ERR_204");
                    break;
                default:
                    errorMessage = ScriptLocalization.Get("ErrorMessages/ERR_200");
                    break;
            }
            
            MonoSingleton<PopupManager>.Instance.ShowAlert(errorMessage);
        }
        
        Debug.Log("Error: " + args.ErrorCode + " Message: " + args.ErrorMessage);
    }
}
