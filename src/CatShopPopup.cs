using UnityEngine;

/// <summary>
/// Sells cats for coins, element i selling level i: levels up to four below the highest opened. The
/// price grows with the level and with each cat of that level bought.
/// </summary>
public class CatShopPopup : MonoBehaviour {
  public GameController GameController;
  public CatShopElement[] Elements;

  public CatShopElement[] GetShopElements() {
    return Elements;
  }

  private static long GetPrice(int level) {
    return (long) (10 * System.Math.Pow(3, level) *
                   System.Math.Pow(1.2, BaseProfile.instance.GetCatPurchased(level + 1)));
  }

  public void BuyCat(int level) {
    var profile = BaseProfile.instance;
    var price = GetPrice(level);
    if (level > System.Math.Max(0, profile.catsOpened - 4) || profile.coins < price ||
        !GameController.CanCreateCatForLayer(level / 6))
      return;

    profile.coins -= price;
    profile.SetCatPurchased(level + 1, profile.GetCatPurchased(level + 1) + 1);
    GameController.shopBuy.Play();
    var area = GameController.GameArea;
    GameController.SpawnCat(new Vector3(Random.Range(area.xMin, area.xMax), Random.Range(area.yMin, area.yMax), -100f),
            level, false);
    GameController.SetScore();
    if (GameController.isTutor) {
      GameController.CloseCatShop();
      GameController.TutorStep2();
    }
  }

  void Update() {
    for (var i = 0; i < Elements.Length; i++)
      Elements[i].GetPrice().text = GameController.FormatPrice(GetPrice(i));
  }
}
