/*
 * Scales a RectTransform up while the pointer is held on an interactable Selectable and back down
 * on release. Each press or release stops the running tween and starts a new one from the current
 * scale, so a quick tap reverses smoothly instead of jumping. OnEnable resets the scale to from,
 * and with no Selectable on this object nothing happens.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TelneRen.UI
{
    public class ButtonScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public RectTransform targetTransform;
        public float duration = 0.125f;
        public Vector3 from = Vector3.one;
        public Vector3 to = Vector3.one * 1.125f;

        void Awake()
        {
            if (targetTransform == null)
            {
                targetTransform = GetComponent<RectTransform>();
            }
        }

        void OnEnable()
        {
            targetTransform.localScale = from;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Selectable selectable = GetComponent<Selectable>();
            if (selectable != null && selectable.interactable)
            {
                StopAllCoroutines();
                StartCoroutine(ScaleTo(to, duration));
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Selectable selectable = GetComponent<Selectable>();
            if (selectable != null && selectable.interactable)
            {
                StopAllCoroutines();
                StartCoroutine(ScaleTo(from, duration));
            }
        }

        IEnumerator ScaleTo(Vector3 scale, float duration)
        {
            Vector3 startScale = targetTransform.localScale;
            // SmoothStep eases both ends; with duration 0.125, t = 0.0625 gives the halfway scale,
            // and unscaled time keeps the tween running while the game is paused.
            for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
            {
                targetTransform.localScale = Vector3.Lerp(startScale, scale, Mathf.SmoothStep(0.0f, 1.0f, t / duration));
                yield return null;
            }

            targetTransform.localScale = scale;
        }
    }
}
