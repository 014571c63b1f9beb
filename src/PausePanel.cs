using System;
using TelneRen.Extensions;
using TelneRen.UI;
using UnityEngine.UI;

/// <summary>
/// The pause screen; its mixer button raises OnShowMixer.
/// </summary>
public class PausePanel : PanelBase
{
    public Button mixerButton;

    public Action OnShowMixer;

    protected override void Init()
    {
        mixerButton.onClick.AddListener(() => OnShowMixer.SafeInvoke());
    }
}
