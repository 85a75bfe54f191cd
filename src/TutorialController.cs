/*
 * Drives the tutorial hand with tweens: a one-shot move kept in a field, plus a blink and an
 * endless cycle stored on GameController. Each method that starts an animation first kills its own
 * earlier tween, and Hide stops all three before hiding. World positions are mapped to screen
 * points through the main camera.
 */
using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The tutorial's pointing hand. Its blinking is GameController.seq3 and its cycle move seq2; each
/// onDone runs when its animation ends.
/// </summary>
public class TutorialController : MonoBehaviour {
  public GameController GameController;
  private Tween _move;

  public void SetPosition(Vector3 position, bool isWorld) {
    gameObject.SetActive(true);
    transform.position = ToScreen(position, isWorld);
  }

  public void Move(Vector3 target, Action onDone, bool isWorld = false) {
    StopMove();
    gameObject.SetActive(true);
    _move = transform.DOMove(ToScreen(target, isWorld), 1f).OnComplete(onDone);
  }

  public void Blink(int times, Action onDone = null) {
    StopBlink();
    var blink = DOTween.Sequence();
    blink.Append(transform.DOScale(Vector3.one * 0.8f, 0.25f));
    // Yoyo loops twice the count: each blink shrinks to 0.8 and back, so Blink(3) runs 6 loops of
    // 0.25 s, 1.5 s in all.
    blink.SetLoops(times * 2, LoopType.Yoyo).OnComplete(() => {
      if (onDone != null) onDone();
    });
    GameController.seq3 = blink;
  }

  public void StopBlink() {
    if (GameController.seq3 == null) return;
    // Rewinding before the kill restores the scale the blink started from, so a stopped blink does
    // not leave the hand shrunk.
    GameController.seq3.Rewind();
    GameController.seq3.Kill(false);
  }

  public void CycleMove(Vector3 from, Vector3 to, bool isWorld) {
    StopCycleMove();
    SetPosition(from, isWorld);
    var cycle = DOTween.Sequence();
    cycle.Append(transform.DOMove(ToScreen(to, isWorld), 1f));
    cycle.SetLoops(-1, LoopType.Restart);
    GameController.seq2 = cycle;
  }

  public void StopCycleMove() {
    if (GameController.seq2 != null) GameController.seq2.Kill(false);
  }

  public void StopMove() {
    if (_move != null) _move.Kill(false);
  }

  public void Hide() {
    StopMove();
    StopBlink();
    StopCycleMove();
    gameObject.SetActive(false);
  }

  private static Vector3 ToScreen(Vector3 position, bool isWorld) {
    return isWorld ? Camera.main.WorldToScreenPoint(position) : position;
  }
}
