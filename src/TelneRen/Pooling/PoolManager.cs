using System.Collections.Generic;
using TelneRen.Extensions;
using TelneRen.Utils;
using UnityEngine;

namespace TelneRen.Pooling
{
    /// <summary>
    /// Keeps inactive copies of pooled prefabs: Spawn takes one (making another when the pool is
    /// empty) and Despawn puts it back.
    /// </summary>
    public class PoolManager : MonoSingleton<PoolManager>
    {
        private readonly Dictionary<PooledObject, Stack<PooledObject>> pools = new Dictionary<PooledObject, Stack<PooledObject>>();

        /// <summary>
        /// Fills a pool with prefab.instanceCount copies; a prefab that has a pool keeps it.
        /// </summary>
        public void CreatePoolForPrefab(PooledObject prefab)
        {
            if (pools.ContainsKey(prefab))
            {
                return;
            }

            var pool = new Stack<PooledObject>();
            pools.Add(prefab, pool);

            for (int i = 0; i < prefab.instanceCount; i++)
            {
                pool.Push(CreateInstance(prefab));
            }
        }

        public PooledObject Spawn(PooledObject prefab, Transform parent = null)
        {
            CreatePoolForPrefab(prefab);
            Stack<PooledObject> pool = pools[prefab];

            PooledObject instance = null;
            // Copies destroyed with their scene are dropped.
            while (instance == null && pool.Count > 0)
            {
                instance = pool.Pop();
            }

            if (instance == null)
            {
                instance = CreateInstance(prefab);
            }

            instance.transform.SetParent(parent, false);
            instance.gameObject.SetActive(true);
            instance.OnSpawn.SafeInvoke();

            return instance;
        }

        /// <summary>
        /// Spawns the instance at the given position and rotation, for the object that owns it.
        /// </summary>
        public PooledObject SpawnAt(PooledObject prefab, Vector3 position, Quaternion rotation, Transform parent, GameObject owner)
        {
            PooledObject instance = Spawn(prefab, parent);
            instance.transform.position = position;
            instance.transform.rotation = rotation;
            return instance;
        }

        /// <summary>
        /// An instance already in its pool is left as it is.
        /// </summary>
        public void Despawn(PooledObject instance)
        {
            if (instance.prefab == null || !instance.gameObject.activeSelf)
            {
                return;
            }

            instance.OnDespawn.SafeInvoke();
            instance.gameObject.SetActive(false);
            pools[instance.prefab].Push(instance);
        }

        private PooledObject CreateInstance(PooledObject prefab)
        {
            PooledObject instance = Instantiate(prefab);
            instance.prefab = prefab;
            instance.gameObject.SetActive(false);
            return instance;
        }
    }
}
