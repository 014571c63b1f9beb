using TelneRen.UI;

/// <summary>
/// The game's settings.
/// </summary>
public class SettingsPanel : PanelBase
{
    public void HandleShow()
    {
        Show();
    }
}
