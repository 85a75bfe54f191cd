// Stand-in for the maker's SDK (Dordevel): the debug test suite keeps its buttons for the host to
// press by label, and the ad service only prints and counts the interstitials it is asked to show.
// It is no part of the game.
using System;
using System.Collections.Generic;

namespace Dordevel {
  public class DordevelTestSuite {
    public static DordevelTestSuite Instance { get; } = new DordevelTestSuite();
    public Dictionary<string, Action> Buttons { get; } = new Dictionary<string, Action>();

    public void AddButton(string label, Action action) {
      Buttons[label] = action;
    }
  }

  public class AdPlugin {
    public int InterstitialsShown;

    public void ShowInterstitial() {
      InterstitialsShown++;
      Console.WriteLine("interstitial shown");
    }
  }

  public static class DordevelLocator {
    static AdPlugin _plugin = new AdPlugin();

    public static AdPlugin getPlugin() {
      return _plugin;
    }
  }
}
