/*
 * Sends the typed username and password to ServerCommsManager.GetSession and reacts to the reply
 * events. A success applies the returned session to SaveStateManager, and a failure is only logged
 * with its code and message. The handlers are attached in OnEnable and removed in OnDisable, so
 * replies are heard only while the component is enabled.
 */
using Gallanix.ServerComms;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LoginManager : MonoBehaviour
{
    public InputField usernameField;
    public InputField passwordField;

    #region Enables/Disables

    private void OnEnable()
    {
        MonoSingleton<ServerCommsManager>.Instance.OnGetSessionSuccess += OnGetSessionSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnGetSessionFailed += GenericErrorEvent;
    }

    private void OnDisable()
    {
        MonoSingleton<ServerCommsManager>.Instance.OnGetSessionSuccess -= OnGetSessionSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnGetSessionFailed -= GenericErrorEvent;
    }

    #endregion

    public void Login()
    {
        MonoSingleton<ServerCommsManager>.Instance.GetSession(usernameField.text, passwordField.text);
    }

    private void OnGetSessionSuccess(object sender, SessionArgs args)
    {
        MonoSingleton<SaveStateManager>.Instance.SetStateFromSessionArgs(args);
        Debug.Log("Success Logged: " + args.UserData.UserId);
    }

    private void GenericErrorEvent(object sender, ResponseErrorArgs args)
    {
        Debug.Log("Error: " + args.ErrorCode + " Message: " + args.ErrorMessage);
    }
}
