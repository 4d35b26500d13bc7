// Stand-in for DOTween: tweens, sequences and the step that advances them each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Unset, Linear, OutQuad, InCubic, InOutQuart, InBack, OutBack }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        internal static T Add<T>(T t) where T : Tween { tweens.Add(t); return t; }

        /// <summary>Called by the engine loop once a frame.</summary>
        public static void Step(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.Kill(); continue; }
                if (t.playing) t.Advance(t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
            }
        }

        public static int KillAll()
        {
            Tween[] all = tweens.ToArray();
            foreach (Tween t in all) t.Kill();
            return all.Length;
        }

        public static int Kill(object targetOrId)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
                if (t.active && Equals(t.target, targetOrId)) { t.Kill(); n++; }
            return n;
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Add(new ValueTween<float>(getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e));

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Add(new ValueTween<Vector3>(getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e));

        internal static Tweener To<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            var t = Add(new ValueTween<T>(getter, setter, endValue, duration, lerp));
            t.target = target;
            return t;
        }

        internal static float Evaluate(Tween t, float x)
        {
            if (t.curve != null) return t.curve.Evaluate(x);
            float s = t.overshoot;
            switch (t.ease)
            {
                case Ease.Linear: return x;
                case Ease.InCubic: return x * x * x;
                case Ease.InOutQuart: return x < 0.5f ? 8 * x * x * x * x : 1 - 8 * (float)Math.Pow(1 - x, 4);
                case Ease.InBack: return x * x * ((s + 1) * x - s);
                case Ease.OutBack: x -= 1; return x * x * ((s + 1) * x + s) + 1;
                default: return 1 - (1 - x) * (1 - x); // OutQuad, DOTween's default
            }
        }
    }

    /// <summary>A running animation. Time runs after the delay through each loop of <c>duration</c>.</summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, delayLeft, loopPos;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal bool active = true, playing = true, started, complete, isIndependentUpdate, autoKill = true;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal AnimationCurve curve;
        internal Sequence parent;
        internal TweenCallback onComplete, onUpdate;

        /// <summary>Start values are read the first time the tween runs, after its delay.</summary>
        internal abstract void Startup();
        /// <summary>Shows the state at <paramref name="pos"/> seconds into the current loop.</summary>
        internal abstract void Render(float pos);
        /// <summary>Returns to the state before the first loop (for a restart).</summary>
        internal void Rewind() { loopPos = 0; completedLoops = 0; complete = false; OnLoop(); }
        /// <summary>Puts things back as at the start of a loop.</summary>
        internal virtual void OnLoop() { if (started) Render(0); }

        internal float Span => delay + duration * Math.Max(loops, 1);

        /// <summary>Moves time on by dt; fires the callbacks; returns true once complete.</summary>
        internal bool Advance(float dt)
        {
            if (complete) return true;
            if (delayLeft > 0)
            {
                delayLeft -= dt;
                if (delayLeft > 0) return false;
                dt = -delayLeft;
                delayLeft = 0;
            }
            if (!started) { started = true; Startup(); }
            while (true)
            {
                if (loopPos + dt < duration || (loops < 0 && duration <= 0)) { loopPos += dt; Render(loopPos); break; }
                dt -= duration - loopPos;
                Render(duration);
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops) { complete = true; break; }
                loopPos = 0;
                OnLoop();
            }
            onUpdate?.Invoke();
            if (!complete) return false;
            playing = false;
            onComplete?.Invoke();
            if (autoKill && parent == null) Kill();
            return true;
        }

        /// <summary>Eased progress 0..1 at pos, played backwards on odd loops of a yoyo.</summary>
        internal float Eased(float pos)
        {
            float x = duration > 0 ? Math.Clamp(pos / duration, 0f, 1f) : 1f;
            if (loopType == LoopType.Yoyo && completedLoops % 2 == 1) x = 1 - x;
            return DOTween.Evaluate(this, x);
        }

        /// <summary>Stops the tween where it is; the game only passes complete = false.</summary>
        public void Kill(bool complete = false)
        {
            // The complete argument is ignored here. In DOTween, Kill(true) first jumps to the end
            // values and fires OnComplete; this stub always stops where the tween is.
            if (!active) return;
            active = false;
            playing = false;
            DOTween.tweens.Remove(this);
        }

        public bool IsPlaying() => active && playing;

        public void Restart(bool includeDelay = true, float changeDelayTo = -1)
        {
            if (!active) return;
            if (changeDelayTo >= 0) delay = changeDelayTo;
            delayLeft = includeDelay ? delay : 0;
            Rewind();
            playing = true;
        }
    }

    public abstract class Tweener : Tween { }

    internal class ValueTween<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T endValue;
        T startValue;

        public ValueTween(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration; this.lerp = lerp;
        }

        internal override void Startup() => startValue = getter();
        internal override void Render(float pos) => setter(lerp(startValue, endValue, Eased(pos)));
    }

    public class Sequence : Tween
    {
        class Item { public float time; public Tween tween; public TweenCallback callback; public bool fired; }
        readonly List<Item> items = new List<Item>();

        internal Sequence() { ease = Ease.Linear; }

        Sequence Put(float time, Tween t, TweenCallback cb)
        {
            if (t != null) { t.parent = this; DOTween.tweens.Remove(t); }
            items.Add(new Item { time = time, tween = t, callback = cb });
            duration = Math.Max(duration, time + (t != null ? t.Span : 0));
            return this;
        }

        public Sequence Append(Tween t) => Put(duration, t, null);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence InsertCallback(float atPosition, TweenCallback callback) => Put(atPosition, null, callback);

        internal override void Startup() { }

        internal override void Render(float pos)
        {
            foreach (Item it in items)
            {
                if (pos < it.time) continue;
                if (it.callback != null) { if (!it.fired) { it.fired = true; it.callback(); } continue; }
                Tween t = it.tween;
                float done = Consumed(t);
                float want = Math.Min(pos - it.time, t.Span);
                if (!t.complete && (want > done || !t.started && want >= t.delay)) t.Advance(want - done);
            }
        }

        /// <summary>Time a nested tween has already run, delay included.</summary>
        static float Consumed(Tween t) => t.complete ? t.Span : t.delay - t.delayLeft + t.completedLoops * t.duration + t.loopPos;

        internal override void OnLoop()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Item it = items[i];
                it.fired = false;
                if (it.tween == null) continue;
                it.tween.delayLeft = it.tween.delay;
                it.tween.Rewind();
            }
        }
    }
}
