/*
 * Forwards trigger enter and exit events from colliders tagged "Enemy" or "IngredientBubble" to
 * the parent TongueWeapon. The weapon therefore only considers objects inside this trigger volume.
 */
using UnityEngine;

namespace Gallanix.PlatformSystem
{
    public class TongueWeaponTrigger : MonoBehaviour
    {
        private TongueWeapon _weaponRef;

        void Start()
        {
            // The search covers this object and its ancestors, and runs once. A TongueWeapon must
            // already be in the hierarchy when Start runs.
            _weaponRef = gameObject.GetComponentInParent<TongueWeapon>();
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Enemy"))
            {
                _weaponRef.AddTarget(other.gameObject);
            }
            else if (other.CompareTag("IngredientBubble"))
            {
                _weaponRef.AddTarget(other.gameObject);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Enemy"))
            {
                // UpdateTargets separately prunes null or inactive entries that never produce an
                // exit.
                _weaponRef.RemoveTarget(other.gameObject);
            }
            else if (other.CompareTag("IngredientBubble"))
            {
                _weaponRef.RemoveTarget(other.gameObject);
            }
        }
    }
}
