using System;
using System.Collections;
using TelneRen.Extensions;
using TelneRen.Utils;
using UnityEngine;

namespace TelneRen.UI
{
    /// <summary>
    /// Panel base.
    /// </summary>
    /// <remarks>
    /// Override <see cref="Init"/> for initial settings (called at Awake) and <see cref="UpdateInfo"/> for updates performed when calling <see cref="Show"/>.
    /// Please consider, it has dependency to CanvasGroup component and you can get it from <see cref="CachedCanvasGroup"/> property.
    /// </remarks>
    [RequireComponent(typeof(CanvasGroup))]
    public class PanelBase : OptimizedGameObject
    {
        /// <summary>
        /// Show called action.
        /// This callback is executed on called the start value of the display method of panel.
        /// </summary>
        public Action OnShowStarted;
        /// <summary>
        /// Show ended action.
        /// This callback is executed on end of the activation method's process of panel.
        /// </summary>
        public Action OnShowEnded;

        /// <summary>
        /// Hide called action.
        /// This callback is executed on called the start value of the hide method of panel.
        /// </summary>
        public Action OnHideStarted;
        /// <summary>
        /// Hide ended action.
        /// This callback is executed on end of the hide method's process of panel.
        /// </summary>
        public Action OnHideEnded;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PanelBase"/> starts hidden.
        /// </summary>
        /// <value><c>true</c> if starts hidden; otherwise, <c>false</c>.</value>
        public bool startsHidden;

        private CanvasGroup _cachedCanvasGroup;

        /// <summary>
        /// Set only in Awake from startsHidden. It decides whether the initial state is a Show or a
        /// Hide.
        /// </summary>
        protected bool visible;
        private Coroutine showCoroutine;
        private Coroutine hideCoroutine;
        private Coroutine animationCoroutine;

        /// <summary>
        /// False while Init runs. A non-animated Show or Hide called from Init therefore raises no
        /// Ended callback.
        /// </summary>
        private bool actionsEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PanelBase"/> deactivates on hide.
        /// </summary>
        /// <value><c>true</c> if deactivate on hide; otherwise, <c>false</c>.</value>   
        public bool deactivateOnHide = true;  // Default onhide deactivate.

        /// <summary>
        /// Gets the cached CanvasGroup. You can access without caching.
        /// </summary>
        public CanvasGroup CachedCanvasGroup
        {
            get
            {
                if (_cachedCanvasGroup == null)
                {
                    _cachedCanvasGroup = GetComponent<CanvasGroup>();
                }

                return _cachedCanvasGroup;
            }
        }

        private void Awake()
        {
            visible = !startsHidden;
            Init();

            // The initial Show or Hide runs after the first frame has rendered, so other scripts
            // can subscribe to callbacks first. It still raises the Started callback.
            StartCoroutine(AwakeAfterEndOfFrame());

            actionsEnabled = true;
        }

        /// <summary>
        /// Show panel.
        /// </summary>
        /// <param name="animate">If set to <c>true</c> animate.</param>
        public void Show(bool animate = true)
        {
            // Children are re-enabled and the CanvasGroup made visible before UpdateInfo, so
            // UpdateInfo sees active children.
            if (deactivateOnHide) Activate();
            UpdateInfo();
            // Stops a running show or hide and its animation. The stopped coroutine never raises its
            // Ended callback.
            StopCoroutines();
            showCoroutine = StartCoroutine(ShowCoroutine(animate));
        }

        private IEnumerator ShowCoroutine(bool animate)
        {
            OnShowStarted.SafeInvoke();

            if (animate)
            {
                yield return animationCoroutine = StartCoroutine(ShowAnimation());
            }
            else
            {
                ShowImmediate();
            }

            if (actionsEnabled)
            {
                OnShowEnded.SafeInvoke();
            }
        }

        /// <summary>
        /// Hide panel.
        /// </summary>
        /// <param name="animate">If set to <c>true</c> animate.</param>
        public void Hide(bool animate = true)
        {
            StopCoroutines();
            hideCoroutine = StartCoroutine(HideCoroutine(animate));
        }

        private IEnumerator HideCoroutine(bool animate)
        {
            OnHideStarted.SafeInvoke();

            if (animate)
            {
                yield return animationCoroutine = StartCoroutine(HideAnimation());
            }
            else
            {
                HideImmediate();
            }

            if (actionsEnabled)
            {
                OnHideEnded.SafeInvoke();
            }
         
            // Deactivation comes after OnHideEnded, so listeners still see the children active. If
            // deactivateOnHide is false, hiding is left to HideImmediate or HideAnimation.
            if (deactivateOnHide)
                Deactivate();
        }

        protected virtual void ShowImmediate()
        {
        }

        protected virtual void HideImmediate()
        {
        }

        /// <summary>
        /// By default this waits one frame, so an animated show finishes a frame later.
        /// </summary>
        protected virtual IEnumerator ShowAnimation()
        {
            yield return null;
        }

        protected virtual IEnumerator HideAnimation()
        {
            yield return null;
        }

        /// <summary>
        /// Init this panel, called at Awake.
        /// For initial settings.
        /// </summary>
        protected virtual void Init()
        {
        }

        /// <summary>
        /// Update info, called from <see cref="Show"/> before the show animation starts.
        /// </summary>
        protected virtual void UpdateInfo()
        {
        }

        private void StopCoroutines()
        {
            if (showCoroutine != null)
            {
                StopCoroutine(showCoroutine);
            }

            if (hideCoroutine != null)
            {
                StopCoroutine(hideCoroutine);
            }

            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
            }
        }

        /// <summary>
        /// Only direct children are toggled. The panel's own GameObject stays active so its
        /// coroutines can still start and run.
        /// </summary>
        private void Deactivate()
        {
            CachedCanvasGroup.alpha = 0;
            CachedCanvasGroup.interactable = false;
            CachedCanvasGroup.blocksRaycasts = false;

            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        }

        private void Activate()
        {
            CachedCanvasGroup.alpha = 1;
            CachedCanvasGroup.interactable = true;
            CachedCanvasGroup.blocksRaycasts = true;

            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }
        }

        private IEnumerator AwakeAfterEndOfFrame()
        {
            yield return new WaitForEndOfFrame();

            if (visible)
            {
                Show(false);
            }
            else
            {
                Hide(false);
            }
        }
    }
}
