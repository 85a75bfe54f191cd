using UnityEngine;

/// <summary>
/// A cat on the field: every 2 s it shows a fish and pays what it earns; dragged onto an equal cat,
/// the two merge. Renderer 0 is the cat, renderer 1 its glow.
/// </summary>
public class Cat : MonoBehaviour {
  private const float EarnInterval = 2f;

  public GameController GameController;
  public SpriteRenderer Body;
  public SpriteRenderer Glow;
  public int CatLevel;
  public bool IsHided;

  private int _upgradeLevel;
  private GOStack<Fish> _fishStack;
  private float _earnTime;

  public int Layer {
    get { return CatLevel / 6; }
  }

  public void SetStartState(int level, Sprite sprite, bool isRessurect, int multiplier, GOStack<Fish> fishStack) {
    CatLevel = level;
    Body.sprite = sprite;
    _upgradeLevel = multiplier;
    _fishStack = fishStack;
    if (!isRessurect)
      BaseProfile.instance.SetCatAtGame(level + 1, BaseProfile.instance.GetCatAtGame(level + 1) + 1);
  }

  public void SetUpgradeLevel(int level) {
    _upgradeLevel = level;
  }

  public void Death() {
    BaseProfile.instance.SetCatAtGame(CatLevel + 1, BaseProfile.instance.GetCatAtGame(CatLevel + 1) - 1);
    Destroy(gameObject);
  }

  public Collider2D GetCollider() {
    return GetComponent<Collider2D>();
  }

  public Renderer GetRenderer(int index) {
    return index == 0 ? Body : Glow;
  }

  public void SetSortingOrderLayer(string layerName) {
    Body.sortingLayerName = layerName;
    Glow.sortingLayerName = layerName;
  }

  public void SetSortingOrderId(int id) {
    Body.sortingOrder = id;
    Glow.sortingOrder = id;
  }

  /// <summary>
  /// Coins earned every 2 s: 2 at level 0, doubling with each level; the max cat earns once more
  /// for each upgrade; all doubled while the multiplier runs.
  /// </summary>
  public int GetCoinsGenerating() {
    var coins = (2 << CatLevel) * (1 + _upgradeLevel);
    return GameController.isMultiplierScore ? coins * 2 : coins;
  }

  void Update() {
    _earnTime += Time.deltaTime;
    if (_earnTime < EarnInterval) return;
    _earnTime -= EarnInterval;
    if (!IsHided) _fishStack.Get().ShowAt(transform.position);
    GameController.IncreaseScoreAmount(GetCoinsGenerating());
  }

  void OnMouseDown() {
    GameController.catPickUp.Play();
  }

  void OnMouseDrag() {
    var point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    transform.position = new Vector3(point.x, point.y, transform.position.z);
  }

  void OnMouseUp() {
    GameController.CheckDroppedCatPosition();
  }
}
