/// <summary>
/// A serializable pair of min and max integers, set together by the constructor.
/// </summary>
[System.Serializable]
public struct RangeInt
{
	public int min;
	public int max;

	public RangeInt(int min, int max)
	{
		this.min = min;
		this.max = max;
	}
}
