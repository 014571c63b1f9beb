using System;
using System.Collections;
using UnityEngine;

namespace TelneRen.Tweening
{
    public static class TweenUtils
    {
        /// <summary>
        /// A coroutine that waits delay seconds, then eases a value from from to to over duration,
        /// passing each value to onUpdate, and calls onComplete at the end.
        /// </summary>
        public static IEnumerator TweenFloat(float from, float to, float duration, float delay, EaseType easeType, Action<float> onUpdate, Action onComplete)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                onUpdate(Mathf.LerpUnclamped(from, to, Ease(easeType, t / duration)));
                yield return null;
            }

            onUpdate(to);

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private static float Ease(EaseType easeType, float t)
        {
            return easeType == EaseType.CubicOut ? 1f - Mathf.Pow(1f - t, 3f) : t;
        }
    }
}
