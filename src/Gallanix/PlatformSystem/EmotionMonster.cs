/*
 * A breakable monster tied to a Killable component. While enabled, it handles that component's hit
 * and death events and plays their clips through AudioManager on one mixer group. On the first
 * death it plays "Break", spawns ingredient bubbles and deactivates its GameObject 0.65 s later.
 * Setting the spawn flag triggers one spawn on the next Update.
 */
using System.Collections.Generic;
using Gallanix.LabSystem;
using TelneRen.Audio;
using TelneRen.Spine;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace Gallanix.PlatformSystem
{
    [RequireComponent(typeof(Killable))]
    public class EmotionMonster : OptimizedGameObject
    {
        public SpineAnimationPlayer animationTarget;
        public List<IngredientData> ingredientPool;
        [Range(0, 100)] public int spawnMinCount;
        [Range(0, 100)] public int spawnMaxCount;
        public bool forceOneOfEachSpawn;
        public IngredientBubbleSpawner ingredientSpawner;
        public AudioClip hitClip;
        public AudioClip deathClip;

        public AudioMixerGroup audioMixerGroup;
        
        /// <summary>
        /// Cleared as soon as Update sees it, so each time it is set gives exactly one spawn.
        /// </summary>
        public bool spawn;
        
        private Killable _cachedKillable;
        AudioManager.AudioSourceOption[] _audioSourceOptions;

        /// <summary>
        /// Public death latch; GameActor reads it to stop moving.
        /// </summary>
        public bool killed;

        private void Awake()
        {
            _cachedKillable = GetComponent<Killable>();
            _audioSourceOptions = new[] {AudioManager.AudioSourceOption.Output(audioMixerGroup) };
        }

        private void Update()
        {
            if (spawn)
            {
                spawn = false;
                SpawnIngredients();
            }
        }

        /// <summary>
        /// Subscriptions follow the enabled state; Awake fills _cachedKillable before the first
        /// OnEnable.
        /// </summary>
        private void OnEnable()
        {
            _cachedKillable.OnDeath += Die;
            _cachedKillable.OnHit += Hit;
        }
        
        private void OnDisable()
        {
            _cachedKillable.OnDeath -= Die;
            _cachedKillable.OnHit -= Hit;
        }

        public void SpawnIngredients()
        {
            // Random.Range with ints excludes its upper bound, so the +1 makes spawnMaxCount
            // reachable: min 2 and max 4 give 2, 3 or 4.
            int count = UnityEngine.Random.Range(spawnMinCount, spawnMaxCount + 1);


            // The level is the second dash-separated piece of the scene name: "Level-3" gives 3.
            // int.Parse throws if that piece is not an integer. Scenes without "Level-" use -1.
            int currentLevel = -1;
            if (SceneManager.GetActiveScene().name.Contains("Level-"))
            {
                currentLevel = int.Parse(SceneManager.GetActiveScene().name.Split('-')[1]);
            }
            
            
            if (forceOneOfEachSpawn)
            {
                ingredientSpawner.SpawnIngredientsOneOfEach(ingredientPool);
            }
            else
            {
                // An empty ingredientPool falls back to the IngredientManager list for the current
                // level.
                ingredientSpawner.SpawnIngredientsRandom(count, ingredientPool.Count > 0 ? ingredientPool : MonoSingleton<IngredientManager>.Instance.GetIngredientListForLevel(currentLevel));
            }
        }
        
        public void Hit(object sender, Killable.DamageArgs args)
        {
            MonoSingleton<AudioManager>.Instance.PlayAudioClip(hitClip, _audioSourceOptions);
            Debug.Log("Add knockback here!!!!");
        }
        
        public void Die(object sender, Killable.DamageArgs args)
        {
            // OnDeath can fire again after death; this latch makes the sounds, spawn and
            // deactivation happen only once.
            if (killed)
            {
                return;
            }
            killed = true;

            
            MonoSingleton<AudioManager>.Instance.PlayAudioClip(hitClip, _audioSourceOptions);
            
            MonoSingleton<AudioManager>.Instance.PlayAudioClip(deathClip, _audioSourceOptions);

            
            animationTarget.Play(0, "Break", 1f, false);
            SpawnIngredients();
            // Invoke finds Deactivate by name, so renaming that method silently stops the
            // deactivation.
            Invoke("Deactivate", 0.65f);
        }
        
        
        private void Deactivate()
        {
            gameObject.SetActive(false);
        }
        
    }
}
