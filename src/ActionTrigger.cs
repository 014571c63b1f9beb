/// <summary>
/// The message on which an ActionEvent runs its action.
/// </summary>
public enum ActionTrigger
{
	OnStart,
	OnEnable,
	OnClick,
	OnDoubleClick,
	OnPress,
	OnRelease,
	OnTriggerEnter,
	OnHoverEnter,
	OnHoverExit
}
