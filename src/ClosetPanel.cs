using TelneRen.UI;

/// <summary>
/// The avatar's wardrobe.
/// </summary>
public class ClosetPanel : PanelBase
{
    public void HandleShow()
    {
        Show();
    }
}
