using TelneRen.UI;

/// <summary>
/// The game's information; the object is tagged "TutoPanel".
/// </summary>
public class InfoPanel : PanelBase
{
    public void HandleShow()
    {
        Show();
    }
}
