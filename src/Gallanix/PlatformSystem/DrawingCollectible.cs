/*
 * Unlocks the current level's picture when a player collects this object: it sets that level's
 * flag in the session's levelPicturesEnabled string, shows the drawing screen if a Drawing exists,
 * saves the session and hides itself. It hooks the sibling Collectible's OnCollect while enabled,
 * as Coin does.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using TelneRen.Utils;
using TelneRen.Audio;

namespace Gallanix.PlatformSystem
{
    [RequireComponent(typeof(Collectible))]
    public class DrawingCollectible : MonoBehaviour
    {
        public AudioClip collectedClip;
        public AudioMixerGroup audioMixerGroup;

        private Collectible _cachedCollectible;
        private AudioManager.AudioSourceOption[] _audioSourceOptions;

        #region MonoBehaviour callbacks

        void Awake()
        {
            _cachedCollectible = GetComponent<Collectible>();
            _audioSourceOptions = new AudioManager.AudioSourceOption[]
            {
                AudioManager.AudioSourceOption.Output(audioMixerGroup),
            };
        }

        void OnEnable()
        {
            _cachedCollectible.OnCollect += CollectEvent;
        }

        void OnDisable()
        {
            _cachedCollectible.OnCollect -= CollectEvent;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The level number is the text after the first '-' in the scene name, e.g. "Level-3" gives
        /// 3; a name without '-' or with a non-numeric part throws before the player check.
        /// </summary>
        public void CollectEvent(Player player)
        {
            //Get Level Number
            int levelNumber = int.Parse(SceneManager.GetActiveScene().name.Split('-')[1]);
            if (player != null)
            {
                // Catch-Up For loop
                StringBuilder levelPicturesEnabled = new StringBuilder(MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.levelPicturesEnabled);
                // Pads with '0' so the level index exists: with "01" and level 3 the string
                // becomes "0100" and then "0101"; index 0 counts as a slot.
                while (levelPicturesEnabled.Length < levelNumber + 1)
                {
                    levelPicturesEnabled.Append('0');
                }
                // Change Level Number
                levelPicturesEnabled[levelNumber] = '1';
                // Update MonoSingleton
                MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.levelPicturesEnabled = levelPicturesEnabled.ToString();

                Drawing drawing = FindObjectOfType<Drawing>();
                if(drawing != null)
                {
                    // The flag is set before the screen is shown.
                    drawing.shouldUpdatePropManager = true;
                    drawing.ShowDrawingScreen();
                    
                }
                //save to server or localy
                if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
                {
                    MonoSingleton<SaveStateManager>.Instance.SaveToServer();
                    MonoSingleton<SaveStateManager>.Instance.SaveLocally(false);
                }
                else
                {
                    MonoSingleton<SaveStateManager>.Instance.SaveLocally(true);
                }

                // Deactivating also runs OnDisable, which unhooks the handler.
                transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
                gameObject.SetActive(false);
            }
        }
        #endregion
    }
}
