using System;
using System.IO;
using System.Linq;
using Dordevel;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The game, played through the host's scene builder, frames and typed commands.</summary>
public class GameTests : IDisposable {
  /// <summary>
  /// xUnit creates a new instance for each test, so each test gets its own folder, and Dispose
  /// deletes it with its contents.
  /// </summary>
  private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
  private GameController _gc;

  public GameTests() {
    Application.persistentDataPath = _dir;
    Application.dataPath = Path.Combine(_dir, "Assets");
    // Clearing the singleton keeps a profile from an earlier test out of this one.
    BaseProfile.instance = null;
    // A fixed seed makes the game's random choices the same on every run.
    UnityEngine.Random.InitState(7);
  }

  public void Dispose() {
    Directory.Delete(_dir, true);
  }

  /// <summary>A player past the tutorial.</summary>
  private static BaseProfile Returning() {
    BaseProfile.instance.firstLaunch = 0;
    return BaseProfile.instance;
  }

  private void Start() {
    Host.Start();
    // Looked up after the boot, because the game scene only exists after Host.Start.
    _gc = Object.FindObjectOfType<GameController>();
  }

  private static void Run(params string[] lines) {
    foreach (var line in lines) Host.Execute(line);
  }

  private static string At(Component c) {
    // Invariant formatting keeps the decimal point a dot in any culture, so the command text
    // parses the same way. A cat at (-1, 0) gives "-1 0".
    return FormattableString.Invariant($"{c.transform.position.x} {c.transform.position.y}");
  }

  private static Cat[] Cats() {
    return GameObject.FindGameObjectsWithTag("cat").Select(g => g.GetComponent<Cat>()).ToArray();
  }

  private static Crate[] Crates() {
    return GameObject.FindGameObjectsWithTag("crate").Select(g => g.GetComponent<Crate>()).ToArray();
  }

  private Cat[] SpawnCats(params int[] levels) {
    // Cats go at x = 2i - 1, which is -1, 1, 3 and so on. That keeps them apart, so a tap or drag
    // hits only the intended one.
    for (var i = 0; i < levels.Length; i++) _gc.SpawnCat(new Vector3(2f * i - 1, 0, -100), levels[i], false);
    return Cats();
  }

  [Fact]
  public void LoadingSceneLoadsTheGameScene() {
    Start();
    // The loading scene's object is gone because loading a scene first destroys everything.
    Assert.Null(Object.FindObjectOfType<SceneLoading>());
    Assert.Equal(1, BaseProfile.instance.sessionsCount);
  }

  [Fact]
  public void FirstLaunchGoesThroughTheTutorial() {
    Start();
    Run("wait 2");
    // One cat comes from the tutorial crate and one from the shop, which gives the two cats
    // asserted below.
    Run("tap " + At(Crates().Single()), "call GameController.OpenCatShop", "call CatShopPopup.BuyCat 0");
    var cats = Cats();
    Assert.Equal(2, cats.Length);
    Assert.False(_gc.CatShopPopup.activeSelf);
    Run($"drag {At(cats[0])} {At(cats[1])}");
    Assert.True(_gc.NewCatPopup.activeSelf);
    Run("call GameController.CloseUnlockedPopup", "call GameController.OpenUpgradeShop",
        "call UpgradeShopPopup.BuyUpgrade 1", "wait 2");
    Assert.False(_gc.isTutor);
    Assert.Equal(1, BaseProfile.instance.upd1lvl);
    Assert.True(_gc.crateUI.activeSelf);
  }

  [Fact]
  public void CratesComeEveryTenSecondsLessTheUpgrade() {
    Returning();
    Start();
    Run("call GameController.OpenUpgradeShop", "call UpgradeShopPopup.BuyUpgrade 1", "call GameController.CloseUpgradeShop",
        "wait 4.5");
    // The bounds fit an interval near nine seconds: 4.5 / 9 = 0.5. After 4.6 more seconds, 9.1
    // have passed and one crate is expected.
    Assert.InRange(_gc.FilledCrate.fillAmount, 0.45f, 0.55f);
    Assert.Empty(Crates());
    Run("wait 4.6");
    Assert.Single(Crates());
  }

  [Fact]
  public void AFullWorldGetsNoCrate() {
    Returning();
    Start();
    // Fills the world to maxObjNum objects, so the generator has no room left.
    for (var i = 0; i < GameController.maxObjNum; i++) _gc.SpawnCat(Vector3.zero, 0, true);
    Run("wait 11");
    Assert.Empty(Crates());
    Assert.True(_gc.full.activeSelf);
  }

  [Fact]
  public void TappingACrateOpensACatOfItsLevel() {
    Returning().upd4lvl = 2;
    Start();
    Run("wait 11.5");
    Run("tap " + At(Crates().Single()));
    Assert.Empty(Crates());
    Assert.Equal(2, Cats().Single().CatLevel);
    Assert.Equal(0, BaseProfile.instance.GetCrateAtGame(3));
  }

  [Fact]
  public void EqualCatsMergeIntoTheNextLevel() {
    Returning().catsOpened = 3;
    Start();
    var cats = SpawnCats(3, 3);
    Run($"drag {At(cats[0])} {At(cats[1])}");
    Assert.Equal(4, Cats().Single().CatLevel);
    Assert.Equal(new[] {0, 1}, new[] {BaseProfile.instance.GetCatAtGame(4), BaseProfile.instance.GetCatAtGame(5)});
    Assert.True(_gc.NewCatPopup.activeSelf);
    Run("call GameController.CloseUnlockedPopup");
    Assert.False(_gc.NewCatPopup.activeSelf);
  }

  [Fact]
  public void DifferentCatsStayApart() {
    Returning().catsOpened = 5;
    Start();
    var cats = SpawnCats(2, 3);
    Run($"drag {At(cats[0])} {At(cats[1])}");
    Assert.Equal(new[] {2, 3}, Cats().Select(c => c.CatLevel).OrderBy(l => l));
  }

  [Fact]
  public void CatsEarnCoinsAtTheShownRate() {
    Returning().catsOpened = 2;
    Start();
    SpawnCats(2);
    Run("wait 2.05");
    // One level-2 cat earns 4 coins a second, so after 2.05 seconds the profile holds 8 more
    // coins.
    Assert.Equal(BaseProfile.StartCoins + 8, BaseProfile.instance.coins);
    Assert.Equal("4 C/S", _gc.cps.text);
    // The last literal is too big for int, so the array is long[]. For example, 1500 is shown as
    // "1.50K" and 1234567 as "1.23M", with two decimals and a suffix per thousandfold.
    Assert.Equal(new[] {"999", "1.50K", "1.23M", "2.00B", "3.00T"},
        new[] {999, 1500, 1234567, 2000000000, 3000000000000}.Select(GameController.FormatPrice));
  }

  [Fact]
  public void AMergePastTheLastLevelUpgradesTheMaxCat() {
    var profile = Returning();
    profile.catsOpened = 25;
    profile.isTransitionOpen = 4;
    Start();
    Run("call GameController.MoveToLevelButton 4", "wait 1.5");
    var cats = SpawnCats(24, 24);
    _gc.SpawnCat(new Vector3(0, 2, -100), 25, false);
    Run($"drag {At(cats[0])} {At(cats[1])}");
    Assert.Equal(25, Cats().Single().CatLevel);
    Assert.Equal(2, profile.MaxLevelCatUpgrade);
  }

  [Fact]
  public void ANewWorldOpensAndLevelButtonsMoveBetweenWorlds() {
    Returning().catsOpened = 5;
    Start();
    var cats = SpawnCats(0, 5, 5);
    // Merging the two level-5 cats makes a level-6 cat. The test then expects world 1, its level
    // button shown and the level-0 cat hidden.
    Run($"drag {At(cats[1])} {At(cats[2])}", "wait 1.5");
    Assert.Equal(1, _gc.CurrLayer);
    Assert.True(_gc.LevelsButtons[1].activeSelf);
    Assert.True(cats[0].IsHided);
    Run("call GameController.MoveToLevelButton 0", "wait 1.5");
    Assert.Equal(0, _gc.CurrLayer);
    // Back in world 0, ordering by level gives the level-0 cat visible and the level-6 cat hidden.
    Assert.Equal(new[] {false, true}, Cats().OrderBy(c => c.CatLevel).Select(c => c.IsHided));
  }

  [Fact]
  public void CatShopSellsACat() {
    var profile = Returning();
    profile.catsOpened = 5;
    Start();
    Assert.True(_gc.Attention.activeSelf);
    Run("call GameController.OpenCatShop", "call CatShopPopup.BuyCat 1");
    Assert.Equal(1, Cats().Single().CatLevel);
    // Buying cat 1 costs 30 coins from the starting amount.
    Assert.Equal(BaseProfile.StartCoins - 30, profile.coins);
    Assert.False(_gc.Attention.activeSelf);
    Run("call GameController.CloseCatShop");
    Assert.False(_gc.CatShopPopup.activeSelf);
  }

  [Fact]
  public void ShopsBuyNothingTooDearLockedOrAtTheTop() {
    var profile = Returning();
    // 5 coins are too few for either purchase, and upd3lvl 10 is asserted below as unchanged even
    // with enough money.
    profile.coins = 5;
    profile.upd3lvl = 10;
    Start();
    Run("call GameController.OpenCatShop", "call CatShopPopup.BuyCat 0", "call GameController.CloseCatShop",
        "call GameController.OpenUpgradeShop", "call UpgradeShopPopup.BuyUpgrade 1");
    profile.coins = 1000000;
    Run("call UpgradeShopPopup.BuyUpgrade 3", "call GameController.CloseUpgradeShop", "call GameController.OpenCatShop",
        "call CatShopPopup.BuyCat 1");
    Assert.Empty(Cats());
    Assert.Equal(new[] {0, 10}, new[] {profile.upd1lvl, profile.upd3lvl});
    Assert.Equal(1000000, profile.coins);
  }

  [Fact]
  public void UpgradeShopSellsUpgradesAndTheTimedMultiplier() {
    var profile = Returning();
    profile.coins = 700;
    profile.crystalls = UpgradeShopPopup.MultiplierPrice;
    Start();
    SpawnCats(0);
    Assert.True(_gc.AttentionUpgrade.activeSelf);
    Run("call GameController.OpenUpgradeShop", "call UpgradeShopPopup.BuyUpgrade 4",
        "call UpgradeShopPopup.BuyUpgrade 3", "call UpgradeShopPopup.BuyMultiplier");
    // The 700 coins are spent exactly on upgrades 4 and 3, and the crystals exactly on the
    // multiplier.
    Assert.Equal(new long[] {1, 1, 0, 0}, new long[] {profile.upd4lvl, profile.upd3lvl, profile.coins, profile.crystalls});
    Assert.False(_gc.AttentionUpgrade.activeSelf);
    Assert.True(_gc.isMultiplierScore && _gc.MultiplierIcon.activeSelf);
    Assert.Equal("2 C/S", _gc.cps.text);
    Run("call GameController.CloseUpgradeShop");
    // A timestamp one second in the past makes CheckTimer find the multiplier over.
    profile.multiplierEndTimestamp = GameController.GetCurrentTime() - 1;
    _gc.UpgradeShopPopup.GetComponent<UpgradeShopPopup>().CheckTimer();
    Assert.False(_gc.isMultiplierScore || _gc.MultiplierIcon.activeSelf);
  }

  [Fact]
  public void CrystalShopSellsOnlyWhatThePlayerPaysForAndRefusesWithoutAStore() {
    Returning();
    Start();
    Run("call GameController.OpenCrystalShop", "call Purchaser.BuyCrystals 100");
    Assert.Equal(0, BaseProfile.instance.crystalls);
    Assert.True(_gc.CrystalShopPopup.activeSelf);
    // Only the purchase after this call is approved, so the first BuyCrystals above added nothing.
    BillingStore.ApproveNextPurchaseForTest();
    Run("call Purchaser.BuyCrystals 100");
    Assert.Equal(100, BaseProfile.instance.crystalls);
    Assert.False(_gc.CrystalShopPopup.activeSelf);
    Purchaser.IsShopAvailable = false;
    Run("call GameController.OpenCrystalShop");
    Assert.False(_gc.CrystalShopPopup.activeSelf);
    Assert.Equal(Localizator.s("unable_show_shop"), _gc.Popup.Text.text);
  }

  [Fact]
  public void UniverseResetNeedsFourMaxCatUpgrades() {
    var profile = Returning();
    profile.MaxLevelCatUpgrade = 3;
    Start();
    SpawnCats(0);
    Run("call GameController.RespawnUniverse", "call PopupController.Ok");
    Assert.Single(Cats());
    profile.MaxLevelCatUpgrade = 4;
    Run("call GameController.RespawnUniverse", "call PopupController.Ok");
    Assert.Empty(Cats());
    // The reset leaves 30 crystals, no coins, universe level 1 and no max-cat upgrades.
    Assert.Equal(new long[] {30, 0, 1, 0}, new long[] {profile.crystalls, profile.coins, profile.UniverseLevel, profile.MaxLevelCatUpgrade});
    Assert.Equal("Universe 1", _gc.UniverseLevelLabel.text);
  }

  [Fact]
  public void TheNextStartRestoresCatsAndCratesAndCountsTheSession() {
    Returning();
    Start();
    SpawnCats(0);
    Run("wait 11", "quit");
    // Clearing the singleton makes the second Start read the profile saved to the temporary folder
    // by "quit".
    BaseProfile.instance = null;
    Start();
    Assert.Equal(0, Cats().Single().CatLevel);
    Assert.Single(Crates());
    Assert.Equal(2, BaseProfile.instance.sessionsCount);
  }

  [Fact]
  public void OfflineRewardIsCappedAndItsPopupAddsHalf() {
    var profile = Returning();
    profile.coins = 0;
    profile.cps = 10;
    profile.upd3lvl = 1;
    profile.lastTimestamp = GameController.GetCurrentTime() - 100000;
    profile.lastCrateGeneratedTimestamp = GameController.GetCurrentTime() - 35;
    Start();
    // 90000 coins at 10 per second is 9000 seconds' worth, far less than the 100000 seconds away.
    Assert.Equal(90000, profile.coins);
    // The 35 seconds since the last crate give three crates, each placed inside GameArea.
    Assert.Equal(3, Crates().Length);
    Assert.All(Crates(), c => Assert.InRange(c.transform.position.y, GameController.GameArea.yMin, GameController.GameArea.yMax));
    Run("call PopupController.Ok");
    // Ok adds half of the offline reward: 90000 + 45000 = 135000.
    Assert.Equal(135000, profile.coins);
  }

  [Fact]
  public void InterstitialsComeAfterFiveToTenCountedActions() {
    Returning();
    Start();
    // The plugin is static and shared by every test, so shows are counted from this starting
    // value.
    var shown = DordevelLocator.getPlugin().InterstitialsShown;
    for (var i = 0; i < 9; i++) {
      Run("call GameController.OpenUpgradeShop", "call GameController.CloseUpgradeShop");
      // After three open/close pairs no interstitial has been shown yet, and by nine pairs at
      // least one has.
      if (i == 2) Assert.Equal(shown, DordevelLocator.getPlugin().InterstitialsShown);
    }
    Assert.True(DordevelLocator.getPlugin().InterstitialsShown > shown);
  }

  [Fact]
  public void DebugButtonsAddCoinsCrystalsAndCats() {
    Returning();
    Start();
    Run("press Add 100B Coins", "press Add 1000 Crystals", "press Spawn cat 6", "press Spawn cat 12",
        "press Spawn cat 18", "press Spawn MAX cat");
    // "Add 100B Coins" adds 100000000000 to the starting coins.
    Assert.Equal(BaseProfile.StartCoins + 100000000000, BaseProfile.instance.coins);
    Assert.Equal(1000, BaseProfile.instance.crystalls);
    // "Spawn MAX cat" gives a level-25 cat.
    Assert.Equal(new[] {6, 12, 18, 25}, Cats().Select(c => c.CatLevel).OrderBy(l => l));
  }

  [Fact]
  public void TheWikiOpens() {
    Returning();
    Start();
    Run("call GameController.ShowWiki");
    Assert.True(_gc.Wiki.activeSelf);
  }

  private string StringsXml(string folder, string name) {
    // The file lives under Application.dataPath, set to the temporary folder. "values" holds the
    // English name and "values-fr" the French one.
    var path = Path.Combine(Application.dataPath, "Plugins/Android/res", folder, "strings.xml");
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    File.WriteAllText(path, $"<resources><string name=\"app_name\">{name}</string></resources>");
    return path;
  }

  [Fact]
  public void AppNameIsReadAndWrittenForItsLanguageOnly() {
    var english = StringsXml("values", "Cats");
    StringsXml("values-fr", "Chats");
    StringsXml("values-de", "Katzen");
    ApplicationNameXMLParser.SetNameToXml(SystemLanguage.French, "Chats Fusion");
    Assert.Equal("Chats Fusion", ApplicationNameXMLParser.GetNameToField(SystemLanguage.French));
    Assert.Equal("Cats", ApplicationNameXMLParser.GetNameToField(SystemLanguage.English));
    // Setting the French name leaves the English file's text as it was.
    Assert.Contains(">Cats<", File.ReadAllText(english));
    Assert.Equal("Katzen", ApplicationNameXMLParser.GetNameToField(SystemLanguage.German));
  }

  [Fact]
  public void AMissingStringsXmlGivesNoNameAndIsNotWritten() {
    // With no strings.xml the name is an empty string, and setting it creates no file.
    Assert.Equal("", ApplicationNameXMLParser.GetNameToField(SystemLanguage.German));
    ApplicationNameXMLParser.SetNameToXml(SystemLanguage.German, "Katzen");
    Assert.False(File.Exists(Path.Combine(Application.dataPath, "Plugins/Android/res/values-de/strings.xml")));
  }

  [Fact]
  public void SetBundleIdRewritesBundleIdAndKeepsTheOtherVariables() {
    // The file sits in the temporary folder, the parent of Application.dataPath set in the
    // constructor.
    var path = Path.Combine(_dir, ".gitlab-ci.yml");
    File.WriteAllText(path, "variables:\n  BUNDLE_ID: com.example.old\n  BUILD_TARGET: Android\n");
    YAMLBuildProjectParser.SetBundleID("com.example.new");
    // TrimEnd plus one newline makes the check independent of how many line breaks the writer adds
    // at the end.
    Assert.Equal("variables:\n  BUNDLE_ID: com.example.new\n  BUILD_TARGET: Android\n", File.ReadAllText(path).TrimEnd() + "\n");
  }
}
