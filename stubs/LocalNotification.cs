// Stand-in for the device's local notifications: there is no device, so nothing is scheduled. It is
// no part of the game.
public static class LocalNotification {
  public static void CancelNotification(int id) {
  }

  public static void CancelAllNotifications() {
  }
}
