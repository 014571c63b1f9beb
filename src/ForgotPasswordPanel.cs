using TelneRen.UI;

/// <summary>
/// Where a player who forgot the password is told how to recover it.
/// </summary>
public class ForgotPasswordPanel : PanelBase
{
}
