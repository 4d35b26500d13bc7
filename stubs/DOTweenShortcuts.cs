// Stand-in for DOTween: tween settings and the DO... shortcuts on engine and UI components.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; t.overshoot = overshoot; t.curve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween { t.curve = curve; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = t.delayLeft = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
    }

    public static class ShortcutExtensions
    {
        static Vector3 V3(Vector3 a, Vector3 b, float e) => a + (b - a) * e;
        static float F(float a, float b, float e) => a + (b - a) * e;
        static Color C(Color a, Color b, float e) => new Color(F(a.r, b.r, e), F(a.g, b.g, e), F(a.b, b.b, e), F(a.a, b.a, e));

        /// <summary>Fast: each angle takes the short way round to the end value; FastBeyond360: the angles as given.</summary>
        static Func<Vector3, Vector3, float, Vector3> Euler(RotateMode mode) => (a, b, e) =>
        {
            if (mode == RotateMode.Fast)
                for (int i = 0; i < 3; i++) b[i] = a[i] + (((b[i] - a[i]) % 360 + 540) % 360 - 180);
            return V3(a, b, e);
        };

        /// <summary>
        /// snapping is ignored in this stub and in every shortcut below. In DOTween, true rounds
        /// each tweened value to a whole number.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.position, v => target.position = v, endValue, duration, V3);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, V3);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.localPosition.y, v => { Vector3 p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration, F);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.To(target, () => target.localScale, v => target.localScale = v, endValue, duration, V3);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => DOTween.To(target, () => target.localScale.y, v => { Vector3 s = target.localScale; s.y = v; target.localScale = s; }, endValue, duration, F);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => DOTween.To(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, Euler(mode));

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => DOTween.To(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, Euler(mode));

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.anchoredPosition.x, v => { Vector2 p = target.anchoredPosition; p.x = v; target.anchoredPosition = p; }, endValue, duration, F);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.To(target, () => target.alpha, v => target.alpha = v, endValue, duration, F);

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => DOTween.To(target, () => target.color.a, v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration, F);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
            => DOTween.To(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration, F);

        public static Tweener DOColor(this Light target, Color endValue, float duration)
            => DOTween.To(target, () => target.color, v => target.color = v, endValue, duration, C);

        public static Tweener DOColor(this Camera target, Color endValue, float duration)
            => DOTween.To(target, () => target.backgroundColor, v => target.backgroundColor = v, endValue, duration, C);

        /// <summary>Kills the tweens started on this component (a transform's shortcuts target the transform).</summary>
        public static int DOKill(this Component target) => DOTween.Kill(target);
    }
}
