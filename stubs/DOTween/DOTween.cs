// Replacement for DOTween (namespace DG.Tweening), written for this project: tweens change their targets as the
// engine stand-in's frames advance, through a hidden kept object as DOTween does. Only what the scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        OutQuad,
        OutCubic,
        Flash,
    }

    public enum ScrambleMode
    {
        None,
    }

    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public class Tween
    {
        public float timeScale = 1;
        internal float duration, elapsed;
        internal bool started, killed, complete, autoKill = true, relative;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal UnityEngine.Object target;
        internal Action begin;
        internal Action<float> apply;

        /// <summary>
        /// The complete argument is ignored in this stub, so the tween is only marked killed and
        /// never reaches its end value. DOTween's Kill(true) first completes the tween and then
        /// kills it.
        /// </summary>
        public void Kill(bool complete = false) => killed = true;

        public CustomYieldInstruction WaitForCompletion() => new WaitForCompletion(this);

        /// <summary>Moves the tween on by deltaTime times its timeScale; true once it has ended.</summary>
        internal virtual bool Advance(float deltaTime)
        {
            if (!started)
            {
                started = true;
                begin?.Invoke();
            }
            elapsed += deltaTime * timeScale;
            float p = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
            // Flash is eased the same as Linear in this stub. In DOTween, Flash makes the value
            // flash back and forth over the tween.
            apply(ease == Ease.Linear || ease == Ease.Flash ? p : 1 - (float)Math.Pow(1 - p, ease == Ease.OutCubic ? 3 : 2));
            return p >= 1 && End();
        }

        internal bool End()
        {
            complete = true;
            onComplete?.Invoke();
            return true;
        }
    }

    public class Tweener : Tween
    {
    }

    public class Sequence : Tween
    {
        private readonly Queue<Tween> steps = new Queue<Tween>();

        public Sequence Append(Tween t)
        {
            DOTween.Manager.tweens.Remove(t);
            steps.Enqueue(t);
            return this;
        }

        internal override bool Advance(float deltaTime)
        {
            if (steps.Count > 0 && steps.Peek().Advance(deltaTime * timeScale))
                steps.Dequeue();
            return steps.Count == 0 && End();
        }
    }

    internal sealed class WaitForCompletion : CustomYieldInstruction
    {
        private readonly Tween tween;

        public WaitForCompletion(Tween tween) => this.tween = tween;

        public override bool keepWaiting => !tween.complete && !tween.killed;
    }

    /// <summary>The hidden kept object whose Update advances every running tween.</summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        internal readonly List<Tween> tweens = new List<Tween>();

        private void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                // As DOTween's safe mode: a tween whose target was destroyed is killed quietly.
                if (t.killed || !(t.target is null) && t.target == null)
                    tweens.Remove(t);
                else
                    try
                    {
                        if (t.Advance(Time.deltaTime))
                            tweens.Remove(t);
                    }
                    catch (Exception e)
                    {
                        tweens.Remove(t);
                        Debug.LogError(e);
                    }
            }
        }
    }

    public static class DOTween
    {
        private static DOTweenComponent manager;

        internal static DOTweenComponent Manager
        {
            get
            {
                if (manager == null)
                {
                    var go = new GameObject("[DOTween]");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    manager = go.AddComponent<DOTweenComponent>();
                }
                return manager;
            }
        }

        public static Sequence Sequence() => Add(new Sequence(), null);

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Make(null, getter, setter, endValue, duration, Vector2.LerpUnclamped, (a, b) => a + b);

        internal static T Add<T>(T tween, UnityEngine.Object target) where T : Tween
        {
            tween.target = target;
            Manager.tweens.Add(tween);
            return tween;
        }

        internal static Tweener Make<T>(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            var tween = new Tweener { duration = duration };
            T from = default, to = endValue;
            tween.begin = () =>
            {
                from = getter();
                to = tween.relative ? add(from, endValue) : endValue;
            };
            tween.apply = p => setter(lerp(from, to, p));
            return Add(tween, target);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            // The flag is stored but never read in this stub, so a finished tween is dropped from
            // the update list either way. In DOTween, a tween with autoKill off stays alive after
            // it completes and can be played again.
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.relative = true;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.Make(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration,
                (a, b, p) => a + (b - a) * p, (a, b) => a + b);

        /// <summary>Types endValue out over the duration.</summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null) =>
            DOTween.Make(target, () => "", s => target.text = s, endValue, duration,
                (a, b, p) => b.Substring(0, (int)Math.Round(b.Length * p)), (a, b) => a + b);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b);

        /// <summary>
        /// The snapping argument is ignored here and in DOAnchorPosX. DOTween with snapping on
        /// rounds the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Vector2.LerpUnclamped, (a, b) => a + b);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration,
                (a, b, p) => a + (b - a) * p, (a, b) => a + b);
    }
}
