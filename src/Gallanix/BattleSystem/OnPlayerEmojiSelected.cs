using Gallanix.LabSystem;
using UnityEngine.Events;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// Raised with the product the player picked from the tray.
    /// </summary>
    public class OnPlayerEmojiSelected : UnityEvent<ProductData>
    {
    }
}
