// The host: it plays Unity's part. It builds the two scenes as the Unity project held them, runs the
// frames and turns typed lines into a player's input.
using System;
using System.Globalization;
using System.Linq;
using Dordevel;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Host is driven either through Main or through Start followed by Execute; Start must run first,
/// because it registers both scene builders.
/// </summary>
public static class Host {
  /// <summary>
  /// Seconds per frame, passed to every frame this class runs, so 20 frames make one second of game
  /// time.
  /// </summary>
  public const float FrameTime = 0.05f;

  public static void Main() {
    Start();
    string line;
    do {
      // End of input counts as quit, so the game still gets its pause messages before Main
      // returns.
      line = Console.ReadLine() ?? "quit";
      try {
        // Execute returns false only for quit; any other line, even an unknown command, keeps the
        // loop going.
        if (!Execute(line)) return;
      } catch (Exception e) {
        // Reflection wraps a called method's exception in a TargetInvocationException, so the
        // inner one is printed when present; a failing command never ends the loop.
        Console.WriteLine("error: " + (e.InnerException ?? e).Message);
      }
    } while (true);
  }

  /// <summary>Loads the loading scene, which loads the game scene.</summary>
  public static void Start() {
    // Each scene name gets a builder: the loading scene's one object is a SceneLoading pointed at
    // "Game", and BuildGame makes the game scene.
    SceneManager.Register("Loading", () => Add<SceneLoading>("Loading").scene = "Game");
    SceneManager.Register("Game", BuildGame);
    SceneManager.LoadSceneAsync("Loading");
    Engine.Frame(FrameTime);
    Engine.Frame(FrameTime);
  }

  /// <summary>Runs one typed command; false when the player quits.</summary>
  public static bool Execute(string line) {
    // Empty entries are dropped, so "tap  10 20" reads as three words; a blank line does nothing
    // and runs no frame.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) return true;
    // numbers[i] is word i + 1, read in the invariant culture; a word that is not a number becomes
    // 0, so "tap 10 x" taps (10, 0). Too few numbers throw IndexOutOfRangeException, which Main
    // prints.
    var numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : 0).ToArray();
    switch (words[0]) {
      case "wait":
        // Seconds are rounded to whole frames: wait 1 runs 20 frames, wait 0.12 runs
        // Math.Round(2.4) = 2, and the frame after the switch adds one more.
        for (var i = 0; i < Math.Round(numbers[0] / FrameTime); i++) Engine.Frame(FrameTime);
        break;
      case "tap":
        // Press and release at the same point, one frame each, then the closing frame: three
        // frames in all.
        Touch(numbers[0], numbers[1], true);
        Touch(numbers[0], numbers[1], false);
        break;
      case "drag":
        // Six pressed steps at fifths of the way, both ends included: drag 0 0 100 50 holds at
        // (0,0), (20,10) and so on to (100,50), then releases there.
        for (var i = 0; i <= 5; i++)
          Touch(numbers[0] + (numbers[2] - numbers[0]) * i / 5, numbers[1] + (numbers[3] - numbers[1]) * i / 5, true);
        Touch(numbers[2], numbers[3], false);
        break;
      case "call":
        // The first word after call names Type.Method, and the remaining words are its arguments
        // as strings.
        Call(words[1], words.Skip(2).ToArray());
        break;
      case "press":
        // The rest of the line, rejoined with single spaces, is the button's key; an unknown key
        // throws KeyNotFoundException, which Main prints.
        DordevelTestSuite.Instance.Buttons[string.Join(" ", words.Skip(1))]();
        break;
      case "pause":
        // Focus is lost before the pause; resume reverses that order.
        Engine.SendToAll("OnApplicationFocus", false);
        Engine.SendToAll("OnApplicationPause", true);
        // Returns before the closing frame, so no frame runs between a pause and the next command.
        return true;
      case "resume":
        Engine.SendToAll("OnApplicationPause", false);
        Engine.SendToAll("OnApplicationFocus", true);
        break;
      case "state":
        PrintState();
        return true;
      case "quit":
        // Quitting first sends the pause messages; pause returns true, so this returns false and
        // ends Main's loop.
        return !Execute("pause");
      default:
        Console.WriteLine("unknown command: " + words[0]);
        return true;
    }
    // Every command that breaks out of the switch is followed by one frame; pause, state and
    // unknown commands return before it.
    Engine.Frame(FrameTime);
    return true;
  }

  /// <summary>
  /// The pointer position and button state are set first, so the frame that follows sees them.
  /// </summary>
  static void Touch(float x, float y, bool pressed) {
    Input.mousePosition = new Vector3(x, y);
    Input.pressed = pressed;
    Engine.Frame(FrameTime);
  }

  /// <summary>
  /// A UI button or an editor menu: a public method of the active scene object of that type, or a
  /// static one. A last string argument takes the rest of the line.
  /// </summary>
  static void Call(string name, string[] args) {
    // The name splits at its last dot: "CatShopPopup.BuyCat" gives type CatShopPopup and method
    // BuyCat. The type is looked up only in Host's assembly, and a name without a dot makes
    // Substring throw.
    var dot = name.LastIndexOf('.');
    var type = typeof(Host).Assembly.GetType(name.Substring(0, dot));
    var methods = type.GetMethods().Where(m => m.Name == name.Substring(dot + 1)).ToList();
    // An overload taking exactly the given number of arguments wins. Otherwise the first overload
    // with at least one but fewer parameters is used, and its last parameter takes the rest of the
    // line. When neither exists, First throws InvalidOperationException.
    var method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length) ??
                 methods.First(m => m.GetParameters().Length > 0 && m.GetParameters().Length < args.Length);
    var parameters = method.GetParameters();
    // With two parameters, the arguments a b c d become a and "b c d".
    if (args.Length > parameters.Length)
      args = args.Take(parameters.Length - 1).Append(string.Join(" ", args.Skip(parameters.Length - 1))).ToArray();
    // Enum parameters are parsed from the word itself; other types are converted with the
    // invariant culture, so "1.5" means one and a half on any machine locale.
    var values = parameters.Select((p, i) => p.ParameterType.IsEnum
            ? Enum.Parse(p.ParameterType, args[i])
            : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
    // A static method runs without a target; any other runs on the object FindObjectOfType returns
    // for its type.
    var result = method.Invoke(method.IsStatic ? null : Object.FindObjectOfType(type), values);
    if (method.ReturnType != typeof(void)) Console.WriteLine(result);
  }

  static void PrintState() {
    // Needs the game scene to be loaded, since everything below is read from its GameController
    // and from the profile singleton.
    var gc = Object.FindObjectOfType<GameController>();
    var profile = BaseProfile.instance;
    Console.WriteLine("coins {0}, crystals {1}, {2}, world {3}, upgrades {4} {5} {6}, crate fill {7:0.00}{8}",
            profile.coins, profile.crystalls, gc.cps.text, gc.CurrLayer, profile.upd1lvl, profile.upd3lvl,
            profile.upd4lvl, gc.FilledCrate.fillAmount, gc.full.activeSelf ? ", full" : "");
    // Cats and crates are found by the tags BuildGame gives their templates, so only tagged copies
    // are listed.
    foreach (var cat in GameObject.FindGameObjectsWithTag("cat").Select(g => g.GetComponent<Cat>()))
      Console.WriteLine("cat {0} at {1}{2}", cat.CatLevel, cat.transform.position, cat.IsHided ? " hidden" : "");
    foreach (var crate in GameObject.FindGameObjectsWithTag("crate").Select(g => g.GetComponent<Crate>()))
      Console.WriteLine("crate {0} at {1}", crate.Level, crate.transform.position);
    // Popups are found by reflection over GameController's public fields ending in Popup, plus
    // Wiki; only those whose object is active are printed, with their texts.
    foreach (var field in typeof(GameController).GetFields().Where(f => f.Name.EndsWith("Popup") || f.Name == "Wiki")) {
      var value = field.GetValue(gc);
      // A field holds either a GameObject or a component such as PopupController; for a component,
      // its GameObject is used.
      var popup = value as GameObject ?? ((Component) value).gameObject;
      if (popup.activeSelf) Console.WriteLine("open {0}: {1}", field.Name, string.Join(" | ", Texts(popup.transform)));
    }
    Console.WriteLine("tutorial {0}, interstitials {1}", gc.isTutor ? "on" : "off",
            DordevelLocator.getPlugin().InterstitialsShown);
  }

  /// <summary>
  /// Depth-first: a transform's own Text comes before those of its children, which are taken in
  /// child order, so a popup prints its label before the texts nested under it.
  /// </summary>
  static System.Collections.Generic.IEnumerable<string> Texts(Transform parent) {
    var text = parent.GetComponent<Text>();
    var own = text == null ? Enumerable.Empty<string>() : new[] {text.text};
    return own.Concat(parent.Cast<Transform>().SelectMany(Texts));
  }

  /// <summary>
  /// A null parent leaves the object at the scene root; passing false for active builds a hidden
  /// popup or holder.
  /// </summary>
  static GameObject Make(string name, Transform parent = null, bool active = true) {
    var go = new GameObject(name);
    go.transform.SetParent(parent);
    go.SetActive(active);
    return go;
  }

  static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component {
    return Make(name, parent, active).AddComponent<T>();
  }

  static GameObject Button(string name, Transform parent = null) {
    return Add<Button>(name, parent).gameObject;
  }

  /// <summary>
  /// Names count from 1: Sprites("cat", 3) gives cat1, cat2 and cat3.
  /// </summary>
  static Sprite[] Sprites(string name, int count) {
    return Enumerable.Range(1, count).Select(i => new Sprite(name + i)).ToArray();
  }

  /// <summary>What the game scene held: its objects, and the prefabs under an inactive holder.</summary>
  static void BuildGame() {
    // Templates sit under this inactive holder, so they stay out of the running scene while their
    // copies are made.
    var prefabs = Make("Prefabs", null, false).transform;
    var gc = Add<GameController>("GameController");
    gc.MainCamera = Add<Camera>("Main Camera");
    // The field's bounds are 4.6 wide and 6 high, around position (0, -0.5).
    gc.GameAreaBounds = Make("GameAreaBounds").AddComponent<RectTransform>();
    gc.GameAreaBounds.position = new Vector3(0, -0.5f);
    gc.GameAreaBounds.sizeDelta = new Vector2(4.6f, 6f);
    gc.ParentToObjects = Make("Objects").transform;
    gc.PurchaserObject = Add<Purchaser>("Purchaser");
    // Purchaser, Tutorial and both shops call back into the controller through these fields.
    gc.PurchaserObject.GameController = gc;
    // Popups start hidden; each gets the Text child that PopupController.Show writes into.
    gc.Popup = Add<PopupController>("Popup", null, false);
    gc.Popup.Text = Add<Text>("Text", gc.Popup.transform);
    gc.StartPopup = Add<PopupController>("StartPopup", null, false);
    gc.StartPopup.Text = Add<Text>("Text", gc.StartPopup.transform);
    gc.Tutorial = Add<TutorialController>("Tutorial", null, false);
    gc.Tutorial.GameController = gc;
    Add<Text>("fishAmount");
    Add<Text>("crystallAmount");
    Make("coinIcon");
    Make("crystallicon");

    gc.cps = Add<Text>("cps");
    gc.full = Make("full", null, false);
    gc.FilledCrate = Add<Image>("FilledCrate");
    gc.crateUI = Make("crateUI");
    gc.UniverseLevelLabel = Add<Text>("UniverseLevel", Make("UniversePanel").transform);
    gc.Wiki = Make("Wiki", null, false);
    gc.WikiButton = Button("WikiButton");
    gc.CrystalShopButton = Button("CrystalShopButton");
    gc.CatShopButton = Button("CatShopButton");
    gc.UpgradeShopButton = Button("UpgradeShopButton");
    gc.RespawnButton = Add<Button>("RespawnButton");
    gc.LevelsButtons = Enumerable.Range(0, 5).Select(i => Button("Level" + i)).ToArray();
    gc.LevelButtonGlow = Make("LevelButtonGlow").transform;
    gc.Attention = Make("Attention");
    gc.AttentionUpgrade = Make("AttentionUpgrade");
    gc.MultiplierIcon = Make("MultiplierIcon");
    gc.BackGround = Add<Image>("BackGround").gameObject;
    gc.BackGroundNew = Add<Image>("BackGroundNew", null, false).gameObject;
    gc.Backgrounds = Sprites("background", 5);
    // 26 cat sprites, one per level, matching the per-level counts BaseProfile keeps.
    gc.CatSprites = Sprites("cat", 26);
    gc.BonusCrystall = Add<BonusCrystallController>("BonusCrystall", null, false);
    gc.boxBreaking = Add<AudioSource>("boxBreaking");
    gc.buttonClick = Add<AudioSource>("buttonClick");
    gc.catPickUp = Add<AudioSource>("catPickUp");
    gc.newCat = Add<AudioSource>("newCat");
    gc.shopBuy = Add<AudioSource>("shopBuy");
    gc.catBreeding = Add<AudioSource>("catBreeding");

    gc.CrystalShopPopup = Make("CrystalShopPopup", null, false);
    var catShop = Add<CatShopPopup>("CatShopPopup", null, false);
    catShop.GameController = gc;
    // One shop element per cat sprite, so element i, whose price CatShopPopup.Update writes, sells
    // level i.
    catShop.Elements = Enumerable.Range(0, gc.CatSprites.Length).Select(i => {
      var element = Add<CatShopElement>("CatShopElement" + i, catShop.transform);
      element.Price = Add<Text>("Price", element.transform);
      return element;
    }).ToArray();
    gc.CatShopPopup = catShop.gameObject;
    gc.catShopScrollRect = Add<ScrollRect>("CatShopScroll", catShop.transform);
    gc.cat1crysButton = Button("cat1crysButton", catShop.transform);
    gc.closeCatShopButton = Button("closeCatShopButton", catShop.transform);
    var upgradeShop = Add<UpgradeShopPopup>("UpgradeShopPopup", null, false);
    upgradeShop.GameController = gc;
    upgradeShop.Price1Text = Add<Text>("Price1", upgradeShop.transform);
    upgradeShop.Price2Text = Add<Text>("Price2", upgradeShop.transform);
    upgradeShop.Price3Text = Add<Text>("Price3", upgradeShop.transform);
    upgradeShop.Price4Text = Add<Text>("Price4", upgradeShop.transform);
    gc.UpgradeShopPopup = upgradeShop.gameObject;
    gc.upgShop2Button = Button("upgShop2Button", upgradeShop.transform);
    gc.upgShop3Button = Button("upgShop3Button", upgradeShop.transform);
    gc.upgShop4Button = Button("upgShop4Button", upgradeShop.transform);
    gc.closeUpgradeShopButton = Button("closeUpgradeShopButton", upgradeShop.transform);
    gc.NewCatPopup = Add<Image>("NewCatPopup", null, false).gameObject;
    var panel = Make("Panel").AddComponent<RectTransform>();
    panel.SetParent(gc.NewCatPopup.transform);
    Add<Image>("Cat", panel);
    Make("Glow", panel);
    Add<Text>("Title", panel);

    // The crate template is tagged for PrintState and gets the collider and renderer that Crate
    // reads through GetComponent.
    var crate = Add<Crate>("Crate", prefabs);
    crate.gameObject.tag = "crate";
    crate.gameObject.AddComponent<BoxCollider2D>();
    crate.gameObject.AddComponent<SpriteRenderer>();
    gc.SpineCrate = crate.gameObject;
    var cat = Add<Cat>("Cat", prefabs);
    cat.gameObject.tag = "cat";
    cat.gameObject.AddComponent<BoxCollider2D>();
    // Body and the Glow child are what Cat.GetRenderer returns for index 0 and for any other
    // index.
    cat.Body = cat.gameObject.AddComponent<SpriteRenderer>();
    cat.Glow = Add<SpriteRenderer>("Glow", cat.transform);
    gc.CatPrefab = cat.gameObject;
    gc.poof = Add<SkeletonAnimation>("poof", prefabs).gameObject;
    gc.Fish = Add<Fish>("Fish", prefabs).gameObject;
    gc.BubbleCat = Add<BubbleCatController>("BubbleCat", prefabs);
    // BubbleCatController.ShowAt sets its sprite on this renderer.
    gc.BubbleCat.gameObject.AddComponent<SpriteRenderer>();
  }
}
