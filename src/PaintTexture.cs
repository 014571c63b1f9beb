using UnityEngine;

/// <summary>
/// Canvas the player paints on; the draw mode decides what a stroke does.
/// </summary>
public class PaintTexture : MonoBehaviour
{
	public enum DrawMode
	{
		Paint,
		Erase
	}

	public DrawMode CurrentDrawMode { get; private set; }

	public void SetDrawMode(DrawMode drawMode)
	{
		CurrentDrawMode = drawMode;
	}
}
