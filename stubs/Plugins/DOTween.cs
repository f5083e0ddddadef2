// Stand-in for the DOTween plug-in: a small replacement, not DOTween.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero and INTERNAL_Custom have no formula
    /// here, so Easing.Evaluate gives them plain linear progress, unlike DOTween, where the flash
    /// eases oscillate.
    /// </summary>
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash,
        INTERNAL_Zero, INTERNAL_Custom
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    /// <summary>A running tween: advanced once a frame by the engine loop until it ends or is killed.</summary>
    public abstract class Tween
    {
        private static readonly List<Tween> active = new List<Tween>();

        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal readonly Transform target;
        private readonly float duration;
        private float elapsed;
        private int loop;
        private bool started;
        internal bool killed;

        static Tween()
        {
            Engine.AfterUpdate += UpdateAll;
            Engine.Resetting += () => active.Clear();
        }

        protected Tween(Transform target, float duration)
        {
            this.target = target;
            this.duration = duration;
            active.Add(this);
        }

        /// <summary>Captures the start value (on the tween's first update, as DOTween does).</summary>
        protected abstract void Begin();

        /// <summary>Sets the target at eased progress e of loop number cycle (Incremental loops build on each other).</summary>
        protected abstract void Apply(float e, int cycle);

        private static void UpdateAll()
        {
            foreach (Tween t in active.ToArray())
            {
                if (t.killed) continue;
                if (t.target == null) { t.Remove(); continue; }
                t.Step(Time.deltaTime);
            }
        }

        private void Step(float dt)
        {
            if (!started) { started = true; Begin(); }
            elapsed += dt;
            if (duration <= 0f) { Complete(); return; }
            while (elapsed >= duration)
            {
                if (loops >= 0 && loop >= Math.Max(loops, 1) - 1) { Complete(); return; }
                elapsed -= duration;
                loop++;
            }
            Evaluate(elapsed / duration);
        }

        private void Evaluate(float p)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
            Apply(Easing.Evaluate(ease, p), loopType == LoopType.Incremental ? loop : 0);
        }

        /// <summary>Sets the end of the last loop (of the current one when looping forever) and stops.</summary>
        private void Complete()
        {
            if (loops >= 0) loop = Math.Max(loops, 1) - 1;
            Evaluate(1f);
            Remove();
        }

        internal void Stop(bool complete)
        {
            if (killed) return;
            if (complete && target != null)
            {
                if (!started) { started = true; Begin(); }
                Complete();
            }
            else Remove();
        }

        private void Remove()
        {
            killed = true;
            active.Remove(this);
        }
    }

    public abstract class Tweener : Tween
    {
        protected Tweener(Transform target, float duration) : base(target, duration) { }
    }

    internal sealed class MoveXTweener : Tweener
    {
        private readonly float end;
        private readonly bool snapping;
        private float start;

        public MoveXTweener(Transform target, float end, float duration, bool snapping) : base(target, duration)
        {
            this.end = end;
            this.snapping = snapping;
        }

        protected override void Begin() { start = target.position.x; }

        protected override void Apply(float e, int cycle)
        {
            float x = start + (end - start) * (cycle + e);
            if (snapping) x = Mathf.Round(x);
            Vector3 p = target.position;
            target.position = new Vector3(x, p.y, p.z);
        }
    }

    internal sealed class RotateTweener : Tweener
    {
        private readonly Vector3 end;
        private readonly RotateMode mode;
        private Quaternion startRotation;
        private Vector3 startEuler;
        private Vector3 change;

        public RotateTweener(Transform target, Vector3 end, float duration, RotateMode mode) : base(target, duration)
        {
            this.end = end;
            this.mode = mode;
        }

        protected override void Begin()
        {
            startRotation = target.rotation;
            startEuler = startRotation.eulerAngles;
            if (mode == RotateMode.Fast)
                change = new Vector3(Mathf.DeltaAngle(startEuler.x, end.x), Mathf.DeltaAngle(startEuler.y, end.y), Mathf.DeltaAngle(startEuler.z, end.z));
            else if (mode == RotateMode.FastBeyond360) change = end - startEuler;
            else change = end;
        }

        protected override void Apply(float e, int cycle)
        {
            Vector3 angles = change * (cycle + e);
            if (mode == RotateMode.WorldAxisAdd) target.rotation = Quaternion.Euler(angles) * startRotation;
            else if (mode == RotateMode.LocalAxisAdd) target.rotation = startRotation * Quaternion.Euler(angles);
            else target.rotation = Quaternion.Euler(startEuler + angles);
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// Both shortcuts return a plain Tweener, while DOTween returns a TweenerCore typed by
        /// value and options, so the concrete tweener class is not reachable through the return
        /// value.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new RotateTweener(target, endValue, duration, mode);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new MoveXTweener(target, endValue, duration, snapping);
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Only the one-argument form exists; DOTween also has SetEase overloads taking an
        /// overshoot, an amplitude and period, or an AnimationCurve, so the Back and Elastic eases
        /// here always use their fixed constants.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>
        /// Only this two-argument form exists; DOTween also offers SetLoops(loops) on its own,
        /// which uses Restart.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { t.Stop(complete); }
    }

    /// <summary>Robert Penner's easing equations on progress t in [0, 1].</summary>
    internal static class Easing
    {
        private const float Pi = (float)Math.PI;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Unset: return Evaluate(Ease.OutQuad, t);
                case Ease.InSine: return 1f - Mathf.Cos(t * Pi / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Pi / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Pi * t) - 1f) / 2f;
                case Ease.InQuad: return In(t, 2);
                case Ease.OutQuad: return Out(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case Ease.OutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t)) + 1f) / 2f;
                case Ease.InElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * 2f * Pi / 3f);
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return Mathf.Pow(2f, -10f * t) * Mathf.Sin((10f * t - 0.75f) * 2f * Pi / 3f) + 1f;
                case Ease.InOutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    float s = Mathf.Sin((20f * t - 11.125f) * 2f * Pi / 4.5f);
                    return t < 0.5f ? -Mathf.Pow(2f, 20f * t - 10f) * s / 2f : Mathf.Pow(2f, -20f * t + 10f) * s / 2f + 1f;
                case Ease.InBack: return 2.70158f * t * t * t - 1.70158f * t * t;
                case Ease.OutBack: return 1f + 2.70158f * Mathf.Pow(t - 1f, 3f) + 1.70158f * Mathf.Pow(t - 1f, 2f);
                case Ease.InOutBack:
                    const float c = 1.70158f * 1.525f;
                    return t < 0.5f
                        ? 4f * t * t * ((c + 1f) * 2f * t - c) / 2f
                        : ((2f * t - 2f) * (2f * t - 2f) * ((c + 1f) * (2f * t - 2f) + c) + 2f) / 2f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return t;
            }
        }

        private static float In(float t, int n) { return Mathf.Pow(t, n); }
        private static float Out(float t, int n) { return 1f - Mathf.Pow(1f - t, n); }
        private static float InOut(float t, int n) { return t < 0.5f ? Mathf.Pow(2f, n - 1) * Mathf.Pow(t, n) : 1f - Mathf.Pow(2f - 2f * t, n) / 2f; }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
