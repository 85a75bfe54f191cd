/*
 * Sets the static shop flag from the billing service's start-up. A paid purchase hands the crystal
 * amount to GameController; an unpaid one is only logged.
 */
using UnityEngine;

/// <summary>Buys crystals through the app store's billing service.</summary>
public class Purchaser : MonoBehaviour {
  public static bool IsShopAvailable;
  public GameController GameController;

  public void Init() {
    IsShopAvailable = BillingStore.Initialize();
  }

  public void BuyCrystals(int amount) {
    if (!BillingStore.Purchase("crystals_" + amount)) {
      Debug.Log("The purchase of " + amount + " crystals was not paid");
      return;
    }
    GameController.SetCrystallAmount(amount);
    GameController.FinishSucessPurchasing();
  }
}
