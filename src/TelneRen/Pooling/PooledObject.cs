using System;
using System.Collections;
using UnityEngine;

namespace TelneRen.Pooling
{
    /// <summary>
    /// An object that PoolManager reuses: OnSpawn runs each time it is taken from its pool, OnDespawn
    /// each time it goes back.
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        /// <summary>
        /// Number of instances the pool for this prefab is created with.
        /// </summary>
        public int instanceCount = 1;

        public Action OnSpawn;
        public Action OnDespawn;

        /// <summary>
        /// The prefab whose pool this instance belongs to; null on a prefab.
        /// </summary>
        internal PooledObject prefab;

        public void Despawn()
        {
            PoolManager.Instance.Despawn(this);
        }

        /// <summary>
        /// Despawns after delay seconds, unless it goes back to the pool before then.
        /// </summary>
        public void Despawn(float delay)
        {
            StartCoroutine(DespawnCoroutine(delay));
        }

        private IEnumerator DespawnCoroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            Despawn();
        }
    }
}
