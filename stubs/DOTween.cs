// Small working replacement for DOTween (DG.Tweening), written from the project's callers: tweens
// advance every frame in scaled or unscaled time with the eases used; Sequence, DOVirtual and the
// shortcut extensions the scripts call. The real package can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// Only these seven of DOTween's eases exist in this stub.
    /// </summary>
    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InBack }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, active = true, started, completed;
        internal GameObject link;
        internal TweenCallback onUpdate, onComplete;

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) Goto(duration);
            active = false;
        }

        /// <summary>
        /// Play does nothing in this stub, because tweens here run from creation and cannot be
        /// paused; DOTween's Play resumes a paused tween.
        /// </summary>
        public void Play() { }

        /// <summary>Puts the tween at time t (without delay) and completes it at the end.</summary>
        internal void Goto(float t)
        {
            if (completed) return;
            started = true;
            Apply(Math.Min(t, duration));
            onUpdate?.Invoke();
            if (t < duration) return;
            completed = true;
            onComplete?.Invoke();
        }

        internal abstract void Apply(float t);

        internal static float Eased(Ease ease, float p) => ease switch
        {
            Ease.Linear => p,
            Ease.InQuad => p * p,
            Ease.OutQuad => p * (2 - p),
            Ease.InOutQuad => p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p),
            Ease.InCubic => p * p * p,
            Ease.OutCubic => 1 - (1 - p) * (1 - p) * (1 - p),
            _ => p * p * (2.70158f * p - 1.70158f),
        };
    }

    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply, from;

        internal override void Apply(float t)
        {
            startup?.Invoke();
            startup = null;
            apply(Eased(ease, duration > 0 ? t / duration : 1f));
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween tween)> _items = new();
        private readonly List<(float at, TweenCallback callback, bool[] fired)> _callbacks = new();
        private float _lastStart;

        public Sequence Append(Tween t) { _lastStart = duration; return Insert(duration, t); }
        public Sequence Join(Tween t) => Insert(_lastStart, t);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { _callbacks.Add((duration, callback, new bool[1])); return this; }

        private Sequence Insert(float at, Tween t)
        {
            DOTween.Active.Remove(t);
            _items.Add((at, t));
            duration = Math.Max(duration, at + t.delay + t.duration);
            return this;
        }

        internal override void Apply(float t)
        {
            foreach (var (at, tween) in _items)
                if (t >= at + tween.delay && tween.active) tween.Goto(t - at - tween.delay);
            foreach (var (at, callback, fired) in _callbacks)
                if (t >= at && !fired[0]) { fired[0] = true; callback(); }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Active = new();

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T t) where T : Tween { Active.Add(t); return t; }

        internal static void KillAll() => Active.Clear();

        internal static void Step(float scaledDelta, float unscaledDelta)
        {
            foreach (var t in Active.ToList())
            {
                bool targetGone = t.target is UnityEngine.Object o && o == null;
                if (!t.active || targetGone || (t.link is not null && t.link == null)) { Active.Remove(t); continue; }
                t.elapsed += t.unscaled ? unscaledDelta : scaledDelta;
                if (t.elapsed >= t.delay) Host.Guard(() => t.Goto(t.elapsed - t.delay));
                if (t.completed) Active.Remove(t);
            }
        }

        internal static Tweener To(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            float start = 0;
            bool fixedStart = false;
            return Add(new Tweener
            {
                target = target, duration = duration,
                startup = () => { if (!fixedStart) start = get(); },
                apply = p => set(start + (end - start) * p),
                from = f => { start = f; fixedStart = true; set(f); },
            });
        }

        internal static Tweener To(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            Vector3 start = default;
            return Add(new Tweener { target = target, duration = duration, startup = () => start = get(), apply = p => set(Vector3.LerpUnclamped(start, end, p)) });
        }

        internal static Tweener To(object target, Func<Color> get, Action<Color> set, Color end, float duration)
        {
            Color start = default;
            return Add(new Tweener
            {
                target = target, duration = duration, startup = () => start = get(),
                apply = p => set(new Color(start.r + (end.r - start.r) * p, start.g + (end.g - start.g) * p, start.b + (end.b - start.b) * p, start.a + (end.a - start.a) * p)),
            });
        }
    }

    public static class DOVirtual
    {
        public static Tween Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) =>
            DOTween.To(null, () => from, v => onVirtualUpdate(v), to, duration);

        public static Tween Vector3(Vector3 from, Vector3 to, float duration, TweenCallback<Vector3> onVirtualUpdate) =>
            DOTween.To(null, () => from, v => onVirtualUpdate(v), to, duration);

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = DOTween.To(null, () => 0f, _ => { }, 0f, 0f);
            t.delay = delay;
            t.unscaled = ignoreTimeScale;
            t.onComplete = callback;
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.link = gameObject; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        /// <summary>
        /// Only the float overload of DOTween.To sets from. In this stub, From works on float
        /// tweens alone and throws on Vector3 or Color tweeners; DOTween supports From on those as
        /// well.
        /// </summary>
        public static T From<T>(this T t, float fromValue) where T : Tweener { t.from(fromValue); return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) => DOTween.To(g, () => g.alpha, a => g.alpha = a, endValue, duration);

        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            DOTween.To(g, () => g.color.a, a => g.color = new Color(g.color.r, g.color.g, g.color.b, a), endValue, duration);

        public static Tweener DOColor(this Graphic g, Color endValue, float duration) => DOTween.To(g, () => g.color, c => g.color = c, endValue, duration);
        public static Tweener DOFillAmount(this Image i, float endValue, float duration) => DOTween.To(i, () => i.fillAmount, f => i.fillAmount = f, endValue, duration);
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) => DOTween.To(t, () => t.position, p => t.position = p, endValue, duration);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => DOTween.To(t, () => t.localScale, s => t.localScale = s, endValue, duration);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration) =>
            DOTween.To(t, () => t.anchoredPosition.y, y => t.anchoredPosition = new Vector2(t.anchoredPosition.x, y), endValue, duration);

        public static int DOKill(this Component target, bool complete = false)
        {
            var tweens = DOTween.Active.Where(t => ReferenceEquals(t.target, target)).ToList();
            foreach (var t in tweens) { t.Kill(complete); DOTween.Active.Remove(t); }
            return tweens.Count;
        }
    }
}

namespace DG.Tweening.Core { internal static class NamespaceAnchor { } }
namespace DG.Tweening.Plugins.Options { internal static class NamespaceAnchor { } }
