// Replacement for the DOTween library, written for this project: only what the game's scripts use.
// Tweens advance on the engine's frame clock (TweenManager.update, called by Host once per frame).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// This stub has only three eases; DOTween offers many more, such as the Sine, Cubic and
    /// Elastic families.
    /// </summary>
    public enum Ease { Linear, InQuad, OutQuad }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
    }

    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true, nested, started, reversed;
        internal float elapsed;
        internal int curLoop = -1;

        internal Tween()
        {
            TweenManager.add(this);
        }

        public void Kill(bool complete = false)
        {
            if (!active)
            {
                return;
            }
            active = false;
            TweenManager.remove(this);
            if (complete)
            {
                if (loops < 0)
                {
                    loops = System.Math.Max(curLoop + 1, 1);
                }
                goTo(duration * loops);
            }
        }

        // Called once per frame by the manager for top-level tweens.
        internal void advance(float dt)
        {
            elapsed += dt;
            // A hair of slack so float sums of frame times end on the frame the duration is reached.
            bool finished = loops > 0 ? elapsed >= duration * loops - 1e-4f : duration <= 0;
            if (!goTo(finished ? duration * loops : elapsed) || finished)
            {
                Kill();
            }
        }

        // Puts the tween at `time` seconds after its start; false when its target is gone.
        internal bool goTo(float time)
        {
            if (!alive())
            {
                return false;
            }
            if (!started)
            {
                started = true;
                begin();
            }
            int loop = 0;
            float t = 1;
            if (duration > 0)
            {
                loop = (int)(time / duration);
                if (loops > 0 && loop >= loops)
                {
                    loop = loops - 1;
                }
                else
                {
                    t = Mathf.Clamp01((time - loop * duration) / duration);
                }
            }
            if (loop != curLoop)
            {
                if (curLoop >= 0)
                {
                    endLoop();
                }
                curLoop = loop;
            }
            reversed = loopType == LoopType.Yoyo && loop % 2 == 1;
            if (reversed)
            {
                t = 1 - t;
            }
            return render(eased(t));
        }

        float eased(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                default: return t * (2 - t);
            }
        }

        internal virtual bool alive() => true;

        // Captures the start values (on the first update, or when a sequence reaches it).
        internal abstract void begin();

        // Shows the tween at eased position t (0 = start, 1 = end); false when its target is gone.
        internal abstract bool render(float t);

        // Hook run when a loop is left for the next one.
        internal virtual void endLoop()
        {
        }

        // Makes a nested tween ready to play again from its start (its start values are kept).
        internal virtual void rewind()
        {
            curLoop = -1;
        }
    }

    public class Tweener : Tween
    {
        readonly System.Action onBegin;
        readonly System.Action<float> onRender;

        internal Tweener(UnityEngine.Object target, float duration, System.Action onBegin, System.Action<float> onRender)
        {
            this.target = target;
            this.duration = duration;
            this.onBegin = onBegin;
            this.onRender = onRender;
        }

        internal override bool alive() => target != null;

        internal override void begin() => onBegin();

        internal override bool render(float t)
        {
            onRender(t);
            return true;
        }
    }

    public class Sequence : Tween
    {
        class Item
        {
            public Tween tween;
            public TweenCallback callback;
            public float at, len;
            public bool done;
        }

        readonly List<Item> items = new List<Item>();

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        public Sequence Append(Tween t)
        {
            t.nested = true;
            TweenManager.remove(t);
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            float len = t.duration * t.loops;
            items.Add(new Item { tween = t, at = duration, len = len });
            duration += len;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            items.Add(new Item { callback = callback, at = duration });
            return this;
        }

        internal override void begin()
        {
        }

        internal override bool render(float t)
        {
            float now = t >= 1 ? duration : t * duration;
            int n = items.Count;
            for (int k = 0; k < n; k++)
            {
                // Forward in order; a Yoyo loop going back runs the items last to first.
                Item it = items[reversed ? n - 1 - k : k];
                if (it.done || (reversed ? now > it.at + it.len : now < it.at))
                {
                    continue;
                }
                float local = now - it.at;
                if (!reversed && local >= it.len)
                {
                    local = it.len;
                    it.done = true;
                }
                else if (reversed && local <= 0)
                {
                    local = 0;
                    it.done = true;
                }
                if (it.callback != null)
                {
                    it.callback();
                }
                else if (!it.tween.goTo(local))
                {
                    return false;
                }
            }
            return true;
        }

        internal override void endLoop()
        {
            // Finish the loop being left (children on their end values, callbacks fired), then rewind.
            render(reversed ? 0 : 1);
            rewind();
        }

        internal override void rewind()
        {
            base.rewind();
            foreach (Item it in items)
            {
                it.done = false;
                if (it.tween != null)
                {
                    it.tween.rewind();
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        // Tweens play on their own from the next frame; Play only keeps the callers' chaining.
        public static T Play<T>(this T t) where T : Tween => t;
    }

    public static class ShortcutExtensions
    {
        static float lerp(float a, float b, float t) => t >= 1 ? b : a + (b - a) * t;

        static Vector3 lerp(Vector3 a, Vector3 b, float t) =>
            new Vector3(lerp(a.x, b.x, t), lerp(a.y, b.y, t), lerp(a.z, b.z, t));

        static float snap(float v, bool snapping) => snapping ? (float)System.Math.Round(v) : v;

        static Vector3 snap(Vector3 v, bool snapping) =>
            new Vector3(snap(v.x, snapping), snap(v.y, snapping), snap(v.z, snapping));

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return new Tweener(target, duration, () => from = target.position,
                t => target.position = lerp(from, endValue, t));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.position.y, t =>
            {
                Vector3 p = target.position;
                target.position = new Vector3(p.x, lerp(from, endValue, t), p.z);
            });
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.localPosition.y, t =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(p.x, snap(lerp(from, endValue, t), snapping), p.z);
            });
        }

        /// <summary>
        /// Each Euler angle is lerped on its own, starting from localRotation's 0 to 360 values, so
        /// a turn from 350 to 10 goes back 340 degrees; DOTween's Fast mode takes the short 20
        /// degree way.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 from = Vector3.zero;
            return new Tweener(target, duration, () => from = target.localRotation.eulerAngles,
                t => target.localRotation = Quaternion.Euler(lerp(from, endValue, t)));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return new Tweener(target, duration, () => from = target.localScale,
                t => target.localScale = lerp(from, endValue, t));
        }

        // Random offsets (per axis up to strength) around the start local position, shrinking when
        // fadeOut, joined by straight lines; back exactly at the start when done.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            // The randomness argument is never read here, and each axis gets its own uniform
            // random offset; in DOTween, randomness limits how far each new shake direction may
            // turn, and 0 shakes along a single direction.
            Vector3 from = Vector3.zero;
            Vector3[] points = null;
            Tweener tween = new Tweener(target, duration, () =>
            {
                from = target.localPosition;
                int n = System.Math.Max(2, (int)System.Math.Round(vibrato * duration));
                points = new Vector3[n + 1];
                for (int i = 0; i <= n; i++)
                {
                    float f = i == 0 || i == n ? 0 : fadeOut ? 1 - (float)i / n : 1;
                    points[i] = new Vector3(strength.x * UnityEngine.Random.Range(-1f, 1f) * f,
                        strength.y * UnityEngine.Random.Range(-1f, 1f) * f, strength.z * UnityEngine.Random.Range(-1f, 1f) * f);
                }
            }, t =>
            {
                if (t >= 1)
                {
                    target.localPosition = from;
                    return;
                }
                float s = t * (points.Length - 1);
                int i = System.Math.Min((int)s, points.Length - 2);
                target.localPosition = snap(from + lerp(points[i], points[i + 1], s - i), snapping);
            });
            tween.ease = Ease.Linear;
            return tween;
        }

        // A straight line from the start to endValue plus numJumps parabolic hops of height jumpPower.
        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration,
            bool snapping = false)
        {
            // This stub builds the jump as a single Tweener; DOTween's DOJump returns a Sequence.
            Vector3 from = Vector3.zero;
            return new Tweener(target, duration, () => from = target.position, t =>
            {
                if (t >= 1)
                {
                    target.position = snap(endValue, snapping);
                    return;
                }
                float f = t * numJumps;
                f -= (float)System.Math.Floor(f);
                Vector3 p = lerp(from, endValue, t);
                target.position = snap(new Vector3(p.x, p.y + jumpPower * 4 * f * (1 - f), p.z), snapping);
            });
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            Color from = Color.white;
            return new Tweener(target, duration, () => from = target.color, t => target.color =
                new Color(lerp(from.r, endValue.r, t), lerp(from.g, endValue.g, t), lerp(from.b, endValue.b, t), lerp(from.a, endValue.a, t)));
        }

        // Kills the running tweens whose target is this component (complete: they jump to their end).
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.kill(target, complete);
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        internal static void add(Tween t) => tweens.Add(t);

        internal static void remove(Tween t) => tweens.Remove(t);

        // Once per frame; tweens made or killed meanwhile (callbacks) are safe: it walks a copy.
        internal static void update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && !t.nested)
                {
                    t.advance(dt);
                }
            }
        }

        internal static int kill(UnityEngine.Object target, bool complete)
        {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && (object)t.target == (object)target)
                {
                    t.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static void clear()
        {
            foreach (Tween t in tweens)
            {
                t.active = false;
            }
            tweens.Clear();
        }
    }
}
