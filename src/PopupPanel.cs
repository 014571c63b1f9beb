using System;
using TelneRen.UI;
using UnityEngine.UI;

/// <summary>
/// A message over the game: an alert with one button, or a question with two.
/// </summary>
public class PopupPanel : PanelBase
{
    public Text messageText;
    public Button acceptButton;
    public Button cancelButton;

    public void ShowAlert(string text)
    {
        ShowDialogue(text, null, null);
        cancelButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each button runs its action, when given, and hides the popup.
    /// </summary>
    public void ShowDialogue(string text, Action onSuccess, Action onFail)
    {
        messageText.text = text;
        Show();
        cancelButton.gameObject.SetActive(true);

        acceptButton.onClick.RemoveAllListeners();
        acceptButton.onClick.AddListener(() => Answer(onSuccess));
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() => Answer(onFail));
    }

    private void Answer(Action action)
    {
        Hide();

        if (action != null)
        {
            action();
        }
    }
}
