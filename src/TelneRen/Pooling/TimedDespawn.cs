/*
 * Schedules PooledObject.Despawn to run despawnDelay seconds after each spawn, calling Invoke by
 * method name on the PooledObject itself.
 */
using UnityEngine;

namespace TelneRen.Pooling
{
    [RequireComponent(typeof(PooledObject))]
    public class TimedDespawn : MonoBehaviour
    {
        public float despawnDelay = 1f;

        void OnEnable()
        {
            GetComponent<PooledObject>().OnSpawn += DespawnAfterDelay;
        }

        void OnDisable()
        {
            GetComponent<PooledObject>().OnSpawn -= DespawnAfterDelay;
        }

        void DespawnAfterDelay()
        {
            GetComponent<PooledObject>().Invoke("Despawn", despawnDelay);
        }
    }
}
