using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Upgrades bought with coins: 1 shortens the crate interval, 3 raises the offline cap, 4 the crate
/// level; each has a top level. Upgrade 2 is the timed x2 coin multiplier, bought with crystals.
/// </summary>
public class UpgradeShopPopup : MonoBehaviour {
  public const int MultiplierPrice = 10;
  private const int MultiplierSeconds = 3600;
  private static readonly int[] _coinUpgrades = {1, 3, 4};
  // Upgrade 1 stops at 9, so the crate interval, 10 - upd1lvl, stays above zero.
  private static readonly int[] _topLevel = {0, 9, 0, 10, 10};
  private static readonly long[] _startPrice = {0, 100, 0, 200, 500};

  public GameController GameController;
  public Text Price1Text;
  public Text Price2Text;
  public Text Price3Text;
  public Text Price4Text;

  private static ref int Level(int upgrade) {
    var profile = BaseProfile.instance;
    if (upgrade == 1) return ref profile.upd1lvl;
    if (upgrade == 3) return ref profile.upd3lvl;
    return ref profile.upd4lvl;
  }

  private static bool IsTop(int upgrade) {
    return Level(upgrade) >= _topLevel[upgrade];
  }

  /// <summary>Four times the price with each level.</summary>
  private static long GetPrice(int upgrade) {
    return _startPrice[upgrade] << (2 * Level(upgrade));
  }

  public void Init() {
    Price1Text.text = PriceLabel(1);
    Price2Text.text = MultiplierPrice.ToString();
    Price3Text.text = PriceLabel(3);
    Price4Text.text = PriceLabel(4);
  }

  private static string PriceLabel(int upgrade) {
    return IsTop(upgrade) ? "MAX" : GameController.FormatPrice(GetPrice(upgrade));
  }

  public bool CheckIsUpgradeAvailable() {
    return _coinUpgrades.Any(u => !IsTop(u) && BaseProfile.instance.coins >= GetPrice(u));
  }

  public void BuyUpgrade(int upgrade) {
    var profile = BaseProfile.instance;
    if (!_coinUpgrades.Contains(upgrade) || IsTop(upgrade) || profile.coins < GetPrice(upgrade))
      return;

    profile.coins -= GetPrice(upgrade);
    Level(upgrade)++;
    if (upgrade == 1) GameController.SetCrateAppearTime();
    Bought();
    if (GameController.isTutor) {
      GameController.CloseUpgradeShop();
      GameController.TutorStep4();
    }
  }

  public void BuyMultiplier() {
    var profile = BaseProfile.instance;
    if (profile.crystalls < MultiplierPrice) return;

    profile.crystalls -= MultiplierPrice;
    profile.multiplierEndTimestamp =
            Math.Max(profile.multiplierEndTimestamp, GameController.GetCurrentTime()) + MultiplierSeconds;
    CheckTimer();
    Bought();
  }

  private void Bought() {
    GameController.shopBuy.Play();
    GameController.SetScore();
    GameController.ShowLevelsButtons();
  }

  /// <summary>The multiplier runs until the saved end time, and is checked again then.</summary>
  public void CheckTimer() {
    var secondsLeft = BaseProfile.instance.multiplierEndTimestamp - GameController.GetCurrentTime();
    GameController.isMultiplierScore = secondsLeft > 0;
    GameController.MultiplierIcon.SetActive(secondsLeft > 0);
    if (secondsLeft > 0) DOTween.Sequence().AppendInterval(secondsLeft).OnComplete(CheckTimer);
  }
}
