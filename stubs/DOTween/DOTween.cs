// Stand-in for DOTween: tweens, sequences, eases and loops, advanced by the engine's loop each frame.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        OutQuint,
        InOutSine,
        InOutQuad,
        InQuint,
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
    }

    /// <summary>
    /// Moves its target from the value it had when the tween began to the end value, through an ease.
    /// </summary>
    public class Tween
    {
        private readonly Func<Action<float>> _begin;
        private Action<float> _apply;
        private Func<float, float> _ease = p => p;
        private int _loops = 1;
        private bool _yoyo;
        private Action _onComplete;

        internal float Duration;
        internal float Elapsed;
        internal bool Killed;

        internal Tween(float duration, Func<Action<float>> begin)
        {
            Duration = duration;
            _begin = begin;
            DOTween.Active.Add(this);
        }

        internal bool Complete => _loops >= 0 && Elapsed >= Duration * _loops - 1e-5f;

        public Tween SetEase(Ease ease)
        {
            _ease = ease switch
            {
                Ease.OutQuint => p => 1f - MathF.Pow(1f - p, 5f),
                Ease.InOutSine => p => (1f - MathF.Cos(MathF.PI * p)) / 2f,
                Ease.InOutQuad => p => p < 0.5f ? 2f * p * p : 1f - 2f * (1f - p) * (1f - p),
                _ => p => MathF.Pow(p, 5f),
            };
            return this;
        }

        public Tween SetLoops(int loops, LoopType loopType = LoopType.Restart)
        {
            _loops = loops;
            _yoyo = loopType == LoopType.Yoyo;
            return this;
        }

        public Tween OnComplete(Action action)
        {
            _onComplete = action;
            return this;
        }

        internal virtual void Goto(float time)
        {
            Elapsed = time;
            _apply ??= _begin();
            var t = _loops < 0 ? time : MathF.Min(time, Duration * _loops);
            var cycle = Math.Max(0, (int)MathF.Ceiling(t / Duration) - 1);
            var p = (t - cycle * Duration) / Duration;
            _apply(_ease(_yoyo && cycle % 2 == 1 ? 1f - p : p));
        }

        internal void Finish() => _onComplete?.Invoke();
    }

    /// <summary>
    /// Append places a tween after all the others; Join starts it with the one placed last.
    /// </summary>
    public class Sequence : Tween
    {
        private readonly List<(float start, Tween tween)> _items = new();
        private float _lastStart;

        internal Sequence() : base(0f, null)
        {
        }

        public Sequence Append(Tween tween) => Insert(Duration, tween);

        public Sequence Join(Tween tween) => Insert(_lastStart, tween);

        private Sequence Insert(float start, Tween tween)
        {
            DOTween.Active.Remove(tween);
            _items.Add((start, tween));
            _lastStart = start;
            Duration = MathF.Max(Duration, start + tween.Duration);
            return this;
        }

        /// <summary>
        /// In this stub a sequence ignores its own ease, and it never wraps or reverses time for
        /// loops. Tweens placed in it leave the active list, so their OnComplete never runs. In
        /// DOTween a sequence's ease and loops apply across its timeline, and nested tweens still
        /// fire their callbacks.
        /// </summary>
        internal override void Goto(float time)
        {
            Elapsed = time;
            foreach (var (start, tween) in _items)
            {
                if (time >= start)
                {
                    tween.Goto(time - start);
                }
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Active = new();

        public static Sequence Sequence() => new();

        public static void KillAll()
        {
            Active.ForEach(t => t.Killed = true);
            Active.Clear();
        }

        internal static void Step(float deltaTime)
        {
            foreach (var tween in Active.ToArray())
            {
                if (tween.Killed)
                {
                    continue;
                }

                tween.Goto(tween.Elapsed + deltaTime);
                if (tween.Complete)
                {
                    Active.Remove(tween);
                    tween.Finish();
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOScale(this Transform target, float endValue, float duration) =>
            new(duration, () =>
            {
                var from = target.localScale;
                return p => target.localScale = Vector3.Lerp(from, Vector3.one * endValue, p);
            });

        /// <summary>
        /// Swings vibrato times about the start value and dies away; elasticity scales the swings back.
        /// </summary>
        public static Tween DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato,
            float elasticity) =>
            new(duration, () =>
            {
                var from = target.localScale;
                return p =>
                {
                    var swing = MathF.Sin(p * vibrato * MathF.PI) * (1f - p);
                    target.localScale = from + punch * (swing < 0f ? swing * elasticity : swing);
                };
            });

        public static Tween DORotate(this Transform target, Vector3 endValue, float duration) =>
            new(duration, () =>
            {
                var from = target.rotation;
                return p => target.rotation = Quaternion.Slerp(from, Quaternion.Euler(endValue), p);
            });

        public static Tween DOColor(this TMP_Text target, Color endValue, float duration) =>
            new(duration, () =>
            {
                var from = target.color;
                return p => target.color = Color.Lerp(from, endValue, p);
            });

        public static Tween DOFade(this Image target, float endValue, float duration) =>
            new(duration, () =>
            {
                var from = target.color;
                var to = new Color(from.r, from.g, from.b, endValue);
                return p => target.color = Color.Lerp(from, to, p);
            });

        public static Tween DOFade(this AudioSource target, float endValue, float duration) =>
            new(duration, () =>
            {
                var from = target.volume;
                return p => target.volume = from + (endValue - from) * p;
            });
    }
}
