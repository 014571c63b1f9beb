using System;
using TelneRen.Extensions;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level's top bar, tagged "TopBar": its mixer button raises OnShowMixer, its pause button
/// stops the game under the pause screen.
/// </summary>
public class TopBarPanel : PanelBase
{
    public Button mixerButton;
    public Button pauseButton;
    public PausePanel pausePanel;

    public Action OnShowMixer;

    protected override void Init()
    {
        mixerButton.onClick.AddListener(() => OnShowMixer.SafeInvoke());
        pauseButton.onClick.AddListener(ActivatePause);
    }

    private void ActivatePause()
    {
        Time.timeScale = 0;
        pausePanel.Show();
    }

    public void DeactivatePause()
    {
        Time.timeScale = 1;
        pausePanel.Hide();
    }
}
