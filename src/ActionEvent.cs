/*
 * Base for components that run one action, TriggerAction, when a chosen event arrives. Each
 * message handler below checks whether Trigger names its event and, if it does, calls the
 * subclass's TriggerAction.
 */
using UnityEngine;


[AddComponentMenu("")]
public abstract class ActionEvent : MonoBehaviour
{
	#region Public Properties

	public float Delay = 0.0f;
	public ActionTrigger Trigger = ActionTrigger.OnClick;

	#endregion

	#region Public Methods

	public abstract void TriggerAction();

	#endregion

	#region Message Listeners
	
	private void OnEnable()
	{
		if(Trigger == ActionTrigger.OnEnable)
		{
			TriggerAction();
		}
	}
	
	private void Start()
	{
		if(Trigger == ActionTrigger.OnStart)
		{
			TriggerAction();
		}
	}
	
	private void OnClick()
	{
		if(Trigger == ActionTrigger.OnClick)
		{
			TriggerAction();
		}
	}

	private void OnDoubleClick()
	{
		if(Trigger == ActionTrigger.OnDoubleClick)
		{
			TriggerAction();
		}
	}

	private void OnPress(bool isDown)
	{
		// The isDown flag picks between the OnPress and OnRelease settings, so one message serves
		// both; any other Trigger value ignores it.
		if((isDown && (Trigger == ActionTrigger.OnPress)) ||
			(!isDown && (Trigger == ActionTrigger.OnRelease)))
		{
			TriggerAction();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if(Trigger == ActionTrigger.OnTriggerEnter)
		{
			TriggerAction();
		}
	}

	private void OnHover(bool isOver)
	{
		if(isOver && (Trigger == ActionTrigger.OnHoverEnter))
		{
			TriggerAction();
		}
		else if(!isOver && (Trigger == ActionTrigger.OnHoverExit))
		{
			TriggerAction();
		}
	}
	#endregion
}
