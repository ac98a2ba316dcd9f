// Stand-in for DOTween: float tweens moved each frame by a runner on a hidden GameObject.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad }

    public abstract class Tween
    {
        internal object target;
        internal float delay, duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool playing = true, active = true;
        internal TweenCallback onUpdate, onComplete;

        internal abstract void Apply(float t);
        internal abstract void Begin();

        internal void Advance(float dt)
        {
            if (!active || !playing) return;
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0) return;
                dt = -delay;
                delay = 0;
            }
            if (elapsed == 0) Begin();
            elapsed += dt;
            float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
            Apply(ease == Ease.OutQuad ? t * (2 - t) : t);
            onUpdate?.Invoke();
            if (t >= 1) Finish();
        }

        void Finish()
        {
            active = false;
            onComplete?.Invoke();
        }

        internal void Stop(bool complete)
        {
            if (!active) return;
            if (complete)
            {
                if (elapsed == 0) Begin();
                Apply(1);
                Finish();
            }
            active = false;
        }
    }

    public class Tweener : Tween
    {
        readonly DOGetter<float> getter;
        readonly DOSetter<float> setter;
        readonly float end;
        float start;

        internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float end, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
        }

        internal override void Begin() { start = getter(); }
        internal override void Apply(float t) { setter(start + (end - start) * t); }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static Runner runner;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new Tweener(getter, setter, endValue, duration));
        }

        internal static Tweener Add(Tweener tween)
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideAndDontSave };
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            tweens.Add(tween);
            return tween;
        }

        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && Equals(t.target, target)) { t.Stop(complete); n++; }
            return n;
        }

        class Runner : MonoBehaviour
        {
            void Update()
            {
                foreach (var t in tweens.ToArray())
                {
                    if (t.active && t.target is Object o && o == null) t.active = false;
                    t.Advance(Time.deltaTime);
                }
                tweens.RemoveAll(t => !t.active);
            }
        }
    }

    public static class TweenExtensions
    {
        // Callers kill a tween field that may not have been set yet.
        public static void Kill(this Tween t, bool complete = false) { if (t != null) t.Stop(complete); }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            var tween = new Tweener(() => target.alpha, x => target.alpha = x, endValue, duration) { target = target };
            return DOTween.Add(tween);
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}

namespace DG.Tweening.Plugins.Options
{
    // Only imported by the app; nothing of it is called.
    public struct FloatOptions { }
}
