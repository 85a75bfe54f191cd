using UnityEngine;
using UnityEngine.UI;

/// <summary>One cat of the cat shop, with its price label.</summary>
public class CatShopElement : MonoBehaviour {
  public Text Price;

  public Text GetPrice() {
    return Price;
  }
}
