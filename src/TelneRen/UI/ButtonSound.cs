/*
 * Plays a click sound on pointer down when this object's Selectable is interactable. The
 * AudioSource is fetched on first use, and if the object has none one is added, routed to
 * audioMixerGroup and kept from playing on awake.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TelneRen.UI
{
    public class ButtonSound : MonoBehaviour, IPointerDownHandler
    {
        public AudioClip audioClip;
        public AudioMixerGroup audioMixerGroup;
        public float volume = 1f;
        public float delay = 0f;
        public bool oneShootAudio = false;

        AudioSource _cachedAudioSource;
        AudioSource cachedAudioSource
        {
            get
            {
                if (_cachedAudioSource == null)
                {
                    // An AudioSource already on the object keeps its own mixer group;
                    // audioMixerGroup applies only to a source added here.
                    _cachedAudioSource = GetComponent<AudioSource>();
                    if (_cachedAudioSource == null)
                    {
                        _cachedAudioSource = gameObject.AddComponent<AudioSource>();   
                        _cachedAudioSource.outputAudioMixerGroup = audioMixerGroup;
                        _cachedAudioSource.playOnAwake = false;
                    }
                }
                return _cachedAudioSource;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            var selectable = GetComponent<Selectable>();
            if (selectable != null && selectable.interactable)
            {
                // PlayOneShot ignores delay and can overlap earlier clicks; the other path sets
                // clip and volume on the source and restarts it after delay seconds.
                if (oneShootAudio)
                    cachedAudioSource.PlayOneShot(audioClip, volume);
                else
                {
                    cachedAudioSource.volume = volume;
                    cachedAudioSource.clip = audioClip;
                    cachedAudioSource.PlayDelayed(delay);
                }
            }
        }
    }
}
