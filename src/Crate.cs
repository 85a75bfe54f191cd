using DG.Tweening;
using UnityEngine;

/// <summary>A crate that falls onto the field; tapping it opens a cat of its level.</summary>
public class Crate : MonoBehaviour {
  public int Level;
  public int Layer;
  public float DropPoint;

  /// <summary>
  /// A crate generated at start stands where it landed; any other falls there and is saved.
  /// </summary>
  public void SetStartState(int level, int layer, bool isTutorial, bool isGeneratedAtStart = false) {
    Level = level;
    Layer = layer;
    var area = GameController.GameArea;
    // The tutorial's crate lands in the middle of the field.
    DropPoint = isTutorial ? (area.yMin + area.yMax) / 2 : Random.Range(area.yMin, area.yMax);
    var landing = new Vector3(transform.position.x, DropPoint, transform.position.z);
    if (isGeneratedAtStart) {
      transform.position = landing;
      return;
    }
    transform.DOMove(landing, 1f);
    var profile = BaseProfile.instance;
    profile.SetCrateAtGame(level + 1, profile.GetCrateAtGame(level + 1) + 1);
    profile.lastCrateGeneratedTimestamp = GameController.GetCurrentTime();
  }

  public Collider2D GetCollider() {
    return GetComponent<Collider2D>();
  }

  public void Death() {
    var profile = BaseProfile.instance;
    profile.SetCrateAtGame(Level + 1, System.Math.Max(0, profile.GetCrateAtGame(Level + 1) - 1));
    Destroy(gameObject);
  }

  public void SetSortingOrderLayer(string layerName) {
    GetComponent<Renderer>().sortingLayerName = layerName;
  }

  public void SetSortingOrderId(int id) {
    GetComponent<Renderer>().sortingOrder = id;
  }
}
