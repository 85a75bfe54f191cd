// Stand-in for the Spine runtime (Spine, Spine.Unity): no skeleton is drawn. A non-looping
// animation raises Complete on a later frame. It is no part of the game.
using System;
using UnityEngine;

namespace Spine {
  public class TrackEntry {
  }

  public class AnimationState {
    public event Action<TrackEntry> Complete;
    TrackEntry _playing;

    public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
      var entry = new TrackEntry();
      _playing = loop ? null : entry;
      return entry;
    }

    internal void Update() {
      var ended = _playing;
      _playing = null;
      if (ended != null && Complete != null) Complete(ended);
    }
  }
}

namespace Spine.Unity {
  public class SkeletonAnimation : MonoBehaviour {
    public AnimationState AnimationState { get; } = new AnimationState();
    public AnimationState state { get { return AnimationState; } }

    void Update() {
      AnimationState.Update();
    }
  }
}
