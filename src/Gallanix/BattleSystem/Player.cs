/*
 * Adds sounds and a crying shake to Character. CryingShakeEffect runs a coroutine that moves the
 * local position every frame for shakeDuration seconds, then puts it back.
 */
using System.Collections;
using UnityEngine;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// The player's side of the battle.
    /// </summary>
    public class Player : Character
    {
        public AudioClip evadeSFX;
        public AudioClip crySFX;
        public float shakeStrength = 10f;
        public float shakeDuration = 0.5f;

        /// <summary>
        /// Shakes the player in place while it cries.
        /// </summary>
        public void CryingShakeEffect()
        {
            StartCoroutine(ShakeCoroutine());
        }

        private IEnumerator ShakeCoroutine()
        {
            Vector3 restPosition = CachedTransform.localPosition;

            for (float t = 0; t < shakeDuration; t += Time.deltaTime)
            {
                // Each offset is a random point inside a circle of radius shakeStrength (10 by
                // default), on x and y only, around the position the shake started from.
                CachedTransform.localPosition = restPosition + (Vector3)Random.insideUnitCircle * shakeStrength;
                yield return null;
            }

            CachedTransform.localPosition = restPosition;
        }
    }
}
