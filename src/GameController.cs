/*
 * Runs the play field of a cat-merging idle game: crates appear on a timer and open into cats when
 * tapped, two cats of the same level dropped on each other become one cat a level higher, and cat
 * levels are grouped six to a layer that the player switches between. All progress lives in
 * BaseProfile. Start restores the cats and crates, pays the offline reward and catches up missed
 * crates, and the focus and pause handlers save timestamps for the next launch. The _cats and
 * _crates lists and CurrLayer are the shared state. SpawnCat, ShowLayer, MoveToLevel and the
 * per-frame Update all read and rewrite them to decide what is visible and clickable. Shop, popup
 * and tutorial methods lock or unlock buttons and colliders around these flows and count toward an
 * interstitial ad shown every 5 to 10 qualifying actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Dordevel;
using Spine;
using Spine.Unity;

public class GameController : MonoBehaviour {
  #region static
  /// <summary>
  /// Epoch for GetCurrentTime. Every timestamp saved in the profile is a count of seconds since
  /// this date, so changing it would shift all stored times.
  /// </summary>
  public static readonly DateTime BaseDateTime = new DateTime(2000, 1, 1);
  public static GameObject[] FishSprites = new GameObject[30];
  /// <summary>
  /// World-space rectangle that resurrected cats are placed in. It stays at this default until
  /// CalculateGameArea replaces it in Start.
  /// </summary>
  public static Rect GameArea = new Rect(0f, 0f, 2f, 2f);
  #endregion

  public Camera MainCamera;
  public Purchaser PurchaserObject;

  public PopupController Popup;
  public PopupController StartPopup;

  public Transform ParentToObjects;

  /// <summary>
  /// Recomputed every Update as the sum of half of each cat's coin rate. It is copied into the
  /// profile, which is what the offline reward multiplies.
  /// </summary>
  public int cpsValue;
  public Text cps;
  public GameObject full;

  /// <summary>
  /// Index of the layer on screen. Start sets it to -1 before MoveToLevel(0, false) so that the
  /// first move counts as a change and positions the level glow.
  /// </summary>
  public int CurrLayer;

  public GameObject closeCatShopButton;
  public GameObject closeUpgradeShopButton;
  public GameObject cat1crysButton;
  public ScrollRect catShopScrollRect;
  public GameObject upgShop2Button;
  public GameObject upgShop3Button;
  public GameObject upgShop4Button;
  public Text UniverseLevelLabel;

  public GameObject Wiki;
  public GameObject WikiButton;

  public BonusCrystallController BonusCrystall;

  /// <summary>
  /// seq3 is killed, together with the tutorial blink, when a crate is tapped during the tutorial.
  /// seq2 is killed when the first tutorial finishes.
  /// </summary>
  public Sequence seq3;
  public Sequence seq;
  public Sequence seq2;

  public GameObject fingertap;
  public GameObject droppedCat;
  /// <summary>
  /// Set once CalculateOffMoney has run. Until then OnApplicationFocus does not overwrite the saved
  /// timestamp and cps, so the offline period is still intact when the reward is computed.
  /// </summary>
  private bool _isRewardCollected = false;
  /// <summary>
  /// Target for the interstitial counter. _currentInterstitialCounter counts shop openings, layer
  /// moves and unlock popups, and an ad is shown when the two are equal.
  /// </summary>
  private int _interStitialCounter;
  private int _currentInterstitialCounter = 0;
  public GameObject CrystalShopButton;
  public GameObject crateUI;

  public TutorialController Tutorial;
  public bool isTutor = false;

  public AudioSource boxBreaking;
  public AudioSource buttonClick;
  public AudioSource catPickUp;
  public AudioSource newCat;
  public AudioSource shopBuy;
  public AudioSource catBreeding;
  
  public GameObject poof;

  public GameObject[] LevelsButtons;
  public GameObject Attention;
  public GameObject AttentionUpgrade;
  public Transform LevelButtonGlow;

  public Button RespawnButton;
  public GameObject BackGround;
  public GameObject BackGroundNew;
  public Sprite[] Backgrounds;

  public GameObject defaultCanvas;
  public GameObject leftCloud;
  public GameObject rightCloud;

  public GameObject SpineCrate;

  public GameObject CrystalShopPopup;

  public GameObject UpgradeShopButton;
  public GameObject UpgradeShopPopup;
  public GameObject MultiplierIcon;

  public GameObject CatShopButton;
  public GameObject CatShopPopup;

  public GameObject Canvas;

  /// <summary>
  /// Looping pulse on the new-cat popup. CloseUnlockedPopup rewinds and kills it.
  /// </summary>
  private Sequence _newCatSequence;
  public GameObject NewCatPopup;

  private static GameObject _topFish;
  private static GameObject _topCrystall;

  public Image FilledCrate;

  public GameObject Coin;
  public GameObject Fish;

  public Sprite[] CatSprites;
  public GameObject CratePrefab;
  public GameObject CatPrefab;

  /// <summary>
  /// Every cat and crate on the field, across all layers. Per-layer counts of these are capped at
  /// maxObjNum. Entries are removed on merge or tap and cleared on respawn.
  /// </summary>
  private List<Cat> _cats = new List<Cat>();
  private List<Crate> _crates = new List<Crate>();
  
  private float _crateAppearTime; // time left until the next crate appears
  private float _crateTimeFull; // time between two spawn crates
  
  /// <summary>
  /// Set in Start to 1.5 times the orthographic size, which is half the view height. This puts new
  /// crates above the visible top edge.
  /// </summary>
  private float _yCrateSpawnPoint;
  private float _xCrateSpawnPoint;

  /// <summary>
  /// Cap on cats plus crates that belong to one layer, checked by CanCreateCatForLayer.
  /// </summary>
  public const int maxObjNum = 16;

  private static Text _crystallText;
  private static Text _scoreText;
  /// <summary>
  /// Cached copies of the profile's coins and crystals, refreshed together with the labels by
  /// SetScore.
  /// </summary>
  private static long _score;
  private static int _crystall;
  public bool isMultiplierScore = false;

  /// <summary>
  /// True while an animated layer switch runs. While it is set, MoveToLevel, Update and merging
  /// return early.
  /// </summary>
  private bool _isTransitionInProcess = false;

  /// <summary>
  /// Pools created in Start. The fish pool holds 20 under ParentToObjects and is handed to each
  /// cat. The bubble pool holds 5 and shows merged cats that belong to another layer.
  /// </summary>
  private GOStack<Fish> _fishStack;
  private GOStack<Transform> _coinsStack;
  private GOStack<BubbleCatController> _bubbleCatStack;

  /// <summary>
  /// Scale of the coin icon captured once in Start, so the pulse in IncreaseScoreAmount always
  /// returns to it.
  /// </summary>
  private static Vector3 _topFishStartScale;
  public BubbleCatController BubbleCat;

  public static GameObject CoinPrefab;

  public RectTransform GameAreaBounds;

  private int testId = 0;
  /// <summary>
  /// Marks the second tutorial, which guides the player between the level buttons after the first
  /// new layer is unlocked.
  /// </summary>
  private bool isTutor2 = false;

  private void Start() {
    testId = 0;

    // The session count is logged before it is incremented, so the event carries the count of
    // earlier sessions.
    Amplitude.Instance.logEvent("SessionCount",
           new Dictionary<string, object> {{"Value", BaseProfile.instance.sessionsCount}});
    BaseProfile.instance.sessionsCount++;
    BaseProfile.instance.CheckProgress();

    // GameArea has to exist before RecoverCatsAndCrates places cats at random points inside it.
    CalculateGameArea();

    cps.text = cpsValue + "C/S";

    GenerateInterStitialCounter();

    // 1.5 times half the view height puts crate spawns above the top of the screen.
    _yCrateSpawnPoint = Camera.main.orthographicSize;
    _yCrateSpawnPoint *= 1.5f;

    ShowLevelsButtons();
    PurchaserObject.Init();

    // The pools are created before any cat spawns, because SpawnCat passes _fishStack to every
    // cat.
    CoinPrefab = Coin;
    _fishStack = new GOStack<Fish>();
    _fishStack.Init(Fish, ParentToObjects, 20);

    _bubbleCatStack = new GOStack<BubbleCatController>();
    _bubbleCatStack.Init(BubbleCat.gameObject, transform, 5);
    _bubbleCatStack.Reset();

    ShowUniverseLevel();

    // This must precede RecoverCatsAndCrates, which divides the missed time by _crateTimeFull.
    SetCrateAppearTime();

    // A firstLaunch value of 1 starts the tutorial instead of restoring saved objects. Clearing it
    // makes the next launch take the restore path.
    if (BaseProfile.instance.firstLaunch != 1) {
      CalculateOffMoney();
      RecoverCatsAndCrates();
    } else {
      isTutor = true;
      StartCoroutine(StartTutorStep1());
      BaseProfile.instance.firstLaunch = 0;
    }

    _scoreText = GameObject.Find("fishAmount").GetComponent<Text>();
    _crystallText = GameObject.Find("crystallAmount").GetComponent<Text>();
    SetScore();

    _topFish = GameObject.Find("coinIcon");
    _topFishStartScale = _topFish.transform.localScale;
    _topCrystall = GameObject.Find("crystallicon");

    // Each SetAsLastSibling moves the popup to the end of its parent, so the last one called draws
    // on top. Popup ends up above the new-cat popup, which is above the shops.
    UpgradeShopPopup.transform.SetAsLastSibling();
    CrystalShopPopup.transform.SetAsLastSibling();
    CatShopPopup.transform.SetAsLastSibling();
    NewCatPopup.transform.SetAsLastSibling();
    Popup.transform.SetAsLastSibling();

    CurrLayer = -1;
    // Non-animated move to the first layer. Because CurrLayer is -1, the glow is placed on button
    // 0 and ShowLayer hides cats of other layers.
    MoveToLevel(0, false);

    MultiplierIcon.SetActive(false);

    UpgradeShopPopup.GetComponent<UpgradeShopPopup>().CheckTimer();

    
    // Test-suite buttons for adding currency and spawning cats. The "MAX" entry asks for level 25,
    // and SpawnCat clamps any level to the last sprite index.
    DordevelTestSuite.Instance.AddButton("Add 100B Coins", () => {
        BaseProfile.instance.coins += 100000000000;
    });

    DordevelTestSuite.Instance.AddButton("Add 1000 Crystals", () => {
        BaseProfile.instance.crystalls += 1000;
    });
    
    DordevelTestSuite.Instance.AddButton("Spawn cat 6", () => {
        var gc = FindObjectOfType<GameController>();
        gc.SpawnCat(Vector3.zero, 6, false);
    });
    
    DordevelTestSuite.Instance.AddButton("Spawn cat 12", () => {
        var gc = FindObjectOfType<GameController>();
        gc.SpawnCat(Vector3.zero, 12, false);
    });
    
    DordevelTestSuite.Instance.AddButton("Spawn cat 18", () => {
        var gc = FindObjectOfType<GameController>();
        gc.SpawnCat(Vector3.zero, 18, false);
    });
    
    DordevelTestSuite.Instance.AddButton("Spawn MAX cat", () => {
        var gc = FindObjectOfType<GameController>();
        gc.SpawnCat(Vector3.zero, 25, false);
    });
  }

  private void CalculateGameArea() {
    Vector3[] corners = new Vector3[4];
    // GetWorldCorners fills the array as bottom-left, top-left, top-right, bottom-right, so
    // indexes 0 and 2 span the rectangle.
    GameAreaBounds.GetWorldCorners(corners);
    Vector3 bottomLeft = MainCamera.ScreenToWorldPoint(corners[0]);
    Vector3 topRight = MainCamera.ScreenToWorldPoint(corners[2]);
    // The Rect is built from the bottom-left corner as position and the diagonal as size.
    GameArea = new Rect(bottomLeft, topRight - bottomLeft);
    
  }

  private void ShowUniverseLevel() {
    var level = BaseProfile.instance.UniverseLevel;
    // The label's parent panel is shown only after at least one universe respawn.
    if (level > 0) {
      UniverseLevelLabel.transform.parent.gameObject.SetActive(true);
      UniverseLevelLabel.text = String.Format(Localizator.s("universe_level"), level);
    } else {
      UniverseLevelLabel.transform.parent.gameObject.SetActive(false);
    }
  }

  public void ShowLevelsButtons() {
    // isTransitionOpen is the highest layer reached. With a value of 2, buttons 0, 1 and 2 are
    // shown.
    var levels = BaseProfile.instance.isTransitionOpen;
    for (var i = 1; i < LevelsButtons.Length; i++)
      LevelsButtons[i].SetActive(levels >= i);

    // Button 0 and the glow are hidden while only the first layer has been reached, so a new
    // player sees no level buttons.
    LevelsButtons[0].SetActive(levels > 0);
    LevelButtonGlow.gameObject.SetActive(levels > 0);

    // The cat-shop badge appears when CheckIsLastCatBuyed is false.
    Attention.SetActive(!CheckIsLastCatBuyed());
    AttentionUpgrade.SetActive(CheckIsUpgradeAvailable());
  }

  private bool CheckIsUpgradeAvailable() {
    // Init runs before every check so the answer reflects current profile values.
    UpgradeShopPopup.GetComponent<UpgradeShopPopup>().Init();
    return UpgradeShopPopup.GetComponent<UpgradeShopPopup>().CheckIsUpgradeAvailable();
  }

  private void GenerateInterStitialCounter() {
    _currentInterstitialCounter = 0;
    // The int overload of Range excludes the maximum, so an ad comes after 5 to 10 counted
    // actions.
    _interStitialCounter = UnityEngine.Random.Range(5, 11);
  }

  #region Tutorial

  /// <summary>
  /// First tutorial. It waits one frame, hides every shop and side button, and drops a single crate
  /// at the upgrade-driven level. The crate can only be tapped once the pointer has reached its
  /// DropPoint and starts blinking.
  /// </summary>
  private IEnumerator StartTutorStep1() {
    yield return null;

    WikiButton.SetActive(false);
    UpgradeShopButton.SetActive(false);
    CatShopButton.SetActive(false);
    crateUI.SetActive(false);
    CrystalShopButton.SetActive(false);

    // Unlike SpawnCrate, this crate's x is drawn across GameArea.
    _xCrateSpawnPoint = Random.Range(GameArea.xMin, GameArea.xMax);

    var crateObject = Instantiate(SpineCrate,
            new Vector3(_xCrateSpawnPoint, _yCrateSpawnPoint, -100f), Quaternion.identity);
    crateObject.transform.SetParent(ParentToObjects);
    var crate = crateObject.GetComponent<Crate>();
    // This crate is not added to _crates, so it does not count toward the cap and the per-frame
    // collider and visibility pass leaves it alone.
    crate.SetStartState(BaseProfile.instance.upd4lvl,
            GetLayerByLevel(BaseProfile.instance.upd4lvl), true);
    crate.GetCollider().enabled = false;

    Tutorial.StopCycleMove();
    Tutorial.SetPosition(crateObject.transform.position, true);
    Tutorial.Move(new Vector3(crateObject.transform.position.x, crate.DropPoint, 0f),
      () => {
        Tutorial.Blink(5);
        crate.GetCollider().enabled = true;
      }, true);
  }

  public void TutorStep2() {
    // Requires at least two objects tagged "cat". The pointer cycles between the first two found,
    // prompting a merge.
    var cats = GameObject.FindGameObjectsWithTag("cat");
    Tutorial.CycleMove(cats[0].transform.position, cats[1].transform.position, true);
  }

  private void TutorStep3() {
    // Reached from CloseUnlockedPopup during the tutorial. It locks the cat shop and leaves the
    // upgrade button clickable only after the pointer arrives and blinks.
    CatShopButton.GetComponent<Button>().enabled = false;
    UpgradeShopButton.SetActive(true);
    UpgradeShopButton.GetComponent<Button>().enabled = false;
    Vector2 position = UpgradeShopButton.transform.position;
    Tutorial.StopCycleMove();
    Tutorial.Move(position,
      () => {
        UpgradeShopButton.GetComponent<Button>().enabled = true;
        Tutorial.Blink(5);
      }, false);
  }

  /// <summary>
  /// Last tutorial step. It blinks three times on a cat, then restores the buttons and crate UI and
  /// clears isTutor, which lets Update spawn crates again.
  /// </summary>
  public void TutorStep4() {
    var cat = GameObject.FindGameObjectWithTag("cat");
    Tutorial.StopMove();
    Tutorial.SetPosition(cat.transform.position, true);
    Tutorial.Blink(3, () => {
      seq2.Kill(false);
      Tutorial.SetPosition(new Vector2(UpgradeShopButton.transform.position.x, _yCrateSpawnPoint), true);
      UpgradeShopButton.GetComponent<Button>().enabled = true;
      CatShopButton.GetComponent<Button>().enabled = true;
      crateUI.SetActive(true);
      WikiButton.SetActive(true);
      isTutor = false;
      Amplitude.Instance.logEvent("TutorialComplete");
    });
  }

  /// <summary>
  /// Second tutorial, traced through a first unlock of layer 1. SpawnCat moves to layer 1 and calls
  /// this with fromSpawn true, which locks four buttons and points at button 0. Tapping button 0
  /// moves to layer 0, and this branch then points at button 1. Tapping button 1 returns to layer 1
  /// and unlocks everything. The level buttons themselves are never locked.
  /// </summary>
  public void TutorNewWorld(bool fromSpawn = false) {
    if (CurrLayer == 1) {
        if (fromSpawn) {
          isTutor2 = true;
          UpgradeShopButton.GetComponent<Button>().enabled = false;
          CatShopButton.GetComponent<Button>().enabled = false;
          CrystalShopButton.GetComponent<Button>().enabled = false;
          WikiButton.GetComponent<Button>().enabled = false; 
          // The pointer starts 400 units left and 100 below the button, then slides onto it.
          Tutorial.SetPosition(LevelsButtons[0].transform.position + new Vector3(-400, -100, 0), false);
          Tutorial.Move(LevelsButtons[0].transform.position, () => {
            Tutorial.Blink(5);
          });
        } else {
          if (isTutor2) {
            UpgradeShopButton.GetComponent<Button>().enabled = true;
            CatShopButton.GetComponent<Button>().enabled = true; 
            CrystalShopButton.GetComponent<Button>().enabled = true;
            WikiButton.GetComponent<Button>().enabled = true;
            Tutorial.Hide();
            isTutor2 = false;
          }
        }
      }
      else {
        if (isTutor2 && CurrLayer == 0) {
          UpgradeShopButton.GetComponent<Button>().enabled = false;
          CatShopButton.GetComponent<Button>().enabled = false;
          CrystalShopButton.GetComponent<Button>().enabled = false;
          WikiButton.GetComponent<Button>().enabled = false;
          Tutorial.Move(LevelsButtons[1].transform.position, () => {
            Tutorial.Blink(5);
          }, false);
        }
      }
  }

  #endregion

  private void RecoverCatsAndCrates() {
    // Profile cat counts use 1-based keys, so index i restores cats of level i.
    for (var i = 0; i < CatSprites.Length; i++)
      RessurectCatAtLevel(i, BaseProfile.instance.GetCatAtGame(i + 1));

    // Saved crates are recreated before the missed ones, so they count against the cap when the
    // missed crates are spawned.
    for (var i = 0; i < CatSprites.Length; i++)
      RessurectCrateAtLevel(i, BaseProfile.instance.GetCrateAtGame(i + 1));

    var lastGeneratedCrateTime = BaseProfile.instance.lastCrateGeneratedTimestamp;
    var now = GetCurrentTime();
    if (lastGeneratedCrateTime > 0) {
      // Whole crate intervals that passed while the game was closed. For example, 100 s away at 7
      // s per crate gives 14 crates, and the loop stops earlier if the layer hits the cap.
      var missedCratesCount =
              Mathf.FloorToInt((now - lastGeneratedCrateTime) / _crateTimeFull);

      var curLayer = GetLayerByLevel(BaseProfile.instance.upd4lvl);
      for (var i = 0; i < missedCratesCount; i++)
      {
          if (CanCreateCatForLayer(curLayer))
          {
              SpawnCrate(BaseProfile.instance.upd4lvl, true);
          }
          else
          {
              break;
          }
      }

      // Carries the partial interval over. With 100 s and 7 s, 100 % 7 = 2, so the next crate
      // comes in 5 s.
      _crateAppearTime = _crateTimeFull - (now - lastGeneratedCrateTime) % (int) _crateTimeFull;
    }
  }

  private void RessurectCatAtLevel(int lvl, int num) {
    for (var i = 0; i < num; i++) {
      var xPos = Random.Range(GameArea.xMin, GameArea.xMax);
      var yPos = Random.Range(GameArea.yMin, GameArea.yMax);

      // isRessurect true skips the poof, the max-level counter and the unlock handling for new
      // spawns.
      SpawnCat(new Vector3(xPos, yPos, -100f), lvl, true);
    }
  }

  private void RessurectCrateAtLevel(int lvl, int num) {
    for (var i = 0; i < num; i++)
      SpawnCrate(lvl, true);
  }

  private void CalculateOffMoney() {
    long time = BaseProfile.instance.lastTimestamp;
    if (time > 0) {
      long now = GetCurrentTime();
      // The new timestamp is saved before paying, so the same absence cannot be paid twice.
      BaseProfile.instance.lastTimestamp = now;
      BaseProfile.instance.forceSave();
      long secElapsed = now - time;
      // Cap in seconds, 120 minutes plus 30 per upd3lvl level. At upd3lvl 2 that is 180 minutes,
      // or 10800 s.
      long maxTime =
              (120 + (BaseProfile.instance.upd3lvl) * 30) * 60;
      long rewardSeconds = secElapsed > maxTime ? maxTime : secElapsed;
      // Seconds away times the coins-per-second saved on the last focus change or pause.
      long reward = rewardSeconds * BaseProfile.instance.cps;

      // The popup's confirm callback adds a further half of the reward on top of the full reward
      // credited below.
      StartPopup.Show(string.Format(Localizator.s("offline_reward"), FormatPrice(reward)), () => {
          BaseProfile.instance.coins += reward/2;
          Debug.Log("Add extra 50%");
      });

      BaseProfile.instance.coins += reward;
    }

    // Set even when there was no saved timestamp, which enables saving on focus changes from now
    // on.
    _isRewardCollected = true;
  }

  public void SetCrateAppearTime() {
    // Interval in seconds shrinks by one per upd1lvl. At level 3 a crate appears every 7 s.
    _crateTimeFull = 10 - BaseProfile.instance.upd1lvl;
    _crateAppearTime = _crateTimeFull;
  }

  /// <summary>
  /// Uses two decimals with suffix steps of a thousand. 1234567 gives "1.23M", and values under
  /// 1000 print as is. The division goes through float, and ToString follows the current culture's
  /// decimal separator.
  /// </summary>
  public static string FormatPrice(long value) {
    string ans = string.Empty;

    if (value >= 1000000000000L)
      ans = string.Format("{0}T", (value/1000000000000f).ToString("0.00"));
    else if (value >= 1000000000L) {
      ans = string.Format("{0}B", (value/1000000000f).ToString("0.00"));
    } else if (value >= 1000000L) {
      ans = string.Format("{0}M", (value/1000000f).ToString("0.00"));
    } else if (value >= 1000L) {
      ans = string.Format("{0}K", (value/1000f).ToString("0.00"));
    } else {
      ans = string.Format("{0}", value);
    }
    
    return ans;
  }

  public void SetScore() {
    _score = BaseProfile.instance.coins;
    _crystall = BaseProfile.instance.crystalls;
    _scoreText.text = "x " + FormatPrice(_score);
    _crystallText.text = "x " + FormatPrice(_crystall);
  }

  /// <summary>
  /// Credits coins, refreshes labels, and pulses the coin icon to 1.2 times its size and back over
  /// 0.6 s. The second tween always ends at the stored start scale.
  /// </summary>
  public void IncreaseScoreAmount(int n) {
    BaseProfile.instance.coins += n;
    SetScore();

    var seq = DOTween.Sequence();
    seq.Append(_topFish.transform.DOScale(
            new Vector3(_topFishStartScale.x * 1.2f, _topFishStartScale.y * 1.2f,
                    _topFishStartScale.z * 1.2f), 0.3f));
    seq.Append(_topFish.transform.DOScale(_topFishStartScale, 0.3f));
  }

  /// <summary>
  /// Keeps taps on popups from also reaching cats and crates under them.
  /// </summary>
  private void DeactivateElemsColliders() {
    for (var i = 0; i < _cats.Count; i++) _cats[i].GetCollider().enabled = false;

    for (var i = 0; i < _crates.Count; i++) _crates[i].GetCollider().enabled = false;
  }

  private void ActivateElemsColliders() {
    for (var i = 0; i < _cats.Count; i++) _cats[i].GetCollider().enabled = true;

    for (var i = 0; i < _crates.Count; i++) _crates[i].GetCollider().enabled = true;
  }

  /// <summary>
  /// Both shops are closed after a purchase, each playing the click sound.
  /// </summary>
  public void FinishSucessPurchasing() {
    CloseCrystalShop();
    CloseUpgradeShop();
  }

  #region UI BUTTONS
  public void SetCrystallAmount(int amount) {
    BaseProfile.instance.crystalls += amount;
    SetScore();
  }

  public void OpenCatShop() {
    CrystalShopButton.GetComponent<Button>().enabled = false;
    DeactivateElemsColliders();
    buttonClick.Play();
    CatShopPopup.SetActive(true);
    // During the tutorial only the first item's price stays usable. Scrolling, the crystal button,
    // the close button and the shop button are locked until CloseCatShop.
    if (this.isTutor) {
      Vector2 position = CatShopPopup.GetComponent<CatShopPopup>()
              .GetShopElements()[0]
              .GetPrice()
              .transform.position;
      Tutorial.Move(position,
              () => {
                Tutorial.Blink(5);
              }, false);

      catShopScrollRect.vertical = false;
      cat1crysButton.GetComponent<Button>().enabled = false;
      closeCatShopButton.GetComponent<Button>().enabled = false;
      CatShopButton.GetComponent<Button>().enabled = false;
    }
    else
    {
        // Only non-tutorial openings count toward the interstitial.
        _currentInterstitialCounter++;
        CheckForIntertitial();
    }
  }

  public void OpenUpgradeShop() {
    CrystalShopButton.GetComponent<Button>().enabled = false;
    DeactivateElemsColliders();
    // Tutorial locks mirror the cat shop's, leaving only the first upgrade price usable.
    if (this.isTutor) {
      Vector2 position = UpgradeShopPopup.GetComponent<UpgradeShopPopup>()
              .Price1Text.transform.position;
      Tutorial.Move(position,
              () => {
                Tutorial.Blink(5);
              }, false);
      upgShop2Button.GetComponent<Button>().enabled = false;
      upgShop3Button.GetComponent<Button>().enabled = false;
      upgShop4Button.GetComponent<Button>().enabled = false;
      closeUpgradeShopButton.GetComponent<Button>().enabled = false;
      UpgradeShopButton.GetComponent<Button>().enabled = false;
    }

    buttonClick.Play();
    UpgradeShopPopup.SetActive(true);
    // Unlike the cat shop, this counts even during the tutorial.
    _currentInterstitialCounter++;
    CheckForIntertitial();
  }

  public void OpenCrystalShop() {
    // Refuses on a rooted device or when purchasing is unavailable, showing a message and leaving
    // colliders active.
    if (RootChecker.IsRootedDevice()) {
      Popup.Show(Localizator.s("rooted_device"));
      return;
    }

    if (!Purchaser.IsShopAvailable) {
      Popup.Show(Localizator.s("unable_show_shop"));
      return;
    }
    DeactivateElemsColliders();
    buttonClick.Play();
    CrystalShopPopup.SetActive(true);
  }

  public void CloseUpgradeShop() {
    CrystalShopButton.GetComponent<Button>().enabled = true;
    // Tutorial locks are cleared unconditionally, whether or not they were set.
    upgShop2Button.GetComponent<Button>().enabled = true;
    upgShop3Button.GetComponent<Button>().enabled = true;
    upgShop4Button.GetComponent<Button>().enabled = true;
    closeUpgradeShopButton.GetComponent<Button>().enabled = true;
    ActivateElemsColliders();
    buttonClick.Play();
    UpgradeShopPopup.SetActive(false);
  }

  public void CloseCrystalShop() {
    ActivateElemsColliders();
    buttonClick.Play();
    CrystalShopPopup.SetActive(false);
  }

  public void CloseCatShop() {
    CrystalShopButton.GetComponent<Button>().enabled = true;
    catShopScrollRect.vertical = true;
    cat1crysButton.GetComponent<Button>().enabled = true;
    closeCatShopButton.GetComponent<Button>().enabled = true;
    ActivateElemsColliders();
    buttonClick.Play();
    CatShopPopup.SetActive(false);
  }
  #endregion  

  public void SpawnCat(Vector3 pos, int level, bool isRessurect, bool fromMixing = false) {
    int maxLevelCatMultiplier = 0;
    // Levels at or past the last sprite become the max cat. Only one can exist, so a new one
    // upgrades the existing max cat's counter instead of adding a second cat.
    if (level >= (CatSprites.Length - 1)) {
      level = CatSprites.Length - 1;
      if (!isRessurect)
        BaseProfile.instance.MaxLevelCatUpgrade++;

      Cat maxCat = _cats.Find(c => c.CatLevel == level);
      if (maxCat != null) {
        maxCat.SetUpgradeLevel(BaseProfile.instance.MaxLevelCatUpgrade);
        var catLayer = GetLayerByLevel(level);
        if (CurrLayer != catLayer && catLayer < LevelsButtons.Length)
          AnimateButtonLevel(catLayer);

        ShowRespawnButton();
        return;
      }

      // A newly created max cat starts with the accumulated upgrade count.
      maxLevelCatMultiplier = BaseProfile.instance.MaxLevelCatUpgrade;

      ShowLevelsButtons();
      ShowRespawnButton();
    }

    var cat = Instantiate(CatPrefab, pos, Quaternion.identity);
    var catComponent = cat.GetComponent<Cat>();
    _cats.Add(catComponent);
    cat.transform.SetParent(ParentToObjects);
    catComponent.GameController = this;

    // The fish pool is shared by all cats.
    catComponent.SetStartState(level, CatSprites[level], isRessurect, maxLevelCatMultiplier, _fishStack);

    var newCatLayer = GetLayerByLevel(level);

    if (!isRessurect) {
      // The poof is scaled to four times the cat and destroys itself when its animation completes.
      var expl = Instantiate(poof, pos, Quaternion.identity);
      expl.transform.localScale = cat.transform.localScale * 4f;
      var skel = expl.GetComponent<SkeletonAnimation>();
      skel.AnimationState.Complete += a => { Destroy(expl); };
      skel.state.SetAnimation(0, "expl", false);

      // Signals that a cat landed on a layer the player is not viewing.
      if (CurrLayer != newCatLayer && newCatLayer < LevelsButtons.Length) 
        AnimateButtonLevel(newCatLayer);

      // Merged cats that belong to another layer are also shown briefly as a bubble on the current
      // one.
      if (fromMixing && newCatLayer != CurrLayer) {
        var bubble = _bubbleCatStack.Get();
        bubble.ShowAt(cat.transform.position, cat.transform.localScale, CatSprites[level]);
      }
    }

    // Reapplies visibility so a cat of another layer is hidden and unclickable right away.
    ShowLayer(CurrLayer);

    // The first cat of a level records the unlock. On a new layer the game jumps there and shows
    // the popup 2 s later, once the 1 s transition is over, unless the second tutorial took over.
    if (level > BaseProfile.instance.catsOpened) {
      BaseProfile.instance.catsOpened = level;

      Amplitude.Instance.logEvent("UnlockedCat",
              new Dictionary<string, object> {{"Level", level}});

      if (CurrLayer != newCatLayer) {
        MoveToLevel(newCatLayer);
        TutorNewWorld(true);
        if (!isTutor2)
          StartCoroutine(ShowUnlockedPopupDelayed(level, 2f));

        Amplitude.Instance.logEvent("UnlockedWorld",
                new Dictionary<string, object> {{"World", newCatLayer}});
      } else {
        newCat.Play();
        ShowUnlockedPopup(level);
      }
    }

    // Forces a move when the newest level sits on another layer while no layer past the first is
    // open. The move above normally raises isTransitionOpen, so this applies when that move did
    // not happen, for example during a running transition.
    if (level == BaseProfile.instance.catsOpened &&
        newCatLayer != CurrLayer &&
        BaseProfile.instance.isTransitionOpen == 0) {
      isTutor = true;
      MoveToLevel(newCatLayer);
    }

    ShowLevelsButtons();
  }

  public bool CheckIsLastCatBuyed() {
    var curLvl = BaseProfile.instance.MaxLevelCatUpgrade;
    // Checks the purchase count three levels below the newest unlock. With catsOpened 7 it checks
    // level 4, and below 5 the answer is always true.
    var maxCatId = BaseProfile.instance.catsOpened - 3;
    return maxCatId > 1 ? BaseProfile.instance.GetCatPurchased(maxCatId) > 0 : true;
  }

  /// <summary>
  /// Pops the button to twice its size over 0.5 s, then back over 1 s.
  /// </summary>
  void AnimateButtonLevel(int level) {
    var seq = DOTween.Sequence();
    seq.Append(LevelsButtons[level].transform.DOScale(Vector3.one * 2f, 0.5f)
            .SetEase(Ease.InOutBack));
    seq.Append(LevelsButtons[level].transform.DOScale(Vector3.one, 1f));
    seq.Play();
  }

  IEnumerator ShowUnlockedPopupDelayed(int level, float delay) {
    yield return new WaitForSeconds(delay);
    newCat.Play();
    ShowUnlockedPopup(level);
  }

  int GetLayerByLevel(int level) {
    // Six levels per layer: 0 to 5 map to 0, 6 to 11 to 1, and 13 to 2.
    return Mathf.FloorToInt(level/6f);
  }

  void CheckForIntertitial() {
    // Exact equality works because every caller adds one before checking. After an ad, a new
    // target is drawn and the count restarts.
    if (_currentInterstitialCounter == _interStitialCounter) {
      DordevelLocator.getPlugin().ShowInterstitial();
      GenerateInterStitialCounter();
    }
  }

  public void MoveToLevelButton(int to) {
    // Tapping the current layer's button does nothing, so no click sound and no interstitial
    // count.
    if (to != CurrLayer)
      MoveToLevel(to);
  }

  public void MoveToLevel(int to) {
    MoveToLevel(to, true);
  }

  public void RespawnUniverse() {
    // Available once the max cat has been upgraded four times. Confirming wipes cats, purchases,
    // coins and unlocks, grants 30 crystals and raises UniverseLevel. Upgrade levels are kept.
    if (BaseProfile.instance.MaxLevelCatUpgrade >= 4) {
      Popup.Show(Localizator.s("respawn_message"), () => {
        BaseProfile.instance.MaxLevelCatUpgrade = 0;
        BaseProfile.instance.catsOpened = 0;
        BaseProfile.instance.isTransitionOpen = 0;
        BaseProfile.instance.crystalls += 30;
        BaseProfile.instance.coins = 0;
        for (var i = 0; i < CatSprites.Length; i++) {
          BaseProfile.instance.SetCatAtGame(i + 1, 0);
          BaseProfile.instance.SetCatPurchased(i + 1, 0);
        }

        for (var k = 0; k < _cats.Count; k++)
          Destroy(_cats[k].gameObject);
        _cats.Clear();

        for (var k = 0; k < _crates.Count; k++)
          Destroy(_crates[k].gameObject);
        _crates.Clear();

        BaseProfile.instance.UniverseLevel++;
        MoveToLevel(0);
        ShowUniverseLevel();
        ShowLevelsButtons();
        SetScore();
      });
    } else {
      Popup.Show(Localizator.s("respawn_message_info"), null);
    }
  }

  void ShowRespawnButton() {
    // The respawn button appears only on layer 4 and beyond.
    RespawnButton.gameObject.SetActive(CurrLayer >= 4);
  }

  public void ShowWiki() {
    Wiki.SetActive(true);
  }

  public void MoveToLevel(int to, bool animated) {
    // A move to the same layer is applied without animation. During a transition the whole call is
    // ignored.
    if (to == CurrLayer)
      animated = false;

    if (_isTransitionInProcess)
      return;
    var from = CurrLayer;
    CurrLayer = to;
    buttonClick.Play();

    // Records the highest layer ever entered, which controls the level buttons.
    if (BaseProfile.instance.isTransitionOpen < CurrLayer)
      BaseProfile.instance.isTransitionOpen = CurrLayer;

    ShowLevelsButtons();
    ShowRespawnButton();
    TutorNewWorld();

    if (from != CurrLayer) {
      LevelButtonGlow.position = LevelsButtons[CurrLayer].transform.position;
      LevelButtonGlow.localScale = Vector3.one * 0.1f;
      LevelButtonGlow.DOScale(Vector3.one * 1.2f, 0.5f).SetEase(Ease.OutBack).Play();
    }

    // Going to a higher layer, the old background and the objects shrink to 0.1 and fade while the
    // new background shrinks from 5 to 1. Going lower reverses the scales.
    if (animated) {
      _isTransitionInProcess = true;

      var startColor = new Color(1, 1, 1, 0);
      var startScale = Vector3.one * 0.1f;
      var endScale = Vector3.one * 5;

      if (from > CurrLayer) {
        startScale = Vector3.one * 5f;
        endScale = Vector3.one * 0.1f;
      }

      var seq = DOTween.Sequence();

      BackGround.transform.localScale = Vector3.one;
      seq.Append(BackGround.transform.DOScale(startScale, 1.0f));
      BackGround.GetComponent<Image>().color = Color.white;
      seq.Join(BackGround.GetComponent<Image>().DOColor(startColor, 1.0f));

      BackGroundNew.transform.localScale = endScale;
      BackGroundNew.SetActive(true);
      // Layers without a background sprite get none.
      if (Backgrounds.Length > CurrLayer)
        BackGroundNew.GetComponent<Image>().sprite = Backgrounds[CurrLayer];
      else
        BackGroundNew.GetComponent<Image>().sprite = null;
      BackGroundNew.GetComponent<Image>().color = startColor;
      seq.Join(BackGroundNew.transform.DOScale(Vector3.one, 1.0f));
      seq.Join(BackGroundNew.GetComponent<Image>().DOColor(Color.white, 1.0f));

      ParentToObjects.localScale = Vector3.one;
      seq.Join(ParentToObjects.DOScale(startScale, 1.0f));
      // Every child of ParentToObjects is hidden during the transition, then cats are re-enabled
      // so their fade can play.
      foreach (Transform gameObj in ParentToObjects)
        gameObj.gameObject.SetActive(false);

      foreach (var cat in _cats) {
        var main = (SpriteRenderer) cat.GetRenderer(0);
        var glow = (SpriteRenderer) cat.GetRenderer(1);

        main.color = Color.white;
        seq.Join(main.DOColor(startColor, 0.3f));

        glow.color = Color.white;
        seq.Join(glow.DOColor(startColor, 0.3f));

        cat.gameObject.SetActive(true);
      }

      // Outstanding fish are returned to the pool so none remain over the next layer.
      _fishStack.Reset();

      // The lambda uses the target layer, and clearing the flag here re-enables Update, merging
      // and moves.
      seq.OnComplete(() => {
        SetLayerImages(to);
        _isTransitionInProcess = false;
      }).Play();
    } else {
      SetLayerImages(to);
    }

    // Every move that passes the guards counts toward the interstitial, including the initial one
    // in Start.
    _currentInterstitialCounter++;
    CheckForIntertitial();
  }

  /// <summary>
  /// Final state of a switch. The new sprite moves onto the main background, scales and colours are
  /// restored, and all objects are reshown.
  /// </summary>
  private void SetLayerImages(int layer) {
    BackGround.GetComponent<Image>().sprite = BackGroundNew.GetComponent<Image>().sprite;
    BackGround.transform.localScale = Vector3.one;
    BackGround.GetComponent<Image>().color = Color.white;
    BackGroundNew.SetActive(false);

    ParentToObjects .localScale = Vector3.one;

    ShowLayer(layer);

    foreach (Transform gameObj in ParentToObjects) {
      gameObj.gameObject.SetActive(true);
    }

    foreach (var cat in _cats) {
      ((SpriteRenderer)cat.GetRenderer(0)).color = Color.white;
      ((SpriteRenderer)cat.GetRenderer(1)).color = Color.white;
    }
  }

  private void ShowLayer(int to) {
    CurrLayer = to;
    // Layer 1 shows cat levels 6 to 11, with max exclusive.
    var min = to * 6;
    var max = (to + 1) * 6;
    for (var i = 0; i < _cats.Count; i++) {
      var cat = _cats[i];
      if (cat.CatLevel >= min && cat.CatLevel < max) {
        cat.IsHided = false;
        cat.SetSortingOrderLayer("game");
        cat.GetCollider().enabled = true;
      } else {
        cat.IsHided = true;
        cat.SetSortingOrderLayer("default");
        cat.GetCollider().enabled = false;
      }
    }

    for (var i = 0; i < _crates.Count; i++) {
      var crate = _crates[i];
      // Crates are shown only on the layer of the current crate level from upd4lvl, whatever level
      // each crate holds.
      if (CurrLayer != GetLayerByLevel(BaseProfile.instance.upd4lvl)) {
        crate.SetSortingOrderLayer("default");
        crate.GetCollider().enabled = false;
      } else {
        crate.SetSortingOrderLayer("game");
        crate.GetCollider().enabled = true;
      }
    }
  }

  private void ShowUnlockedPopup(int level) {
    DeactivateElemsColliders();

    NewCatPopup.SetActive(true);
    // Depends on the popup's layout: child 0 is the panel, whose child 0 is the cat image and
    // child 2 the title.
    var cat = NewCatPopup.transform.GetChild(0).GetChild(0);
    var catLocalScale = cat.transform.localScale;
    var title = NewCatPopup.transform.GetChild(0).GetChild(2);
    cat.GetComponent<Image>().sprite = CatSprites[level];
    // The title is localized using the sprite's name as the key.
    title.GetComponent<Text>().text = Localizator.s(CatSprites[level].name);

    _newCatSequence = DOTween.Sequence();
    // Four yoyo loops pulse the cat to 1.1 times its scale.
    _newCatSequence.SetLoops(4, LoopType.Yoyo);
    _newCatSequence.Append(cat.transform.DOScale(
            new Vector3(cat.transform.localScale.x * 1.1f, cat.transform.localScale.y * 1.1f,
                    cat.transform.localScale.z * 1.1f), 0.4f));
    _newCatSequence.Append(cat.transform.DOScale(catLocalScale, 0.4f));

    var image = NewCatPopup.GetComponent<Image>();
    image.color = new Color(0, 0, 0, 0);
    image.DOFade(0.5f, 0.5f);

    var pos = NewCatPopup.transform.GetChild(0).GetComponent<RectTransform>();
    // The panel slides down from y 700 to 116 while the backdrop fades to half-transparent black.
    pos.anchoredPosition = new Vector2(0, 700);
    pos.DOAnchorPos(new Vector2(0, 116), 0.5f)
            .SetEase(Ease.OutBack)
            .Play();

    // Only unlocks above level 3 count toward the interstitial.
    if (level > 3) {
      _currentInterstitialCounter++;
      CheckForIntertitial();
    }
  }

  public void CloseUnlockedPopup() {
    ActivateElemsColliders();
    if (isTutor) TutorStep3();
    buttonClick.Play();
    // Rewinding restores the cat image's scale before the kill. Otherwise the next popup would
    // read an enlarged scale as its base.
    _newCatSequence.Rewind();
    _newCatSequence.Kill(false);
    NewCatPopup.SetActive(false);
  }

  private void SpawnCrate (int level = -1, bool isGeneratedAtStart = false) {
    // Crates spawn across a fixed x range rather than GameArea.
    _xCrateSpawnPoint = Random.Range(-2.15f, 1.84f);

    var go = Instantiate(SpineCrate,
            new Vector3(_xCrateSpawnPoint, _yCrateSpawnPoint, -100f), Quaternion.identity);
    go.transform.SetParent(ParentToObjects);
    var crate = go.GetComponent<Crate>();

    // A level of -1 means the current crate level from upd4lvl.
    if (level == -1) {
      crate.SetStartState(BaseProfile.instance.upd4lvl,
              GetLayerByLevel(BaseProfile.instance.upd4lvl), false, isGeneratedAtStart);
    } else {
      crate.SetStartState(level, GetLayerByLevel(level), false, isGeneratedAtStart);
    }

    _crates.Add(crate);

    // Hidden unless the current layer is the crate level's layer, matching ShowLayer.
    var isHided = CurrLayer != GetLayerByLevel(BaseProfile.instance.upd4lvl);
    if (isHided) {
      crate.SetSortingOrderLayer("default");
    } else {
      crate.SetSortingOrderLayer("game");
    }
  }

  /// <summary>
  /// Merges cats at the pointer. The first pair of distinct cat hits with equal levels dies and is
  /// replaced by one cat a level higher at the first hit's position. Only one merge happens per
  /// call.
  /// </summary>
  public void CheckDroppedCatPosition() {
    if (_isTransitionInProcess)
      return;

    Vector2 pos2D = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    var hits = Physics2D.RaycastAll(pos2D, Vector2.zero);
    for (var i = 0; i < hits.Length; i++) {
      if (hits[i].transform.gameObject.CompareTag("cat")) {
        for (var j = 0; j < hits.Length; j++) {
          if (!hits[j].transform.gameObject.CompareTag("cat") || j == i)
            continue;

          var catOnField = hits[i].transform.gameObject.GetComponent<Cat>();
          var oldCat = hits[j].transform.gameObject.GetComponent<Cat>();
          if (catOnField.CatLevel == oldCat.CatLevel) {
            Vector3 pos = hits[i].transform.position;
            int newLvl = catOnField.CatLevel;
            newLvl++;
            catOnField.Death();
            oldCat.Death();
            _cats.Remove(catOnField);
            _cats.Remove(oldCat);
            catBreeding.Play();
            SpawnCat(pos, newLvl, false, true);

            var crystalSpawn = UnityEngine.Random.Range(0, 100);
            var rate = newLvl / (float) CatSprites.Length;
            // The percent chance of a bonus crystal grows from 10 at level 0 to 20 when newLvl
            // equals the sprite count. Halfway gives round(1.5 * 10) = 15%.
            if (crystalSpawn < Mathf.RoundToInt((rate + 1) * 10)) {
              BonusCrystall.ShowAt(pos);
              BaseProfile.instance.crystalls++;
              BaseProfile.instance.forceSave();
            }

            if (isTutor)
              Tutorial.Hide();
            return;
          }
        }
      }
    }
  }

  /// <summary>
  /// Local wall-clock seconds since BaseDateTime. Changing the device clock or time zone changes
  /// the elapsed time computed from saved values.
  /// </summary>
  public static long GetCurrentTime() {
    return (long) (DateTime.Now - BaseDateTime).TotalSeconds;
  }

  /// <summary>
  /// Runs on both losing and gaining focus. Once the offline reward has been paid, each call saves
  /// cps and a fresh timestamp.
  /// </summary>
  public void OnApplicationFocus(bool focus) {
    if (_isRewardCollected) {
      BaseProfile.instance.cps = cpsValue;
      BaseProfile.instance.lastTimestamp = GetCurrentTime();
      BaseProfile.instance.forceSave();
    }

    if (focus) {
      LocalNotification.CancelAllNotifications();
      LocalNotification.CancelNotification(0);
    }
  }

  void OnApplicationPause(bool pauseStatus) {
    // Going to background saves the timestamp used for the next offline reward.
    if (pauseStatus) {
      Debug.Log("Setup notifications");
      var maxTime = (120 + (BaseProfile.instance.upd3lvl) * 30) * 60;
      TimeSpan diffTime = new TimeSpan(0, 0, maxTime);
      LocalNotification.CancelNotification(0);

      BaseProfile.instance.lastTimestamp = GetCurrentTime();
      BaseProfile.instance.forceSave();
    } else {
      LocalNotification.CancelAllNotifications();
      LocalNotification.CancelNotification(0);
    }
  }

  public bool CanCreateCatForLayer(int layer) {
    // Objects are counted by their own Layer. For example, 10 cats and 6 crates on a layer reach
    // 16, so no more are allowed there.
    var catCount = _cats.Count(cat => cat.Layer == layer);
    var crateCount = _crates.Count(crate => crate.Layer == layer);

    return catCount + crateCount < maxObjNum;
  }
 
  void Update() {
    if (_isTransitionInProcess)
      return;

    // Reasserted every frame so the message popup stays above the shops. The new-cat popup is not
    // included here and so ends up below them.
    UpgradeShopPopup.transform.SetAsLastSibling();
    CrystalShopPopup.transform.SetAsLastSibling();
    CatShopPopup.transform.SetAsLastSibling();
    Popup.transform.SetAsLastSibling();

    var currentLayer = GetLayerByLevel(BaseProfile.instance.upd4lvl);
    // The timer runs only while there is room and no tutorial. Its fill is remaining over full, so
    // 3.5 s of 7 s gives 0.5.
    if (_crateAppearTime > 0 && CanCreateCatForLayer(currentLayer) && !isTutor) {
      _crateAppearTime -= Time.deltaTime;
      FilledCrate.fillAmount = 1f / _crateTimeFull * _crateAppearTime;
    }
    else {
      // Timer expired or layer full: spawn if there is room and reset the timer. Otherwise show
      // the full marker until room returns.
      if (CanCreateCatForLayer(currentLayer) && !isTutor && !_isTransitionInProcess) {
        if (full.activeSelf) {
          full.SetActive(false);
        }

        SpawnCrate(-1, false);
        _crateAppearTime = _crateTimeFull;
      }

      if (!CanCreateCatForLayer(currentLayer) && !full.activeSelf) {
        full.SetActive(true);
      }
    }

    if (Input.GetMouseButtonDown(0)) {
      Vector2 pos2D = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      var hits = Physics2D.RaycastAll(pos2D, Vector2.zero);
      for (var i = 0; i < hits.Length; i++) {
        // The first crate hit opens into a cat of the crate's level. During the tutorial this also
        // leads the pointer to the cat shop.
        if (hits[i].collider != null && hits[i].collider.gameObject.CompareTag("crate")) {
          if (isTutor) {
            if (seq3 != null) {
              seq3.Kill(false);
              Tutorial.StopBlink();
            }

            CatShopButton.SetActive(true);
            CatShopButton.GetComponent<Button>().enabled = false;
            Tutorial.Move(CatShopButton.transform.position,
                    () => {
                      Tutorial.Blink(5);
                      CatShopButton.GetComponent<Button>().enabled = true;
                    }, false);
          }

          var crateComponent = hits[i].collider.gameObject.GetComponent<Crate>();
          boxBreaking.Play();
          SpawnCat(hits[i].collider.transform.position, crateComponent.Level, false);
          crateComponent.Death();
          _crates.Remove(crateComponent);
          // Returning skips the rest of the frame, so cps and sorting update on the next one.
          return;
        }
      }
    }

    cpsValue = 0;
    for (var i = 0; i < _cats.Count; i++) {
      // Integer division halves each rate, so a cat generating 1 adds nothing.
      cpsValue += _cats[i].GetCoinsGenerating()/2;
      if (_cats[i].Layer != CurrLayer) {
        _cats[i].GetCollider().enabled = false;
      } else {
        _cats[i].GetCollider().enabled = true;
      }

      // Lower cats get higher sorting orders and draw in front. y 1.5 gives 18500, and y -1 gives
      // 21000.
      _cats[i].SetSortingOrderId(
              20000 - Mathf.RoundToInt(_cats[i].transform.position.y * 1000));
    }

    BaseProfile.instance.cps = cpsValue;
    cps.text = string.Format(Localizator.s("c_s"), FormatPrice(cpsValue));
    // Falls back to the bare number when the localized text grows past 15 characters.
    if (cps.text.Length > 15) {
      cps.text = FormatPrice(cpsValue);
    }

    for (var i = 0; i < _crates.Count; i++) {
      if (_crates[i].Layer != CurrLayer) {
        _crates[i].GetCollider().enabled = false;
      } else {
        _crates[i].GetCollider().enabled = true;
      }

      // Crates of other layers are deactivated along with their colliders.
      _crates[i]
              .gameObject
              .SetActive(_crates[i].GetCollider().enabled);

      _crates[i].SetSortingOrderId(
              20000 - Mathf.RoundToInt(_crates[i].transform.position.y * 1000));
    }
  }
}
