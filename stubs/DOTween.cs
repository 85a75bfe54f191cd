// Stand-in for DOTween (DG.Tweening), the tween engine: only the members the game calls. Tweens play
// by themselves, advance with the frame's time and reach their end value after their duration; every
// ease is linear. It is no part of the game.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
  public enum Ease { Linear, OutBack, InOutBack }

  public enum LoopType { Restart, Yoyo }

  public class Tween {
    internal float Duration, Elapsed;
    internal int Loops = 1;
    internal LoopType LoopType;
    internal bool Paused;
    internal Action Completed;
    // Reads the start value when the tween starts and gives what sets a progress from 0 to 1.
    internal Func<Action<float>> Starter;
    Action<float> _apply;

    internal virtual bool Started { get { return _apply != null; } }

    internal virtual void Goto(float time) {
      if (_apply == null) _apply = Starter();
      _apply(Duration > 0 ? Math.Min(time / Duration, 1f) : 1f);
    }

    /// <summary>Returns true when the tween has ended.</summary>
    internal bool Advance(float deltaTime) {
      Elapsed += deltaTime;
      var loop = Duration > 0 ? (int) (Elapsed / Duration) : Loops;
      var time = Elapsed - loop * Duration;
      var ended = Loops >= 0 && loop >= Loops;
      if (ended) {
        loop = Loops - 1;
        time = Duration;
      }
      Goto(LoopType == LoopType.Yoyo && loop % 2 == 1 ? Duration - time : time);
      return ended;
    }

    public void Rewind() {
      Elapsed = 0;
      Paused = true;
      Goto(0);
    }

    public void Kill(bool complete = false) {
      if (!DOTween.Active.Remove(this) || !complete) return;
      Advance(Duration * Loops - Elapsed);
      if (Completed != null) Completed();
    }
  }

  public class Sequence : Tween {
    List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();
    float _lastStart;

    internal override bool Started { get { return _items.Any(i => i.Value.Started); } }

    public Sequence Append(Tween tween) {
      _lastStart = Duration;
      return Join(tween);
    }

    public Sequence Join(Tween tween) {
      DOTween.Active.Remove(tween);
      _items.Add(new KeyValuePair<float, Tween>(_lastStart, tween));
      Duration = Math.Max(Duration, _lastStart + tween.Duration);
      return this;
    }

    public Sequence AppendInterval(float interval) {
      Duration += interval;
      return this;
    }

    internal override void Goto(float time) {
      // Tweens not reached yet go back to their start, latest first, then the reached ones play.
      foreach (var i in _items.Where(i => time <= i.Key && i.Value.Started).Reverse()) i.Value.Goto(0);
      foreach (var i in _items.Where(i => time > i.Key)) i.Value.Goto(time - i.Key);
    }
  }

  public static class DOTween {
    internal static List<Tween> Active = new List<Tween>();

    public static Sequence Sequence() {
      return Add(new Sequence());
    }

    internal static T Add<T>(T tween) where T : Tween {
      Active.Add(tween);
      return tween;
    }

    internal static void Step(float deltaTime) {
      foreach (var t in Active.ToList()) {
        if (t.Paused || !Active.Contains(t) || !t.Advance(deltaTime)) continue;
        Active.Remove(t);
        if (t.Completed != null) t.Completed();
      }
    }

    internal static Tween To<T>(Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp) {
      return Add(new Tween {
        Duration = duration,
        Starter = () => {
          var start = get();
          return p => set(lerp(start, end, p));
        }
      });
    }
  }

  public static class TweenSettingsExtensions {
    /// <summary>
    /// In this stub every ease is ignored and progress stays linear, unlike DOTween, which shapes a
    /// tween's progress by the ease it is given.
    /// </summary>
    public static T SetEase<T>(this T tween, Ease ease) where T : Tween {
      return tween;
    }

    public static T SetLoops<T>(this T tween, int loops, LoopType loopType = LoopType.Restart) where T : Tween {
      tween.Loops = loops;
      tween.LoopType = loopType;
      return tween;
    }

    public static T OnComplete<T>(this T tween, Action action) where T : Tween {
      tween.Completed = action;
      return tween;
    }

    public static T Play<T>(this T tween) where T : Tween {
      tween.Paused = false;
      return tween;
    }
  }

  public static class ShortcutExtensions {
    public static Tween DOScale(this Transform target, Vector3 end, float duration) {
      return DOTween.To(() => target.localScale, v => target.localScale = v, end, duration, Vector3.Lerp);
    }

    public static Tween DOMove(this Transform target, Vector3 end, float duration) {
      return DOTween.To(() => target.position, v => target.position = v, end, duration, Vector3.Lerp);
    }

    public static Tween DOColor(this Image target, Color end, float duration) {
      return DOTween.To(() => target.color, c => target.color = c, end, duration, Color.Lerp);
    }

    public static Tween DOColor(this SpriteRenderer target, Color end, float duration) {
      return DOTween.To(() => target.color, c => target.color = c, end, duration, Color.Lerp);
    }

    public static Tween DOFade(this Image target, float end, float duration) {
      // This stub fixes the colour's red, green and blue when DOFade is called and tweens the
      // whole colour, unlike DOTween, whose DOFade changes only the alpha.
      var color = target.color;
      color.a = end;
      return target.DOColor(color, duration);
    }

    public static Tween DOAnchorPos(this RectTransform target, Vector2 end, float duration) {
      return DOTween.To<Vector3>(() => target.anchoredPosition, v => target.anchoredPosition = v, end, duration, Vector3.Lerp);
    }
  }
}
