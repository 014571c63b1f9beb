/*
 * Persistent singleton that forwards alerts and dialogues to a PopupPanel. The first time one is
 * needed, it instantiates the "UI/PopupScreen" prefab under itself.
 */
using UnityEngine;
using TelneRen.Utils;
using System;

public class PopupManager : MonoSingleton<PopupManager>
{
    private PopupPanel _popupPanel;

    private PopupPanel PopupPanel
    {
        get
        {
            if (_popupPanel == null)
            {
                // Runs again whenever the panel has been destroyed, since the Unity null check
                // then succeeds.
                GameObject popupPanelGameObject = Instantiate(Resources.Load<GameObject>("UI/PopupScreen"));
                popupPanelGameObject.transform.SetParent(transform);
                _popupPanel = popupPanelGameObject.GetComponentInChildren<PopupPanel>();
            }

            return _popupPanel;
        }
    }

    public bool doStuff = false;


    public override void Init()
    {
        base.Init();

        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        // Setting doStuff shows one test alert; it is reset immediately so the alert appears only
        // once.
        if (doStuff)
        {
            doStuff = false;
            ShowAlert("Prueba askf djsakfldsañjkfakflsñ");
        }
    }

    public void ShowAlert(string text)
    {
        PopupPanel.ShowAlert(text);
    }

    public void ShowDialogue(string text, Action OnSuccessAction = null, Action OnFailAction = null)
    {
        // The success and fail callbacks are optional and passed through unchanged.
        PopupPanel.ShowDialogue(text, OnSuccessAction, OnFailAction);
    }
}
