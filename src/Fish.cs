using DG.Tweening;
using UnityEngine;

/// <summary>The fish a cat shows when it earns: it rises from the cat and hides.</summary>
public class Fish : MonoBehaviour {
  public void ShowAt(Vector3 position) {
    transform.position = position;
    gameObject.SetActive(true);
    transform.DOMove(position + new Vector3(0, 0.5f), 0.6f).OnComplete(() => gameObject.SetActive(false));
  }
}
