using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The player's progress, loaded on first use and saved as XML under Application.persistentDataPath.
/// Per-level counts are read and written by the 1-based level number.
/// </summary>
public class BaseProfile {
  // A new player can pay for the tutorial's first cat (10) and first upgrade (100).
  public const long StartCoins = 110;
  private const int LevelsCount = 26;
  private static BaseProfile _instance;

  public int sessionsCount;
  public int firstLaunch = 1;
  public long coins = StartCoins;
  public int crystalls;
  public int upd1lvl;
  public int upd3lvl;
  public int upd4lvl;
  public int UniverseLevel;
  public int isTransitionOpen;
  public int MaxLevelCatUpgrade;
  public int catsOpened;
  public int cps;
  public long lastTimestamp;
  public long lastCrateGeneratedTimestamp;
  public long multiplierEndTimestamp;
  public int[] catsAtGame = new int[LevelsCount];
  public int[] cratesAtGame = new int[LevelsCount];
  public int[] catsPurchased = new int[LevelsCount];

  public static BaseProfile instance {
    get { return _instance ?? (_instance = Load()); }
    set { _instance = value; }
  }

  private static string SavePath {
    get { return Path.Combine(Application.persistentDataPath, "profile.xml"); }
  }

  private static BaseProfile Load() {
    if (!File.Exists(SavePath)) return new BaseProfile();
    using (var stream = File.OpenRead(SavePath))
      return (BaseProfile) new XmlSerializer(typeof(BaseProfile)).Deserialize(stream);
  }

  public void forceSave() {
    Directory.CreateDirectory(Application.persistentDataPath);
    using (var stream = File.Create(SavePath))
      new XmlSerializer(typeof(BaseProfile)).Serialize(stream, this);
  }

  /// <summary>catsOpened is kept at least the highest level among the saved cats.</summary>
  public void CheckProgress() {
    for (var level = LevelsCount - 1; level > catsOpened; level--) {
      if (catsAtGame[level] > 0) {
        catsOpened = level;
        break;
      }
    }
    forceSave();
  }

  public int GetCatAtGame(int number) { return catsAtGame[number - 1]; }
  public void SetCatAtGame(int number, int count) { catsAtGame[number - 1] = count; }
  public int GetCrateAtGame(int number) { return cratesAtGame[number - 1]; }
  public void SetCrateAtGame(int number, int count) { cratesAtGame[number - 1] = count; }
  public int GetCatPurchased(int number) { return catsPurchased[number - 1]; }
  public void SetCatPurchased(int number, int count) { catsPurchased[number - 1] = count; }
}
