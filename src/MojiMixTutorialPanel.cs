using TelneRen.UI;

/// <summary>
/// Explains the lab the first time the player reaches it; the object is tagged "TutorialPanel".
/// </summary>
public class MojiMixTutorialPanel : PanelBase
{
    public void HandleShow()
    {
        Show();
    }
}
