using DG.Tweening;
using UnityEngine;

/// <summary>The crystal that a merge may drop: it rises from the merged cat and hides.</summary>
public class BonusCrystallController : MonoBehaviour {
  public void ShowAt(Vector3 position) {
    transform.position = position;
    gameObject.SetActive(true);
    transform.DOMove(position + new Vector3(0, 1f), 1f).OnComplete(() => gameObject.SetActive(false));
  }
}
