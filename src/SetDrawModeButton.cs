/*
 * On an OnClick message, sets the chosen DrawMode on the assigned PaintTexture, and does nothing
 * when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;


public class SetDrawModeButton : MonoBehaviour
{
	public PaintTexture Canvas;
	public PaintTexture.DrawMode DrawMode;

	#region Message Listeners

	private void OnClick()
	{
		if(Canvas)
		{
			Canvas.SetDrawMode(DrawMode);
		}
	}

	#endregion
}
