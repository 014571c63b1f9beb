/*
 * Drives a pooled, collectible ingredient bubble that drifts on a wobbling path, blinks during its
 * last two seconds and then returns to the pool, or pops when collected. The pool's OnSpawn resets
 * and randomizes its state, and the spawner then calls StartSpawnAnimation, SetMovmementSpeed and
 * SetIngredientData. Each FixedUpdate rebuilds the velocity from three parts summed into the x and
 * y fields: a decaying launch burst, a steady drift and a circular wobble. The drift and wobble
 * are scaled by speedMultiplier. The Collectible's OnCollect event leads to CollectEvent, which
 * spawns a pop effect and a UI ingredient sent toward the mixer.
 */
using Gallanix.LabSystem;
using DG.Tweening;
using TelneRen.Audio;
using TelneRen.Pooling;
using TelneRen.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

namespace Gallanix.PlatformSystem
{
    [RequireComponent(typeof(Collectible))]
    public class IngredientBubble : OptimizedPooledObject
    {
        /// <summary>
        /// Bounds for the per-spawn random wobble rates, in degrees per second. SetRandomSpeed
        /// picks the rates from them once per spawn.
        /// </summary>
        public float angleSpeedMinX;
        public float angleSpeedMaxX;
        /// <summary>
        /// The amplitude bounds are not a random range. AddCircularVelocity uses them on every step
        /// as the centre and reach of an oscillating amplitude.
        /// </summary>
        public float amplitudeMinX;
        public float amplitudeMaxX;
        public float amplitudeAngleSpeedMinX;
        public float amplitudeAngleSpeedMaxX;
        public float angleSpeedMinY;
        public float angleSpeedMaxY;
        public float amplitudeMinY;
        public float amplitudeMaxY;
        public float amplitudeAngleSpeedMinY;
        public float amplitudeAngleSpeedMaxY;

        [Range(3, 15)]
        public float minDespawnTime;
        [Range(3, 15)]
        public float maxDespawnTime;

        public SpriteRenderer ingredientSpriteRenderer;
        public SpriteRenderer bubbleSpriteRenderer;
        public PooledObject bubblePopEffect;
        public PooledObject collectedIngredientPObj;

        public AudioClip bubblePopAudioClip;
        public AudioMixerGroup audioMixerGroup;

        /// <summary>
        /// Wobble phase state in degrees, kept in [0, 360) by the wrap in AddCircularVelocity.
        /// </summary>
        private Vector2 angleSpeed;
        private Vector2 amplitude;
        private Vector2 angle;
        private Vector2 amplitudeAngle;
        private Vector2 amplitudeAngleSpeed;

        private Vector2 explosionSpeed;
        private Vector2 movementSpeed;
        private float x;
        private float y;

        private float despawnTimer;
        /// <summary>
        /// Scales the drift and the wobble. It is 0.2 on spawn and is tweened up to 1 by
        /// StartSpawnAnimation.
        /// </summary>
        private float speedMultiplier;

        private IngredientData ingredientData;

        private bool blink = false;
        private bool blinkOn = false;
        private float blinkTime = 0.05f;
        private float blinkTimer = 0f;

        private Collectible _cachedCollectible;

        private AudioManager.AudioSourceOption[] _audioSourceOptions;

        #region Initialization
        /// <summary>
        /// Awake runs once per instance, so the pool's OnSpawn gets one subscription for the
        /// bubble's lifetime. The two effect pools are created here so CollectEvent can spawn from
        /// them.
        /// </summary>
        private void Awake()
        {
            CachedPooledObject.OnSpawn += OnSpawn;
            _cachedCollectible = GetComponent<Collectible>();
            MonoSingleton<PoolManager>.Instance.CreatePoolForPrefab(bubblePopEffect);
            MonoSingleton<PoolManager>.Instance.CreatePoolForPrefab(collectedIngredientPObj);
        }
        #endregion

        #region Unity Call Functions
        private void OnEnable()
        {
            _cachedCollectible.OnCollect += CollectEvent;
        }

        private void OnDisable()
        {
            _cachedCollectible.OnCollect -= CollectEvent;
        }


        private void Update()
        {
            UpdateDespawn();
            UpdateBlink();
        }

        private void FixedUpdate()
        {
            x = 0f;
            y = 0f;
            AddExplosionVelocity();
            AddDirectionalVelocity();
            AddCircularVelocity();
            // Inside FixedUpdate, Time.deltaTime returns the fixed timestep. With the default 0.02
            // s the factor 50 * 0.02 is 1, so the summed x and y are used directly as the
            // velocity.
            CachedRigidbody.velocity = new Vector3(x, y, 0) * 50f * Time.deltaTime;
        }
        #endregion

        #region Custom Update Functions
        public void OnSpawn()
        {
            // The bubble moves at a fifth of full speed until StartSpawnAnimation's tween raises
            // it, so the launch burst dominates the first moments.
            speedMultiplier = 0.2f;
            explosionSpeed = Vector2.zero;
            // Visibility is restored here because a previous life may have despawned mid-blink
            // with both renderers off.
            blink = false;
            ingredientSpriteRenderer.enabled = true;
            bubbleSpriteRenderer.enabled = true;
            SetRandomDespawnTime();
            SetRandomSpeed();
            SetRandomAngle();
            // The collider stays off for the first half second, so the bubble registers no
            // contacts right after spawning.
            StartCoroutine(DisableColliderForSeconds(0.5f));
        }

        public void UpdateDespawn()
        {
            // Guarding on a positive timer makes Despawn fire only once, on the frame the timer
            // crosses zero.
            if (despawnTimer > 0)
            {
                despawnTimer -= Time.deltaTime;

                //If close to dissapear than apply blink effect
                if (despawnTimer <= 2 && !blink)
                {
                    blink = true;
                    blinkOn = true;
                    blinkTimer = blinkTime;
                }

                //If timer reach 0 than despawn
                if (despawnTimer <= 0)
                {
                    CachedPooledObject.Despawn();
                }
            }
        }

        public void UpdateBlink()
        {
            if (blink)
            {
                // Each 0.05 s expiry flips visibility. The bubble is hidden for 0.05 s and shown
                // for 0.05 s, about ten flashes a second, until it despawns.
                blinkTimer -= Time.deltaTime;

                if (blinkTimer <= 0)
                {
                    if (blinkOn)
                    {
                        ingredientSpriteRenderer.enabled = false;
                        bubbleSpriteRenderer.enabled = false;
                    }
                    else
                    {
                        ingredientSpriteRenderer.enabled = true;
                        bubbleSpriteRenderer.enabled = true;
                    }

                    blinkOn = !blinkOn;
                    blinkTimer = blinkTime;
                }
            }
        }

        /// <summary>
        /// Example: direction (0, 1) and force 200 give explosionSpeed (0, 200), which
        /// AddExplosionVelocity quarters to 50 on y. The burst eases out to zero over 0.4 s, while
        /// speedMultiplier eases to 1 over one second after a 0.2 s delay.
        /// </summary>
        public void StartSpawnAnimation(Vector3 initialDirection, float initialExplosionForce)
        {
            explosionSpeed = (Vector2)initialDirection*initialExplosionForce;

            DOTween.To(() => explosionSpeed, x => explosionSpeed = x, Vector2.zero, 0.4f).SetEase(Ease.OutExpo);
            DOTween.To(() => speedMultiplier, x => speedMultiplier = x, 1, 1f).SetDelay(0.2f).SetEase(Ease.InSine);
        }

        public void SetIngredientData(IngredientData ingredientData)
        {
            this.ingredientData = ingredientData;
            ingredientSpriteRenderer.sprite = ingredientData.sprite;
        }

        public void SetMovmementSpeed(Vector2 newSpeed)
        {
            movementSpeed = newSpeed;
        }
        #endregion

        #region Custom Auxiliar Functions
        private void SetRandomDespawnTime()
        {
            despawnTimer = Random.Range(minDespawnTime, maxDespawnTime);
        }

        private void SetRandomSpeed()
        {
            //Set random speeds
            angleSpeed = new Vector2(Random.Range(angleSpeedMinX, angleSpeedMaxX), Random.Range(angleSpeedMinY, angleSpeedMaxY));
            //Set amplitude speed randomly 
            amplitudeAngleSpeed.x = Random.Range(amplitudeAngleSpeedMinX, amplitudeAngleSpeedMaxX);
            amplitudeAngleSpeed.y = Random.Range(amplitudeAngleSpeedMinY, amplitudeAngleSpeedMaxY);
        }

        private void SetRandomAngle()
        {
            //Set angle randomly
            angle.x = Random.Range(0, 360);
            angle.y = Random.Range(0, 360);
            //Set amplitude angle randomly 
            amplitudeAngle.x = Random.Range(0, 360);
            amplitudeAngle.y = Random.Range(0, 360);
        }

        private void AddExplosionVelocity()
        {
            x += explosionSpeed.x;
            // The vertical share of the burst is quartered. A 45 degree launch at force 100 adds
            // about 70.7 to x but only 17.7 to y.
            y += explosionSpeed.y*0.25f;
        }

        private void AddDirectionalVelocity()
        {
            x += movementSpeed.x * speedMultiplier;
            y += movementSpeed.y * speedMultiplier;
        }

        private void AddCircularVelocity()
        {
            //Add new speed to x and y
            x += amplitude.x * Mathf.Cos(angle.x * Mathf.Deg2Rad) * speedMultiplier;
            y += amplitude.y * Mathf.Sin(angle.y * Mathf.Deg2Rad) * speedMultiplier;

            // Sine spans -1 to 1, so the amplitude swings from min - (max - min) up to max. With
            // min 1 and max 3 it ranges from -1 to 3, centred on 1.
            amplitude.x = amplitudeMinX + (Mathf.Sin(amplitudeAngle.x * Mathf.Deg2Rad) * (amplitudeMaxX - amplitudeMinX));
            amplitude.y = amplitudeMinY + (Mathf.Sin(amplitudeAngle.y * Mathf.Deg2Rad) * (amplitudeMaxY - amplitudeMinY));

            angle.x += angleSpeed.x * Time.deltaTime;
            amplitudeAngle.x += amplitudeAngleSpeed.x * Time.deltaTime;

            angle.y += angleSpeed.y * Time.deltaTime;
            amplitudeAngle.y += amplitudeAngleSpeed.y * Time.deltaTime;

            if (angle.x >= 360)
            {
                angle.x -= 360;
            }

            if (amplitudeAngle.x >= 360)
            {
                amplitudeAngle.x -= 360;
            }

            if (angle.y >= 360)
            {
                angle.y -= 360;
            }

            if (amplitudeAngle.y >= 360)
            {
                amplitudeAngle.y -= 360;
            }
        }

        private void CollectEvent(Player player)
        {
            //Pops Bubble
            PooledObject popEffectPObj = MonoSingleton<PoolManager>.Instance.Spawn(bubblePopEffect);
            popEffectPObj.transform.position = transform.position;
            popEffectPObj.transform.localScale = Vector3.one;

            //Creates Collected Ingredient
            PooledObject collectedIngredient = MonoSingleton<PoolManager>.Instance.Spawn(collectedIngredientPObj);
            collectedIngredient.transform.SetParent(GameObject.FindGameObjectWithTag("TopBar").transform);
            collectedIngredient.transform.localScale = Vector3.one;
            RectTransform topbarCanvasRectTransform = GameObject.FindGameObjectWithTag("TopBar").GetComponent<RectTransform>();
            Vector2 viewportPosition = Camera.main.WorldToViewportPoint(transform.position);
            // Viewport coordinates run from 0 to 1. Scaling by the canvas size and subtracting
            // half maps the viewport centre to (0, 0). For example, viewport (0.75, 0.5) on a 1920
            // by 1080 canvas gives (480, 0).
            Vector2 proportionalPosition = new Vector2(viewportPosition.x * topbarCanvasRectTransform.sizeDelta.x - topbarCanvasRectTransform.sizeDelta.x * 0.5f,
                                        viewportPosition.y * topbarCanvasRectTransform.sizeDelta.y - topbarCanvasRectTransform.sizeDelta.y * 0.5f);
            collectedIngredient.GetComponent<RectTransform>().anchoredPosition = proportionalPosition;
            collectedIngredient.GetComponent<Gallanix.LabSystem.CollectedIngredient>().MoveToMixer(ingredientData);

            MonoSingleton<AudioManager>.Instance.PlayAudioClip(bubblePopAudioClip, AudioManager.AudioSourceOption.Output(audioMixerGroup));

            CachedPooledObject.Despawn();
        }

        private IEnumerator DisableColliderForSeconds(float seconds)
        {
            CachedCollider.enabled = false;
            yield return new WaitForSeconds(seconds);
            CachedCollider.enabled = true;
        }
        #endregion
    }
}
