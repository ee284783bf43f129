// Stand-in for DOTween: tweens advance once a frame, end on their target value, then run their completion, written for this project's scripts.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, InOutCirc }

    /// <summary>
    /// A tween in this stub has no delay, loops, pause or kill, and simply plays once; DOTween's
    /// tweens offer all of these.
    /// </summary>
    public class Tween
    {
        public TweenCallback onComplete;
        internal Ease Ease = Ease.OutQuad;
        internal Object Target;
        internal float Duration;
        internal Func<Action<float>> Begin;
        private Action<float> _apply;
        private float _elapsed;

        // Applies the eased progress (the start value is taken on the first frame); true once the end is reached
        // (within float rounding, so that a 0.1 s tween takes five 0.02 s frames).
        internal bool Advance(float deltaTime)
        {
            _apply ??= Begin();
            _elapsed += deltaTime;
            float t = _elapsed >= Duration - 1e-5f ? 1 : _elapsed / Duration;
            _apply(t >= 1 ? 1 : Curve(t));
            return t >= 1;
        }

        private float Curve(float t) => Ease switch
        {
            Ease.Linear => t,
            Ease.InOutCirc => t < 0.5f ? (1 - MathF.Sqrt(1 - 4 * t * t)) / 2 : (1 + MathF.Sqrt(1 - (2 - 2 * t) * (2 - 2 * t))) / 2,
            _ => t * (2 - t)
        };
    }

    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween()
        {
            EngineHost.AddStage(FrameStage.Tweens, Update);
            EngineHost.Resetting += _tweens.Clear;
        }

        public static Tween To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            Float(null, getter, setter, endValue, duration);

        public static Tween To(Action<float> setter, float startValue, float endValue, float duration) =>
            Float(null, () => startValue, setter, endValue, duration);

        internal static Tween Float(Object target, Func<float> getter, Action<float> setter, float endValue, float duration) =>
            Play(target, duration, () =>
            {
                float start = getter();
                return t => setter(t >= 1 ? endValue : start + (endValue - start) * t);
            });

        internal static Tween Play(Object target, float duration, Func<Action<float>> begin)
        {
            var tween = new Tween { Target = target, Duration = duration, Begin = begin };
            _tweens.Add(tween);
            return tween;
        }

        // A tween whose target was destroyed is dropped without completing; one whose update or
        // callback throws is logged and dropped, as in DOTween's safe mode.
        private static void Update()
        {
            foreach (Tween tween in _tweens.ToArray())
            {
                if (!(tween.Target is null) && !tween.Target)
                {
                    _tweens.Remove(tween);
                    continue;
                }
                try
                {
                    if (tween.Advance(Time.deltaTime))
                    {
                        _tweens.Remove(tween);
                        tween.onComplete?.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    _tweens.Remove(tween);
                    Debug.LogException(ex);
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween SetEase(this Tween tween, Ease ease)
        {
            tween.Ease = ease;
            return tween;
        }

        public static Tween OnComplete(this Tween tween, TweenCallback action)
        {
            tween.onComplete = action;
            return tween;
        }

        public static Tween DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);

        public static Tween DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.Float(target, () => target.color.a, v => target.color.a = v, endValue, duration);

        public static Tween DOFade(this AudioSource target, float endValue, float duration) =>
            DOTween.Float(target, () => target.volume, v => target.volume = v, endValue, duration);

        public static Tween DOFillAmount(this Image target, float endValue, float duration) =>
            DOTween.Float(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration);

        public static Tween DOColor(this Graphic target, Color endValue, float duration) =>
            DOTween.Play(target, duration, () =>
            {
                Color start = target.color;
                return t => target.color = t >= 1 ? endValue : Color.Lerp(start, endValue, t);
            });

        public static Tween DOMoveX(this Transform target, float endValue, float duration) =>
            DOTween.Float(target, () => target.position.x, v => target.position = new Vector3(v, target.position.y, target.position.z), endValue, duration);

        public static Tween DOLocalMoveX(this Transform target, float endValue, float duration) =>
            DOTween.Float(target, () => target.localPosition.x, v => target.localPosition = new Vector3(v, target.localPosition.y, target.localPosition.z), endValue, duration);

        public static Tween DOLocalMoveY(this Transform target, float endValue, float duration) =>
            DOTween.Float(target, () => target.localPosition.y, v => target.localPosition = new Vector3(target.localPosition.x, v, target.localPosition.z), endValue, duration);
    }
}
