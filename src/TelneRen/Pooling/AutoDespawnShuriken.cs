/*
 * Returns a pooled particle effect to its pool once all of its child ParticleSystems have
 * finished. The systems are gathered once in Awake, the PooledObject's spawn and despawn events
 * play and stop them, and a coroutine started on each enable polls IsAlive every half second.
 */
using System.Collections;
using UnityEngine;

namespace TelneRen.Pooling
{
    [RequireComponent(typeof(PooledObject))]
    public class AutoDespawnShuriken : MonoBehaviour
    {
        ParticleSystem[] particleSystems;

        void Awake()
        {
            particleSystems = GetComponentsInChildren<ParticleSystem>();
        }

        void OnEnable()
        {
            GetComponent<PooledObject>().OnSpawn += OnSpawn;
            GetComponent<PooledObject>().OnDespawn += OnDespawn;

            // Restarting the poll here gives a reused object a fresh check each time it is
            // enabled.
            StopAllCoroutines();
            StartCoroutine(CheckIfAlive());
        }

        void OnDisable()
        {
            GetComponent<PooledObject>().OnSpawn -= OnSpawn;
            GetComponent<PooledObject>().OnDespawn -= OnDespawn;
        }

        void OnSpawn()
        {
            foreach (ParticleSystem system in particleSystems)
            {
                system.Play();
            }
        }

        void OnDespawn()
        {
            foreach (ParticleSystem system in particleSystems)
            {
                system.Stop();
            }
        }

        IEnumerator CheckIfAlive()
        {
            while (true)
            {
                yield return new WaitForSeconds(0.5f);

                int aliveSystems = 0;

                foreach (ParticleSystem system in particleSystems)
                {
                    if (system.IsAlive())
                        aliveSystems++;
                }

                // Despawning also ends the loop; with no particle systems at all the count is
                // zero, so the object despawns after the first half second.
                if (aliveSystems == 0)
                {
                    GetComponent<PooledObject>().Despawn();
                    break;
                }
            }
        }
    }
}
