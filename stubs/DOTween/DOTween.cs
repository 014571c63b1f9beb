// Stand-in for DOTween (DG.Tweening): tweens really interpolate on the engine's frame loop, in
// scaled time, with the eases, From, delays, loops and Kill(target) that the game uses.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InSine,
        InOutSine,
        OutQuad,
        OutExpo,
        InOutExpo,
        OutElastic,
        OutBack,
        OutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        Fast,
        WorldAxisAdd
    }

    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool started, killed;

        internal abstract void Begin();
        internal abstract void Apply(float position);

        /// <summary>Advances the tween; false once it has completed.</summary>
        internal bool Update(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed < delay) return true;
            if (!started)
            {
                started = true;
                Begin();
            }
            float local = elapsed - delay;
            if (loops >= 0 && (duration <= 0f || local >= duration * Math.Max(1, loops)))
            {
                bool backwards = loopType == LoopType.Yoyo && Math.Max(1, loops) % 2 == 0;
                Apply(Evaluate(backwards ? 0f : 1f));
                return false;
            }
            int loop = (int)(local / duration);
            float fraction = (local - loop * duration) / duration;
            Apply(Evaluate(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - fraction : fraction));
            return true;
        }

        private float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
                case Ease.OutBack:
                    return 1f + 2.70158f * Mathf.Pow(t - 1f, 3f) + 1.70158f * Mathf.Pow(t - 1f, 2f);
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public class Tweener : Tween
    {
        internal override void Begin() { }
        internal override void Apply(float position) { }
        internal virtual void MakeFrom() { }
    }

    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private T startValue, endValue;
        private bool isFrom;
        internal Action onBegin;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Begin()
        {
            onBegin?.Invoke();
            if (!isFrom) startValue = getter();
        }

        internal override void Apply(float position) => setter(lerp(startValue, endValue, position));

        /// <summary>The end value becomes the start, applied at once, and the tween returns to the current value.</summary>
        internal override void MakeFrom()
        {
            isFrom = true;
            startValue = endValue;
            endValue = getter();
            setter(startValue);
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            EngineHost.Tick += (scaled, unscaled) => Update(scaled);
            EngineHost.Cleared += () => tweens.Clear();
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tween tween in tweens.ToArray())
            {
                bool targetGone = tween.target is UnityEngine.Object o && o == null;
                if (tween.killed || targetGone || !tween.Update(deltaTime))
                {
                    tween.killed = true;
                    tweens.Remove(tween);
                }
            }
        }

        internal static Tweener Add<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Action onBegin = null)
        {
            var tween = new TweenerCore<T>(getter, setter, endValue, duration, lerp) { target = target, onBegin = onBegin };
            tweens.Add(tween);
            return tween;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Add(null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Add(null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);

        /// <summary>Kills the tweens of target where they are; returns how many.</summary>
        public static int Kill(object target)
        {
            int count = 0;
            foreach (Tween tween in tweens.ToArray())
            {
                if (tween.killed || !Equals(tween.target, target)) continue;
                tween.killed = true;
                tweens.Remove(tween);
                count++;
            }
            return count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static Tweener From(this Tweener t) { t.MakeFrom(); return t; }
    }

    public static class ShortcutExtensions
    {
        private static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Add(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Add(target, () => target.localPosition.x, x => target.localPosition = new Vector3(snapping ? Mathf.RoundToInt(x) : x, target.localPosition.y, target.localPosition.z), endValue, duration, (a, b, t) => a + (b - a) * t);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Add(target, () => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, snapping ? Mathf.RoundToInt(y) : y, target.localPosition.z), endValue, duration, (a, b, t) => a + (b - a) * t);

        /// <summary>
        /// The mode argument is ignored in this stub, which always lerps each local Euler angle the
        /// short way round, unlike DOTween, which rotates as the given mode says.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.Add(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, LerpAngles);

        /// <summary>WorldAxisAdd turns by endValue around the world axes from the rotation the tween starts at.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.Fast)
                return DOTween.Add(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, LerpAngles);
            Quaternion start = Quaternion.identity;
            return DOTween.Add(target, () => Vector3.zero, v => target.rotation = Quaternion.Euler(v) * start, endValue, duration, Lerp, () => start = target.rotation);
        }

        /// <summary>Goes the short way round on each axis.</summary>
        private static Vector3 LerpAngles(Vector3 a, Vector3 b, float t) =>
            new Vector3(LerpAngle(a.x, b.x, t), LerpAngle(a.y, b.y, t), LerpAngle(a.z, b.z, t));

        private static float LerpAngle(float a, float b, float t)
        {
            float delta = Mathf.Repeat(b - a, 360f);
            if (delta > 180f) delta -= 360f;
            return a + delta * t;
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Add(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, snapping ? Mathf.RoundToInt(y) : y), endValue, duration, (a, b, t) => a + (b - a) * t);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.Add(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration, (a, b, t) => a + (b - a) * t);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Add(target, () => target.alpha, a => target.alpha = a, endValue, duration, (a, b, t) => a + (b - a) * t);
    }
}
