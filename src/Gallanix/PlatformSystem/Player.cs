/*
 * Drives the platformer character. Each Update adds gravity to fallSpeed, reads the horizontal
 * axis from StackedControllers, moves the CharacterController with a ramped speed, flips facing,
 * chooses Spine animations and looping sounds, and pins z to 0. Jump, bound to the A button, sets
 * an upward fallSpeed and turns off Player/OneWayPlatform collisions until a short downward
 * raycast hits while not rising. Triggers start battles, which remove control once grounded until
 * GameManager raises OnBattleEnded, send the player through a camera fade to another level chunk,
 * or show a tutorial. WakeUp snaps the player to the ground below and plays a wake-up animation.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelneRen.UserInput;
using TelneRen.Utils;
using TelneRen.Audio;
using TelneRen.Gameplay;
using TelneRen.Spine;
using System;


namespace Gallanix.PlatformSystem
{
    public class Player : OptimizedGameObject
    {
        public float jumpSpeed;
        public float moveSpeed;
        public float acceleration;
        /// <summary>
        /// Subtracted from fallSpeed per second while airborne.
        /// </summary>
        public float gravity =  9.8f;
        /// <summary>
        /// fallSpeed never goes below the negative of this value.
        /// </summary>
        public float terminalVelocity;

        public TongueWeapon weapon;
        public AudioClip jumpSFX;
        public AudioClip landFX;
        public AudioClip walkSFX;

        /// <summary>
        /// Last nonzero input, so the player keeps gliding that way while _moveSpeed decays after
        /// release.
        /// </summary>
        private float lastXSpeed = 0;
        private float fallSpeed = 0;
        /// <summary>
        /// Ramped horizontal speed, held between 0.01 and moveSpeed while input is held.
        /// </summary>
        private float _moveSpeed;
        private bool wasGrounded = true;
        private int jumpCount = 0;
        private SpineAnimationPlayer spineAimationPlayer;

        public bool canControl = true;

        private StackedControllers gameController;
        private bool oneWayPlatformIgnored;
        [HideInInspector]
        public bool lost;
        public float xSpeed;
        /// <summary>
        /// Set by an EnemySpawner trigger; on the next grounded frame it turns off canControl and
        /// clears itself.
        /// </summary>
        public bool removeControlWhenGrounded = false;

        private GameManager _gameManagerObj;

        #region Properties

        private GameManager GameManagerObj
        {
            get
            {
                // Lazy lookup on the object tagged GameManager, retried on each access until
                // found.
                if (_gameManagerObj == null)
                {                 
                    GameObject gameManagerObjTag = GameObject.FindWithTag("GameManager");
                    if (gameManagerObjTag != null)
                    {
                        // Try to get script from tag
                        _gameManagerObj = gameManagerObjTag.GetComponent<GameManager>();
                    }
                }
                return _gameManagerObj;
            }
        }


        private bool IsGrounded
        {
            get
            {
                // Reflects the CharacterController's last Move, so Update's checks see the result
                // of the previous frame's movement.
                return CachedCharacterController.isGrounded;
            }
        }

        #endregion

        #region MonoBehaviour functions

        void Awake()
        {
            spineAimationPlayer = GetComponentInChildren<SpineAnimationPlayer>();
        }

        void Start()
        {
            // Requires a StackedControllers in the scene; Jump and Attack become the A and B
            // button handlers.
            gameController = FindObjectOfType<StackedControllers>();
            gameController.SetControlledTransform(CachedTransform);
            gameController.SetAButtonDownDelegate(Jump);
            gameController.SetBButtonDownDelegate(Attack);

            GetComponent<SpineAvatar>().skin.SetSerializedFeatures(MonoSingleton<PlayerDataManager>.Instance.AvatarSerializedFeatures);
        }



        void OnEnable()
        {
            // Subscribes only if the GameManager is found; OnDisable unsubscribes through the
            // cached field.
            if (GameManagerObj != null)
                GameManagerObj.OnBattleEnded += HandleOnBattleEnded;
            GetComponent<SpineAvatar>().skin.SetSerializedFeatures(MonoSingleton<PlayerDataManager>.Instance.AvatarSerializedFeatures);
        }

        void OnDisable()
        {

            if (_gameManagerObj!=null)
             _gameManagerObj.OnBattleEnded -= HandleOnBattleEnded;
        }

        void Update()
        {
            if (!IsGrounded)
            {
                // With gravity 9.8 and a 0.02 s frame, fallSpeed drops by 0.196 each frame until
                // clamped at -terminalVelocity.
                fallSpeed += -gravity * Time.deltaTime;
                fallSpeed = Mathf.Clamp(fallSpeed, -terminalVelocity, 1000);

                Vector3 downVector = transform.TransformDirection(Vector3.down);
                // Casts three 1.2-unit rays down from x-0.5, x and x+0.5; any hit while not rising
                // restores collision with one-way platforms, ending the pass-through a jump
                // started.
                for (int i = -1; i < 2; i++)
                {
                    bool casted = Physics.Raycast(new Vector3(transform.position.x + i * .5f, transform.position.y, transform.position.z), downVector, 1.2f);
                    if (casted && fallSpeed <= 0)
                    {
                        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"),LayerMask.NameToLayer("OneWayPlatform"), false);
                        oneWayPlatformIgnored = false;
                    }

                }
            }
            else
            {
                // Small Hax for grounded collision producing slight downwards velocity, so it doesn't try to move him into the ground every update tick
                if (fallSpeed < 0)
                    fallSpeed = -.5f;
            }

            // All movement, including falling, is applied only in this branch, so without control
            // the controller is not moved at all.
            if (canControl)
            {
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // On mobile, controller input follows canControl: enabled here, disabled in
                    // the else branch.
                    if (!gameController.controllers[0].inputEnabled)
                    {
                        gameController.controllers[0].inputEnabled = true;
                    }
                }
                xSpeed = gameController.GetRawHorizontalAxis(0);

                if (!IsGrounded)
                {
                    // Airborne input is boosted by 30%, e.g. a full axis of 1 becomes 1.3.
                    xSpeed *= 1.3f;
                }
          

                if (xSpeed == 0)
                {
                    // Without input the speed decays 15% per frame, e.g. 10, 8.5, 7.225, while
                    // still moving in the direction of lastXSpeed.
                    _moveSpeed *= 0.85f;
                    if(CachedCharacterController.enabled)
                        CachedCharacterController.Move(new Vector3(lastXSpeed * _moveSpeed, fallSpeed, 0) * Time.deltaTime);
                }
                else
                {
                    lastXSpeed = xSpeed;
                    // Speed grows by 1 + acceleration × deltaTime per frame from a floor of 0.01,
                    // so it ramps up from rest: acceleration 5 at 0.02 s gives ×1.1 per frame,
                    // capped at moveSpeed.
                    _moveSpeed = Mathf.Clamp(_moveSpeed * (1 + acceleration * Time.deltaTime), 0.01f, moveSpeed);
                    if (CachedCharacterController.enabled)
                        CachedCharacterController.Move(new Vector3(xSpeed * _moveSpeed, fallSpeed, 0) * Time.deltaTime);
                }

                // Right input faces y 0, left faces y 180; no input keeps the current facing.
                if (xSpeed > 0)
                {
                    if (transform.rotation.eulerAngles.y > 0)

                        transform.eulerAngles = new Vector3(0, 0, 0);


                }
                else if (xSpeed < 0)
                {

                    if (transform.rotation.eulerAngles.y < 180)

                        transform.eulerAngles = new Vector3(0, 180, 0);

                }
            }
            else
            {
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    if (gameController.controllers[0].inputEnabled)
                    {
                        gameController.controllers[0].inputEnabled = false;
                    }
                }
            }
            if (IsGrounded)
            {
                if (Mathf.Abs(xSpeed) > 0)
                {
                    if (spineAimationPlayer.currentAnimationName != "Run")
                    {
                        spineAimationPlayer.Play(0, "Run", .75f, true);
                         
                    }
                    // Restarts the looping walk sound only if another clip is set or it has
                    // stopped.
                    if(CachedAudioSource.clip != walkSFX || !CachedAudioSource.isPlaying)
                        PlayAudio(walkSFX, true);
                }
                else
                {
                    if (spineAimationPlayer.currentAnimationName != "Idle")
                    {
                        // Land and Wake Up keep playing until currentAnimationTime passes 1; any
                        // other animation switches to Idle at once.
                        if(spineAimationPlayer.currentAnimationName == "Land" || spineAimationPlayer.currentAnimationName == "Wake Up")
                        {
                            if (spineAimationPlayer.currentAnimationTime > 1)
                                spineAimationPlayer.Play(0, "Idle", 1, true);
                        }
                        else
                            spineAimationPlayer.Play(0, "Idle", 1, true);
                        // Sound stops only once Idle starts, so Land and Wake Up keep theirs.
                        if (spineAimationPlayer.currentAnimationName == "Idle")
                            CachedAudioSource.Stop();
                    }
                    // Landing is checked only when idle on the ground, so a landing while moving
                    // plays Run instead; Land starts after the Idle choice above, so it takes over
                    // on the landing frame.
                    if (!wasGrounded && IsGrounded)
                    {
                        PlayAudio(landFX, true);
                        spineAimationPlayer.Play(0, "Land", 1, false);
                    }
                }

                if(removeControlWhenGrounded)
                {
                    canControl = false;
                    removeControlWhenGrounded = false;
                    // Without control the input is not read again, so the last direction is dropped.
                    xSpeed = 0;
                }
            }
            else if(fallSpeed < 0)
            {
                if (spineAimationPlayer.currentAnimationName != "Fall")
                    spineAimationPlayer.Play(0, "Fall", 1, true);
            }

            // Keeps the character on the z = 0 plane.
            CachedTransform.position = new Vector3(CachedTransform.position.x, CachedTransform.position.y, 0);
            // Stored for the landing check on the next frame.
            wasGrounded = IsGrounded;
        }

        void OnTriggerEnter(Collider collider)
        {
            if (collider.CompareTag("EnemySpawner"))
            {
                // The battle starts at once, while control is removed only once the player is
                // grounded.
                collider.GetComponent<PlataformerEnemySpawner>().StartBattle();
                removeControlWhenGrounded = true;
            }
            if (collider.CompareTag("Cup"))
            {
                CupTransporter cupTransporter = collider.gameObject.GetComponentInParent<CupTransporter>();
                // Without a CupTransporter or with an empty chunk list the player goes to a random
                // chunk from LevelChunksManager; otherwise to a random chunk from the transporter.
                if (cupTransporter == null || cupTransporter.chunks.Count <= 0)
                    StartCoroutine(MoveToChunkCoroutine());
                else
                    StartCoroutine(MoveToChunkCoroutine(cupTransporter.GetRandomChunk()));
            }
            if (collider.CompareTag("Tutorial"))
            {
                // Destroying the trigger makes the tutorial award and panel happen only once.
                collider.GetComponent<AwardMissingIngredients>().CheckAndAward();
                GameObject mojiMixTutorialPanel = GameObject.FindGameObjectWithTag("TutorialPanel");
                if (mojiMixTutorialPanel != null)
                        mojiMixTutorialPanel.GetComponent<MojiMixTutorialPanel>().HandleShow();
                Destroy(collider.gameObject);
            }
        }

        /// <summary>
        /// Moves Player to random level chunk
        /// </summary>
        /// <returns></returns>
        IEnumerator MoveToChunkCoroutine(LevelChunk levelChunk = null)
        {
            // Requires Camera.main with a GameCamera; the move happens between fade out and fade
            // in, and the camera snaps to its target before fading back.
            var camera = Camera.main.GetComponent<GameCamera>();
            camera.SetTransitionById("FADE");
            yield return camera.TransitionOutCoroutine();
            if (levelChunk == null)
            {
                GameObject.FindWithTag("LevelManager").GetComponent<LevelChunksManager>().MovePlayerToRandomChunk();
            }
            else
            {
                GameObject.FindWithTag("LevelManager").GetComponent<LevelChunksManager>().MovePlayerToChunk(levelChunk);
            }
            camera.MoveToTargetImmediate();
            yield return camera.TransitionInCoroutine();
        }

        #endregion

        void Jump()
        {
            if (IsGrounded)
            {
                jumpCount++;
                // Only grounded jumps happen, so there is no double jump; fallSpeed becomes
                // positive and Update moves the player upward.
                fallSpeed = jumpSpeed;
                // Lets the player rise through one-way platforms; Update turns collision back on
                // once falling over ground.
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("OneWayPlatform"), true);
                oneWayPlatformIgnored = true;

                spineAimationPlayer.Play(0, "Jump", 1, false);
                PlayAudio(jumpSFX);
            }
        }

        void Attack()
        {
            weapon.Attack();
        }


        #region Event Handlers
        void HandleOnBattleEnded(object sender, EventArgs e)
        {
            // Restores the control that the enemy spawner trigger removed.
            canControl = true;
        }
        #endregion

        #region Audio
        void PlayAudio(AudioClip audioClip, bool loop = false)
        {
            // Replaces the current clip, so jump, land and walk sounds cut each other off.
            CachedAudioSource.clip = audioClip;
            CachedAudioSource.loop = loop;
            CachedAudioSource.Play();
        }
        #endregion

        public void WakeUp()
        {
            // Snaps the player to one unit above the nearest hit below it that is not its own
            // transform, within 100 units.
            RaycastHit[] casts = Physics.RaycastAll(transform.position, Vector3.down, 100);
            // RaycastAll hits are not ordered, so they are sorted nearest first.
            Array.Sort(casts, (a, b) => a.distance.CompareTo(b.distance));
            foreach(RaycastHit hit in casts)
            {
                if (hit.transform == transform)
                    continue;
                transform.position = hit.point + Vector3.up;
                break;
            }

            // The wake-up animation starts 0.2 seconds later.
            StartCoroutine(DelayedWakeUpCoroutine());
        }

        public IEnumerator DelayedWakeUpCoroutine()
        {
            yield return new WaitForSeconds(.2f);

            spineAimationPlayer.Play(0, "Wake Up", 1, false);

        }
    }
}
