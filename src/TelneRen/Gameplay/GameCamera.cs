/*
 * Moves the camera after a target through an interpolator each LateUpdate, adding fixed offsets
 * and an optional decaying shake, and sends image rendering through the selected
 * CameraTransitionBase. Transitions are found among this object's children and chosen by id, and
 * the transition coroutines set a flag that IsTransitioning reports.
 */
using System.Collections;
using TelneRen.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace TelneRen.Gameplay
{
    public class GameCamera : OptimizedGameObject
    {

        public Transform target;
        public float followSpeed;

        public Vector2 offset;
        public float zDistance;

        private Vector3SDInterpolator positionInterpolator;
        public CameraTransitionBase cameraTransition;

        private bool shake = false;
        private Vector3 tempPosition;
        private float shakeStrength;
        private Coroutine shakeCoroutine;

        private bool transitioning;

        /// <summary>
        /// Built on first access from child CameraTransitionBase components keyed by transitionId;
        /// Add throws if two share an id or an id is null, and children added later are not picked
        /// up.
        /// </summary>
        private Dictionary<string, CameraTransitionBase> _transitionDict;

        public Dictionary<string, CameraTransitionBase> TransitionDict
        {
            get
            {
                if (_transitionDict == null)
                {
                    _transitionDict = new Dictionary<string, CameraTransitionBase>();

                    var cameraTransitions = transform.GetComponentsInChildren<CameraTransitionBase>();

                    for (int i = 0; i < cameraTransitions.Length; i++)
                    {
                        _transitionDict.Add(cameraTransitions[i].transitionId, cameraTransitions[i]);
                    }
                }

                return _transitionDict;
            }
        }

        /// <summary>
        /// Creates the interpolator lazily so it exists even if read before Awake; followSpeed is
        /// read only when an interpolator is constructed.
        /// </summary>
        public Vector3SDInterpolator PositionInterpolator
        {
            get
            {
                if (positionInterpolator == null)
                {
                    positionInterpolator = new Vector3SDInterpolator(followSpeed);
                }

                return positionInterpolator;
            }

            set => positionInterpolator = value;
        }

        void Awake()
        {
            PositionInterpolator = new Vector3SDInterpolator(followSpeed);
            PositionInterpolator.instantValue = transform.position;
        }

        void LateUpdate()
        {
            if (target != null)
            {
                // Transforming the zero point gives the target's world position; its height is
                // clamped to 3.5..63, so a target at y = 80 is followed at y = 63.
                var newTargetPosition = target.TransformPoint(Vector3.forward * 0);
                newTargetPosition.y = Mathf.Clamp(newTargetPosition.y, 3.5f, 63f);

                PositionInterpolator.targetValue = newTargetPosition;
            }
            // Offsets are added after smoothing, so they apply without lag: a value of (5, 10, 0)
            // with zDistance 10 and offset (1, 2) gives (6, 12, -10).
            tempPosition = PositionInterpolator.value;
            tempPosition += new Vector3(0, 0, -zDistance);
            tempPosition += new Vector3(offset.x, offset.y, 0);

            if (shake)
            {
                tempPosition += Random.insideUnitSphere * shakeStrength;
            }

            CachedTransform.position = tempPosition;
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (cameraTransition != null)
                cameraTransition.OnRenderImage(source, destination);
            else
                Graphics.Blit(source, destination);
        }

        /// <summary>
        /// Needs a non-null target; LateUpdate adds zDistance and offset again on its next run.
        /// </summary>
        public void MoveToTargetImmediate()
        {
            PositionInterpolator.instantValue = target.TransformPoint(Vector3.forward * 0);
            CachedTransform.position = PositionInterpolator.value;
        }

        /// <summary>
        /// A new call stops any running shake, so shakes do not stack and the new one starts at
        /// full strength.
        /// </summary>
        public void Shake(float strength, float duration)
        {
            if (shakeCoroutine != null)
            {
                StopCoroutine(shakeCoroutine);
            }

            shakeCoroutine = StartCoroutine(ShakeCoroutine(strength, duration));
        }

        public bool IsTransitioning()
        {
            return transitioning;
        }

        /// <summary>
        /// Yield this to wait for the transition; with none set it ends at once and leaves
        /// transitioning false.
        /// </summary>
        public IEnumerator TransitionOutCoroutine()
        {
            if (cameraTransition != null)
            {
                transitioning = true;
                yield return cameraTransition.TransitionOut();
            }
            transitioning = false;

        }

        public IEnumerator TransitionInCoroutine()
        {
            if (cameraTransition != null)
            {
                transitioning = true;
                yield return cameraTransition.TransitionIn();
            }
            transitioning = false;

        }

        IEnumerator ShakeCoroutine(float strength, float duration)
        {
            var timer = duration;

            shake = true;

            // Strength falls linearly over scaled time: strength 2 over 1 s is 1 at the halfway
            // point.
            while (timer >= 0)
            {
                shakeStrength = strength * (timer / duration);
                timer -= Time.deltaTime;
                yield return null;
            }

            shake = false;
        }

        public void SetTransitionById(string id)
        {
            if (TransitionDict.ContainsKey(id))
            {
                cameraTransition = TransitionDict[id];
            }
            else
            {
                Debug.LogWarning("Transition id not found: " + id);
            }
        }
    }
}
