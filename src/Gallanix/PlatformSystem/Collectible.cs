/*
 * Raises OnCollect with the Player that touches this object by trigger or collision, or with the
 * Player found in the parents of a trigger collider tagged Tongue, which may be null.
 */
using UnityEngine;
using TelneRen.Utils;
using TelneRen.Extensions;

namespace Gallanix.PlatformSystem
{
    /// <summary>
    /// Generic Collectible
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class Collectible : OptimizedGameObject
    {
        /// <summary>
        /// Coin and DrawingCollectible subscribe here while enabled.
        /// </summary>
        public System.Action<Player> OnCollect;

        #region MonoBehaviour functions

        void OnTriggerEnter(Collider other)
        {
            if(other.GetComponent<Player>() != null)
                OnCollect.SafeInvoke(other.GetComponent<Player>());
            else if (other.CompareTag("Tongue"))
                OnCollect.SafeInvoke(other.GetComponentInParent<Player>());
        }

        void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.GetComponent<Player>() != null)
            {
                OnCollect.SafeInvoke(collision.gameObject.GetComponent<Player>());
            }

        }
#endregion
    }
}
