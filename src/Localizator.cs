using System.Collections.Generic;

/// <summary>
/// The game's English texts; any other key, such as a cat sprite's name, comes back as itself.
/// </summary>
public static class Localizator {
  private static readonly Dictionary<string, string> _texts = new Dictionary<string, string> {
    {"universe_level", "Universe {0}"},
    {"c_s", "{0} C/S"},
    {"offline_reward", "Your cats earned {0} coins while you were away. OK adds half as much again!"},
    {"rooted_device", "The shop is not available on a rooted device."},
    {"unable_show_shop", "The shop is not available now. Please try again later."},
    {"respawn_message", "Reset the universe? Your cats and coins are lost and you get 30 crystals."},
    {"respawn_message_info", "Upgrade the max cat 4 times to reset the universe."}
  };

  public static string s(string key) {
    string text;
    return _texts.TryGetValue(key, out text) ? text : key;
  }
}
