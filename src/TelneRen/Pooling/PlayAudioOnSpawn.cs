/*
 * Plays the first AudioSource found on this object or its children each time the PooledObject
 * raises OnSpawn while this component is enabled.
 */
using UnityEngine;

namespace TelneRen.Pooling
{
    [RequireComponent(typeof(PooledObject))]
    public class PlayAudioOnSpawn : MonoBehaviour
    {
        void OnEnable()
        {
            GetComponent<PooledObject>().OnSpawn += PlayAudio;
        }

        void OnDisable()
        {
            GetComponent<PooledObject>().OnSpawn -= PlayAudio;
        }

        void PlayAudio()
        {
            GetComponentInChildren<AudioSource>().Play();
        }
    }
}
