// Replacement for the DOTween tween library, which no package registry serves: only the members
// that src/ calls, written from those callers. A component of its own drives the tweens each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>
    /// OutQuad is the default.
    /// </summary>
    public enum Ease
    {
        OutQuad,
        OutBack,
        OutBounce
    }

    public static class DOTween
    {
        internal static readonly List<Tween> playing = new List<Tween>();
        private static GameObject driver;

        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour)
        {
            Drive();
        }

        internal static void Play(Tween tween)
        {
            Drive();
            playing.Add(tween);
        }

        private static void Drive()
        {
            if (driver == null || driver.destroyed)
            {
                playing.Clear();
                driver = new GameObject("[DOTween]");
                driver.AddComponent<TweenDriver>();
                UnityEngine.Object.DontDestroyOnLoad(driver);
            }
        }

        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            return new Tweener(getter, setter, endValue, duration);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        private class TweenDriver : MonoBehaviour
        {
            private void Update()
            {
                foreach (Tween tween in playing.ToArray())
                {
                    tween.elapsed += Time.deltaTime;
                    tween.Goto(tween.elapsed);
                    if (tween.elapsed >= tween.Total)
                        playing.Remove(tween);
                }
            }
        }
    }

    public abstract class Tween
    {
        internal float duration;
        internal float delay;
        internal float elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal bool relative;
        internal bool started;

        internal float Total => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        public Tween SetRelative()
        {
            relative = true;
            return this;
        }

        /// <summary>
        /// -1 loops forever.
        /// </summary>
        public Tween SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tween SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        /// <summary>
        /// Sets the values for a time on this tween's own clock; start values are taken at its start.
        /// </summary>
        internal void Goto(float time)
        {
            float t = time - delay;
            if (t < 0)
                return;
            if (!started)
            {
                started = true;
                Begin();
            }
            int loop = duration > 0 ? (int)(t / duration) : 0;
            float p = duration > 0 ? t / duration - loop : 1;
            if (loops >= 0 && loop >= loops)
            {
                loop = loops - 1;
                p = 1;
            }
            Apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - p : p);
        }

        internal abstract void Begin();

        internal abstract void Apply(float p);

        internal float Eased(float p)
        {
            switch (ease)
            {
                case Ease.OutBack:
                    p -= 1;
                    return 1 + 2.70158f * p * p * p + 1.70158f * p * p;
                case Ease.OutBounce:
                    float[] starts = { 0, 1.5f, 2.25f, 2.625f };
                    float[] lifts = { 0, 0.75f, 0.9375f, 0.984375f };
                    int i = p < 1 / 2.75f ? 0 : p < 2 / 2.75f ? 1 : p < 2.5f / 2.75f ? 2 : 3;
                    p -= starts[i] / 2.75f;
                    return 7.5625f * p * p + lifts[i];
                default:
                    return 1 - (1 - p) * (1 - p);
            }
        }
    }

    public class Tweener : Tween
    {
        private readonly Func<Vector3> getter;
        private readonly Action<Vector3> setter;
        private Vector3 start;
        private Vector3 end;

        internal Tweener(Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            DOTween.Play(this);
        }

        internal override void Begin()
        {
            start = getter();
            if (relative)
                end += start;
        }

        internal override void Apply(float p)
        {
            setter(start + (end - start) * Eased(p));
        }
    }

    /// <summary>
    /// Its tweens play on its time only, linearly.
    /// </summary>
    public class Sequence : Tween
    {
        private readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();

        internal Sequence()
        {
            DOTween.Play(this);
        }

        public Sequence Append(Tween tween)
        {
            return Insert(duration, tween);
        }

        public Sequence Join(Tween tween)
        {
            return Insert(items[items.Count - 1].at, tween);
        }

        public Sequence Insert(float atPosition, Tween tween)
        {
            DOTween.playing.Remove(tween);
            items.Add((atPosition, tween));
            duration = Math.Max(duration, atPosition + tween.Total);
            return this;
        }

        public float Duration()
        {
            return duration;
        }

        internal override void Begin()
        {
        }

        internal override void Apply(float p)
        {
            foreach (var (at, tween) in items)
            {
                if (p * duration >= at || tween.started)
                    tween.Goto(Math.Clamp(p * duration - at, 0, tween.Total));
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.position, x => target.position = x, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return Axis(() => target.position, x => target.position = x, 0, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(() => target.position, x => target.position = x, 1, endValue, duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.eulerAngles, x => target.rotation = Quaternion.Euler(x), endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Axis(() => target.localScale, x => target.localScale = x, 1, endValue, duration);
        }

        /// <summary>
        /// Tweens one axis only, leaving the others to whatever else moves them.
        /// </summary>
        private static Tweener Axis(Func<Vector3> getter, Action<Vector3> setter, int axis, float endValue, float duration)
        {
            return DOTween.To(getter, x =>
            {
                Vector3 value = getter();
                value[axis] = x[axis];
                setter(value);
            }, new Vector3(endValue, endValue, endValue), duration);
        }
    }
}
