using DG.Tweening;
using UnityEngine;

/// <summary>A bubble showing a cat that was made in another world; it grows, then hides.</summary>
public class BubbleCatController : MonoBehaviour {
  public void ShowAt(Vector3 position, Vector3 scale, Sprite sprite) {
    GetComponent<SpriteRenderer>().sprite = sprite;
    transform.position = position;
    transform.localScale = Vector3.zero;
    gameObject.SetActive(true);
    transform.DOScale(scale, 1f).OnComplete(() => gameObject.SetActive(false));
  }
}
