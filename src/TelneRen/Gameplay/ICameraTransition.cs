using System.Collections;

namespace TelneRen.Gameplay
{
    /// <summary>
    /// A camera effect that covers the screen (TransitionOut) and uncovers it (TransitionIn).
    /// </summary>
    public interface ICameraTransition
    {
        IEnumerator TransitionIn();
        IEnumerator TransitionOut();
    }
}
