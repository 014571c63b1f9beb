namespace TelneRen.AI
{
    /// <summary>
    /// Base of the states an AI moves between.
    /// </summary>
    public class StateBase
    {
    }
}
