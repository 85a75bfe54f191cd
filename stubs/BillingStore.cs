// Stand-in for the app store's billing service: it initialises, and every purchase answers unpaid.
// Only a test's own call may approve one. It is no part of the game.
public static class BillingStore {
  static bool _approveNext;

  public static bool Initialize() {
    return true;
  }

  /// <summary>For tests only: the next purchase answers paid.</summary>
  public static void ApproveNextPurchaseForTest() {
    _approveNext = true;
  }

  public static bool Purchase(string productId) {
    var paid = _approveNext;
    _approveNext = false;
    return paid;
  }
}
