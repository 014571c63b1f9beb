/*
 * Turns a Collectible pickup into currency: when the sibling Collectible reports a player, the
 * coin adds value to the currency amount, plays its clip through the given mixer group, hides its
 * child sprite and deactivates itself.
 */
using UnityEngine;
using UnityEngine.Audio;
using TelneRen.Utils;
using TelneRen.Audio;

namespace Gallanix.PlatformSystem
{
    [RequireComponent(typeof(Collectible))]
    public class Coin : MonoBehaviour
    {
        public int value;
        public AudioClip collectedClip;
        public AudioMixerGroup audioMixerGroup;

        private Collectible _cachedCollectible;
        private AudioManager.AudioSourceOption[] _audioSourceOptions;

        #region MonoBehaviour callbacks

        void Awake()
        {
            _cachedCollectible = GetComponent<Collectible>();
            // Built once so every pickup reuses the same output routing.
            _audioSourceOptions = new AudioManager.AudioSourceOption[]
            {
                AudioManager.AudioSourceOption.Output(audioMixerGroup),
            };
        }

        void OnEnable()
        {
            // Paired with the removal in OnDisable, so deactivating the coin after a pickup also
            // detaches this handler.
            _cachedCollectible.OnCollect += CollectEvent;
        }

        void OnDisable()
        {
            _cachedCollectible.OnCollect -= CollectEvent;
        }
        #endregion

        #region Event Handlers
        public void CollectEvent(Player player)
        {
            // A null player, as from a tongue with no Player parent, collects nothing.
            if(player != null)
            {
                // Add Value to Pigment Ammount
                MonoSingleton<PlayerDataManager>.Instance.CurrencyAmount += value;
                // Play Some Sound
                MonoSingleton<AudioManager>.Instance.PlayAudioClip(collectedClip, _audioSourceOptions);
                transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
                gameObject.SetActive(false);
            }
        }
        #endregion
    }
}
