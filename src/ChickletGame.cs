/*
 * Drives one game row through a small state machine: a timed development phase, a launch, and a
 * live phase that earns money. The attached TieInDispatcher hands the row to onDispatch, which
 * picks the dev or live state. Each state reads the row back through lastDataSource and writes
 * into the serialized widgets. Tap handlers forward to the active state by casting _state, so each
 * expects the matching state to be current. Purchases charge a cost, change the row and then call
 * StateLive.updateCache, which shares nextUpgradeD, _checkUpgrade, _curMin and _nextMin with
 * tapBuyUpgrade.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using Ralnorex.Paradigm;
using System;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using static TieIn;

public class ChickletGame : MonoChicklet
{
  #region Fields

  [SerializeField] private GameObject _upgradeSection;
  [SerializeField] private GameObject _versionSection;
  [SerializeField] private GameObject _toggleButton;
  /// <summary>
  /// Anchor for the cash explosion and for the one-up text shown when direct deposits are bought.
  /// </summary>
  [SerializeField] private GameObject _cashExplosionLocation;
  [SerializeField] private Image _devProgressBar;
  [SerializeField] private Text _devProgressText;
  [SerializeField] private Image _profitProgressBar;
  [SerializeField] private Text _profitProgressText;
  [SerializeField] private Button _profitButton;
  [SerializeField] private GameObject _profitBarAnim;
  /// <summary>
  /// Shows how close the direct-deposit cost is to affordable; set to 0 once it can be paid.
  /// </summary>
  [SerializeField] private Image _ddFill;
  
  /// <summary>
  /// Raised by StateLaunching one second after a launch, once the row has been set to live.
  /// </summary>
  public static event Action GameLaunchedEvent;
  
  /// <summary>
  /// Copied from the row's "profile" and "type" on every dispatch; costs and profile lookups use
  /// them.
  /// </summary>
  private int _profileId;
  private int _gameId;
  
  [SerializeField] private TieInDispatcher _nextUpgradeDispatcher;
  [SerializeField] private Button _nextUpgradeButton;
  
  [SerializeField] private Text _versionUpgradeCost;
  [SerializeField] private Button _versionUpgradeButton;
  
  [SerializeField] private Image _redAlert;
  
  [SerializeField] private Button _buttonVersion;
  [SerializeField] private Button _buttonLaunch;
  [SerializeField] private Button _buttonDD;
  
  /// <summary>
  /// Data source for _nextUpgradeDispatcher, filled by StateLive.updateCache with the next tier's
  /// type, cost, minimum version, description, availability, readiness and progress.
  /// </summary>
  Dictionary<string, object> nextUpgradeD = new Dictionary<string, object>();
  /// <summary>
  /// Starts true so the first updateCache runs the tier lookup before "available" is ever read back
  /// as a bool.
  /// </summary>
  private bool _checkUpgrade = true;
  
  /// <summary>
  /// Static, so one hold exists across all instances; each new press disposes the previous one.
  /// </summary>
  private static PressAndHold _ph;
  /// <summary>
  /// Counts presses that land within 0.5 s of the previous one, for the press-and-hold hint.
  /// </summary>
  private int _versionChain;
  /// <summary>
  /// Weight added per tick once a hold reaches full speed; computed from the setting function at
  /// the current version.
  /// </summary>
  private float _versionUpIncr;
  private string _versionUpFunc;
  
  /// <summary>
  /// Server time of the last press on the version button.
  /// </summary>
  private double _lastVersion;

  /// <summary>
  /// Time.time of the last key sound and code explosion, used to space them at least 0.2 s apart.
  /// </summary>
  private double _lastCodeExplosion;

  /// <summary>
  /// Minimum versions of the current and next upgrade tiers, kept between refreshes that skip the
  /// tier lookup.
  /// </summary>
  private int _curMin;
  private int _nextMin;

  #endregion

  void Start()
  {
    if (this == null)
    {
      return;
    }
    // Every data arrival from the dispatcher goes through onDispatch, which chooses the state.
    GetComponent<TieInDispatcher>().register(onDispatch);
  }

  /// <summary>
  /// A "dev" state always re-enters StateDev; any other state enters StateLive only if it is not
  /// already current, so a redispatch from tapVersion keeps the live state and its costs.
  /// </summary>
  private void onDispatch(DataSource dataSource)
  {
    _profileId = dataSource.paradigmRow.getInt("profile");
    _gameId = dataSource.paradigmRow.getInt("type");
    _versionUpFunc = Helpers.settingString("game_version_up_button_time_func");
    // Evaluates the named setting function at the row's version to get the hold speed-up.
    _versionUpIncr = Functions.run(_versionUpFunc, dataSource.paradigmRow.getInt("version"));
    if (dataSource.getString("state") == "dev")
    {
      toState<StateDev>();
    }
    else
    { 
      if (!(_state is StateLive))
      {
        toState<StateLive>();
      }
    }
  }

  public override void OnDestroy()
  {
    base.OnDestroy();
  }

  /// <summary>
  /// Valid only while StateReadyToLaunch is active; the as-cast gives null in any other state.
  /// </summary>
  public void tapLaunch()
  {
    (_state as StateReadyToLaunch).tapLaunch();
  }

  public void tapCollect()
  {
    (_state as StateLive).tapCollect();
  }

  public void tapRush()
  {
    (_state as StateDev).tapRush();
  }

  /// <summary>
  /// Rows with an id above 1 ask for confirmation with the cost; id 1 or lower enables direct
  /// deposits at once through ddConfirmCB. Nothing is bought if dd_enabled is already 1.
  /// </summary>
  public void tapBuyDirectDeposits()
  {
    ParadigmRow row = GetComponent<TieInDispatcher>().lastDataSource.paradigmRow;

    CostML<BigInteger> cost = row.type().getCostML<BigInteger>(
      "dd_cost",
      1
    );

    if (row["dd_enabled"] == null || row.getInt("dd_enabled") == 0)
    {
      if (row.getInt("id") > 1)
      {
        ModalConfirm.Make(Stringuistics.Get("ChickletGame", "dd_confirm"), 
          cost, ddConfirmCB, ModalConfirm.CostFormat.NumberToHuman);
      }
      else
      {
        ddConfirmCB();
      }
    }
    // The punch plays on every tap, whether or not anything was bought.
    _buttonDD.transform.DOPunchPosition(
    Vector3.one * 5, 
      0.5f, 
      50, 
      1f, 
      false);
  }
  
  /// <summary>
  /// Re-reads the row and cost at confirmation time. When unaffordable, ResolveCurrency gets this
  /// same method as its callback, so the purchase is retried after currency is resolved.
  /// </summary>
  void ddConfirmCB()
  {
    ParadigmRow row = GetComponent<TieInDispatcher>().lastDataSource.paradigmRow;
    
    CostML<BigInteger> cost = row.type().getCostML<BigInteger>(
      "dd_cost",
      1
    );

    if (!cost.canAfford)
    {
      new ResolveCurrency(cost, ddConfirmCB);
    }
    else
    {
      // The flag is set before charging; updateCache then hides the profit and direct-deposit
      // buttons and Update starts collecting automatically.
      row["dd_enabled"] = 1;
      cost.charge();
      Transform trans = SharedOneUp.Make(
        Stringuistics.Get("ChickletGame", "dd_enabled")).transform;
      trans.SetParent(_cashExplosionLocation.transform, false);
      // Places the one-up text 50 units left of the explosion anchor.
      trans.position = new Vector3(
        _cashExplosionLocation.transform.position.x - 50,
        _cashExplosionLocation.transform.position.y, 
        0);
      SoundPlayer.PlaySound("coinDrop");
      (_state as StateLive).updateCache();
    }
  }

  /// <summary>
  /// The next tier is the row's "upgrade" plus one, looked up in upgrade_trees by sub_id and the
  /// row's genre. Its cost comes from the games row's upgrade_cost at that level for this profile.
  /// </summary>
  public void tapBuyUpgrade()
  {
    ParadigmRow profitableRow = GetComponent<TieInDispatcher>().lastDataSource.paradigmRow;

    int nextUpId = profitableRow.getInt("upgrade") + 1;

    TypeRow upgradeTreeRow = TypeSelect
      .Select("upgrade_trees")
      .where("sub_id", nextUpId)
      .where("genre", profitableRow.getInt("genre"))
      .first;

    TypeRow upgradeRow = TypeSelect.Select("upgrades", upgradeTreeRow.getInt("upgrade"));

    CostML<BigInteger> cost = TypeSelect.Select(
      "games", 
      _gameId).getCostML<BigInteger>(
      "upgrade_cost",
      nextUpId,
      null,
      _profileId
    );
    
    if (!cost.canAfford)
    {
      // When unaffordable, the confirmation opens the shop instead of retrying the purchase.
      ModalConfirm.Make(Stringuistics.Get("ChickletGame", "iap_upgrade"), cost, delegate
      {
        ModalShop.Make();
      }, ModalConfirm.CostFormat.NumberToHuman);
    }
    else
    {
      // Setting this makes the redraw below re-run the tier lookup for the new level.
      _checkUpgrade = true;
      profitableRow["upgrade"] = profitableRow.getInt("upgrade") + 1;
      cost.charge();

      // "apply" holds a JSON list of [target, field, op, value] entries. If it fails to parse, the
      // level is still raised and charged, but no effect is applied.
      List<object> effects = Json.Deserialize(upgradeRow.getString("apply")) as List<object>;
      if (effects == null)
      {
        Debug.Log("COULD NOT PARSE: " + upgradeRow.id);
      }
      for (int i = 0; effects != null && i < effects.Count; i++)
      {
        List<object> entry = effects[i] as List<object>;
        string type = entry[0].ToString();
        string name = entry[1].ToString();
        string op = entry[2].ToString();
        double value = Convert.ToDouble(entry[3]);
        
        // "profile" targets the profile row; any other target string changes the game row.
        ParadigmRow targetRow = profitableRow;
        if (type == "profile")
        {
          targetRow = Game.Me["profiles"][_profileId];
        }

        // Only "*", "+" and "/" are handled; other operators leave the field unchanged.
        if (op == "*")
        {
          object parent_val = targetRow[name];
          Type myType = parent_val.GetType();
          if (parent_val is BigInteger)
          {
            // BigInteger fields use thousandths, so a fractional value survives the int cast. For
            // example, value 1.5 becomes 1500, and 200 * 1500 / 1000 = 300. Digits past the third
            // decimal are cut off.
            targetRow[name] = (parent_val as BigInteger) * (int)(value * 1000) / 1000;
          }
          else if (myType.GetMethod("op_Multiplication") != null)
          {
            // Types with a static multiplication operator get it through reflection, called with
            // the field value and a double.
            targetRow[name] = myType.GetMethod("op_Multiplication").Invoke(null, new[] { parent_val, value });
          }
          else
          {
            // Any other field is converted to double, and the result is stored as a double.
            targetRow[name] = Convert.ToDouble(parent_val) * value;
          }
        }
        else if (op == "+")
        {
          object parent_val = targetRow[name];
          Type myType = parent_val.GetType();
          if (parent_val is BigInteger)
          {
            // Both sides are scaled to thousandths before adding, then scaled back.
            targetRow[name] = ((parent_val as BigInteger) * 1000 + (int)(value * 1000)) / 1000;
          }
          else if (myType.GetMethod("op_Addition") != null)
          {
            targetRow[name] = myType.GetMethod("op_Addition").Invoke(null, new[] { parent_val, value });
          }
          else
          {
            targetRow[name] = Convert.ToDouble(parent_val) + value;
          }
        }
        else if (op == "/")
        {
          object parent_val = targetRow[name];
          Type myType = parent_val.GetType();
          if (parent_val is BigInteger)
          {
            // Scales the field by 1000 and divides by the value in thousandths. For example, value
            // 2 gives x * 1000 / 2000.
            targetRow[name] = (parent_val as BigInteger) * 1000 / (int)(value * 1000);
          }
          else if (myType.GetMethod("op_Division") != null)
          {
            targetRow[name] = myType.GetMethod("op_Division").Invoke(null, new[] { parent_val, value });
          }
          else
          {
            targetRow[name] = Convert.ToDouble(parent_val) / value;
          }
        }
      }

      // Shows the upgrade's name; redraw then refreshes the cache with the tier lookup enabled.
      SharedBurst.Make(upgradeRow.getString("name"), SharedBurst.Prefab.SharedBurst);
      (_state as StateLive).redraw();
    }
  }

  /// <summary>
  /// Pointer-down on the version button. With presses 0.3 s apart, the chain reads 0, 1, 2, 3, 4,
  /// 5, so the hint appears on the sixth quick press and the count starts again.
  /// </summary>
  public void tapBuyDown()
  {
    if (ServerTime.getAccurate() - _lastVersion < 0.500)
    {
      _versionChain++;
    }
    else
    {
      _versionChain = 0;
    }
    if (_versionChain >= 5)
    {
      _versionChain = 0;
      GameObject go = SharedOneUp.Make(Stringuistics.Get("ChickletGame", "press_hold")).gameObject;
      go.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.UI), false);
      go.transform.position = _buttonVersion.transform.position;
    }
    _lastVersion = ServerTime.getAccurate();
    // Stops any hold still running before a new one starts.
    if (_ph != null)
    {
      _ph.dispose();
    }

    _versionUpIncr = Functions.run(_versionUpFunc, GetComponent<TieInDispatcher>().lastDataSource.paradigmRow.getInt("version"));

    // Each tick of the hold calls tapVersion, which buys versions and redraws.
    _ph = new PressAndHold(tapVersion, _versionUpIncr);
  }

  /// <summary>
  /// Pointer-up; relies on tapBuyDown having created _ph first.
  /// </summary>
  public void tapBuyUp()
  {
    _ph.dispose();
  }

  /// <summary>
  /// The first cost check only gates the sound and the code explosion showing the row's dps_incr.
  /// The loop then rebuilds the cost at each version, because the price follows the level. Once it
  /// can't be paid, the remaining loops buy nothing.
  /// </summary>
  public void tapVersion(bool redraw = true, int numLoops = 1)
  {
    ParadigmRow profitableRow = GetComponent<TieInDispatcher>().lastDataSource.paradigmRow;

    // The cost prototype is the type row's version_cost JSON list, evaluated at the current
    // version.
    var costProto = profitableRow.type().getJson("version_cost") as List<object>;

    CostML<BigInteger> cost = CostML<BigInteger>.Make(
      costProto,
      profitableRow.getInt("version"),
      null,
      _profileId
    );
    if (cost.canAfford && Time.time - _lastCodeExplosion > 0.2)
    {
      _lastCodeExplosion = Time.time;
      SoundPlayer.PlaySound("keyPress" + UnityEngine.Random.Range(1, 5));
      string[] dpsIncrText = { "+" + Helpers.NumberToHuman(profitableRow.get<BigInteger>("dps_incr").ToString(),
        Helpers.NumberToHumanFormat.SmallWord, 70, 3) + "$/s" };
      new CodeExplosion(_versionUpgradeButton.gameObject, 4, dpsIncrText);
    }
      
    for (int i = 0; i < numLoops; i++)
    {
      cost = CostML<BigInteger>.Make(
        costProto,
        profitableRow.getInt("version"),
        null,
        _profileId
      );
      if (cost.canAfford)
      {
        cost.charge();
        profitableRow["version"] = profitableRow.getInt("version") + 1;
        // Checked after the increment, so the row becomes not upable when the version reaches
        // Int32.MaxValue.
        profitableRow["version_upable"] = profitableRow.getInt("version") < Int32.MaxValue;
        // Each version bought adds dps_incr to dps_base permanently.
        profitableRow["dps_base"] = profitableRow.get<BigInteger>("dps_base") +
                                    profitableRow.get<BigInteger>("dps_incr");
      }
    }
    // Re-sends the changed row to listeners; onDispatch stays in StateLive, so the state is not
    // rebuilt.
    GetComponent<TieInDispatcher>().redispatch();
    if (redraw)
    {
      (_state as StateLive).redraw();
    }
  }
  
  /// <summary>
  /// Ignored outside the live state. "show_hierarchy" stores the upgrade section's new visibility,
  /// read before the flip. The toggle rotates to 0 degrees when upgrades show and to 90 when
  /// versions show.
  /// </summary>
  public void tapToggleView()
  {
    if (_state is StateLive)
    {
      ParadigmRow row = GetComponent<TieInDispatcher>().lastDataSource.paradigmRow;
      row["show_hierarchy"] = !_upgradeSection.activeInHierarchy;
      _upgradeSection.SetActive(!_upgradeSection.activeInHierarchy);
      _versionSection.SetActive(!_versionSection.activeInHierarchy);
      _toggleButton.transform.rotation = Quaternion.Euler(0,0,_upgradeSection.activeInHierarchy ? 0 : 90);
    }
  }

  /// <summary>
  /// Repeats a trigger while a button is held. Each tick fires once and then schedules the next
  /// tick after delay. The delay shrinks by 5% per tick while it is at least 0.05 s, which takes 28
  /// ticks from 0.2 s. After that, the delay stays fixed and the weight grows. With an increment of
  /// 0.5, the loop counts run 1, 1, 2, 2, 3.
  /// </summary>
  class PressAndHold
  {
    private Action<bool, int> _trigger;
    private bool _disposed;
    private float delay = 0.2f;
    private Action _tick; 
    private float _weight;
    private float _weightIncr;
    
    public PressAndHold(Action<bool, int> trigger, float weightIncr = .5f)
    {
      _weightIncr = weightIncr;
      // Stored once so every reschedule passes the same delegate.
      _tick = tick;
      _trigger = trigger;
      tick();
    }

    void tick()
    {
      if (_disposed)
      {
        return;
      }
      _trigger(true, (int)(1 + _weight));
      Game.Singleton.DelayedCallback(_tick, delay);
      if (delay >= 0.05f)
      {
        delay *= 0.95f;
      }
      else
      {
        _weight += _weightIncr;
      }
    }

    /// <summary>
    /// Only sets a flag; a tick already scheduled returns without firing, which ends the chain.
    /// </summary>
    public void dispose()
    {
      _disposed = true;
    }

  }

  #region States

  /// <summary>
  /// Counts down from create_time to create_time plus create_time_cost in server time, then moves
  /// to StateReadyToLaunch.
  /// </summary>
  class StateDev : MonoStateMachine.MonoState
  {
    #region Fields

    private char[] _timeBuffer = new char [10];
    private int _endTime;
    private int _startTime;
    private int _timeLeft;
    private int _total;
    private ParadigmRow _row;
    private TypeRow _type;
    
    #endregion

    #region Lifecycle

    public override void enter()
    {
      base.enter();

      Game.Singleton.WaitOneFrame(delegate
            {
              // Scrolls the view to the bottom after a frame, once layout has run.
              Helpers.findByPath("screen/scrollView").GetComponent<ScrollRect>().verticalNormalizedPosition = 0; 
            }
      );
      
      _row = GetComponent<TieInDispatcher>().lastDataSource.paradigmRow;
              
      // The studio row supplies the rush pricing function.
      _type = TypeSelect.Select("studios", _row.getInt("studio"));

      _startTime = _row.getInt("create_time");
      _endTime = _startTime + _row.getInt("create_time_cost");
      _total = _endTime - _startTime;

      machine<ChickletGame>()._toggleButton.SetActive(false);
    }

    public override void Update()
    {
      double timeLeft = _endTime - ServerTime.getAccurate();
      // The bar fills as time passes. With a total of 100 s and 25 s left, percent is 1 - 0.25 =
      // 0.75.
      float percent = ((float) timeLeft / _total);
      percent = 1 - percent;

      machine<ChickletGame>()._devProgressBar.fillAmount = percent;

      _timeLeft = (int)timeLeft;
      machine<ChickletGame>()._devProgressText.text = Helpers.TimeToHuman(timeLeft);
      
      if (timeLeft <= 0)
      {
        toState<StateReadyToLaunch>();
      }
    }

    #endregion

    /// <summary>
    /// Evaluates the studio's rush_func at the full development time, rounds it up, and rebuilds it
    /// as a single BigInteger currency cost for this profile. The callbacks reuse that cost through
    /// _rushCostBig.
    /// </summary>
    public void tapRush()
    {
      var rushCost = _type.getCostML<FloatNumeric>("rush_func", _total, null, _row.getInt("profile"));

      rushCost.rounding = IClipNumeric.Rounding.Ceil;
      // make a BigInteger cost
      var rushJSON = "[{\"type\":\"currency\",\"typeId\":6,\"rarity\":" + _row.getInt("profile") + ",\"amount\":\"" +
                     Mathf.Ceil(rushCost.absoluteTarget.value) + "\"}]";

      _rushCostBig = CostML<BigInteger>.Make(rushJSON);

      ModalConfirm.Make(Stringuistics.Get("ChickletGame", "rush_confirm"), _rushCostBig, rushCallback,
        ModalConfirm.CostFormat.Standard);
    }

    private CostML<BigInteger> _rushCostBig;

    /// <summary>
    /// When unaffordable, ResolveCurrency is given applyRush as its callback.
    /// </summary>
    void rushCallback()
    {
      if (!_rushCostBig.canAfford)
      {
        new ResolveCurrency(_rushCostBig, applyRush);
      }
      else
      {
        applyRush();
      }
    }

    void applyRush()
    {
      _rushCostBig.charge();
      // Zeroes the remaining build time in the row, then skips straight to launch readiness.
      _row["create_time_cost"] = 0;
      toState<StateReadyToLaunch>();
    }
  }

  /// <summary>
  /// Waits for the launch tap, shows the shared launch effect and moves to StateLaunching.
  /// </summary>
  class StateReadyToLaunch : MonoStateMachine.MonoState
  {
    internal void tapLaunch()
    {
      ParadigmRow row = GetComponent<TieInDispatcher>().lastDataSource.paradigmRow;
      SharedLaunch.Make(row, "shared/sharedLaunch");
      toState<StateLaunching>();
    }
  }

  class StateLaunching : MonoStateMachine.MonoState
  {
    /// <summary>
    /// Hides the view toggle, cancels the row's scheduled notification and finishes the launch one
    /// second later.
    /// </summary>
    public override void enter()
    {
      base.enter();

      ParadigmRow row = GetComponent<TieInDispatcher>().lastDataSource.paradigmRow;
      Game.Singleton.DelayedCallback(afterLaunch, 1f);
      machine<ChickletGame>()._toggleButton.SetActive(false);
      new ServerBase.NotifUnschedule(row.getString("notif"));
    }

    void afterLaunch()
    {
      // Setting last_collect to now starts income accrual from the moment of launch.
      GetComponent<TieInDispatcher>().lastDataSource.paradigmRow["state"] = "live";
      GetComponent<TieInDispatcher>().lastDataSource.paradigmRow["last_collect"] = ServerTime.getAccurate();

      if (GameLaunchedEvent != null)
      {
        GameLaunchedEvent();
      }

      toState<StateLive>();
    }
  }

  class StateLive : MonoStateMachine.MonoState
  {
    #region Fields

    /// <summary>
    /// _dps is income per second and _dst is the storage cap. _dst1000 is the cap in thousandths,
    /// the unit Update accrues in.
    /// </summary>
    private BigInteger _dps;
    private BigInteger _dst;
    private ParadigmRow _row;
    private CostML<BigInteger> _nextUpgradeCost;
    private CostML<BigInteger> _versionCost;
    private CostML<BigInteger> _ddCost;
    
    private ChickletGame _chicklet;

    /// <summary>
    /// Counts down calls to setRedAlert: the first blink comes after 10 calls, later ones every 20.
    /// </summary>
    private int _raCount = 10;
    private double _lastExplosion;
    private double _lastCollect;
    private bool _fastAction;
    private int _ddLevel;
    private double _trueTime;
    private ParadigmRow _cash;
    private string _ddCountString;
    private int _ddMax;
    private BigInteger _dst1000;
    private Sprite _ddCanAffordSprite;
    private Sprite _ddCantAffordSprite;
    private Tweener _ddTween;
    private bool _set;
    private bool _ddEnabled;

    #endregion

    #region Lifecycle

    /// <summary>
    /// Captures the direct-deposit button's normal and disabled sprites for checkDDButton. Builds
    /// the upgrade and version costs that exit disposes, and finds the profile's cash row by a key
    /// that ends with the profile id.
    /// </summary>
    public override void enter()
    {
      base.enter();

      _chicklet = machine<ChickletGame>();

      _row = GetComponent<TieInDispatcher>().lastDataSource.paradigmRow;
      _chicklet._profitButton.interactable = false;
      
      _ddCanAffordSprite = _chicklet._buttonDD.image.sprite;
      _ddCantAffordSprite = _chicklet._buttonDD.spriteState.disabledSprite;
      
      TypeRow gameRow = TypeSelect.Select("games", _row.getInt("type"));

      _nextUpgradeCost = CostML<BigInteger>.Make(
          gameRow.getString("upgrade_cost"),
          _row.getInt("upgrade") + 1,
          null,
          _chicklet._profileId
      );
      _versionCost = _row.type().getCostML<BigInteger>("version_cost", _row.getInt("version"), null, _chicklet._profileId);

      _cash = Game.Me["currencies"].get("1|" + machine<ChickletGame>()._profileId);
      
      machine<ChickletGame>()._toggleButton.SetActive(true);
      
      updateCache();
    }

    internal void redraw()
    {
      updateCache();
    }

    /// <summary>
    /// Writes interactable only when it differs from affordability.
    /// </summary>
    private void versionCostProgress()
    {
      // determine canAfford and flip the buttons as necessary
      if (_chicklet._versionUpgradeButton.interactable != _versionCost.canAfford)
      {
        _chicklet._versionUpgradeButton.interactable = !_chicklet._versionUpgradeButton.interactable;
      }
    }

    /// <summary>
    /// Sprite 1 of the button's SpriteList shows an affordable upgrade and sprite 0 an unaffordable
    /// one. A sprite is assigned only when it changes.
    /// </summary>
    private void upgradeCostProgress()
    {
      Button button = _chicklet._nextUpgradeButton;
      SpriteList list = button.gameObject.GetComponent<SpriteList>();
      if (_nextUpgradeCost.canAfford)
      {
        if (button.image.sprite != list.sprites[1].sprite)
        {
          button.image.sprite = list.sprites[1].sprite;
        }
      }
      else
      {
        if (button.image.sprite != list.sprites[0].sprite)
        {
          button.image.sprite = list.sprites[0].sprite;
        }
      }
    }

    /// <summary>
    /// Relies on _ddCost, which updateCache creates during enter.
    /// </summary>
    private void checkDDButton()
    {
      if (_ddCost.canAfford)
      {
        _chicklet._ddFill.fillAmount = 0;
        _chicklet._buttonDD.image.sprite = _ddCanAffordSprite;
      }
      else
      {
        _chicklet._ddFill.fillAmount = _ddCost.percentProgress;
        _chicklet._buttonDD.image.sprite = _ddCantAffordSprite;
      }
    }

    public override void exit()
    {
      base.exit();
      _nextUpgradeCost.dispose();
      _versionCost.dispose();
    }
    
    #endregion

    /// <summary>
    /// This refreshes every cached value and widget from the row. The upgrade tier lookup runs only
    /// when _checkUpgrade is set, which happens at construction and after buying an upgrade, and
    /// the flag is cleared here. On other refreshes, "available" keeps the last lookup's answer, and
    /// "ready", "progress" and "progress_text" reuse the stored _curMin and _nextMin.
    /// </summary>
    public void updateCache(bool fromVersionUp = false)
    {
      int curUp = _row.getInt("upgrade");
      var upgradeCap = TypeSelect.Select("settings")
                                  .where("name", ParadigmRowSet.Operator.Equals, "game_upgrade_cap").first.getInt("value");

      // Once the upgrade level reaches the cap from settings, no tier lookup runs and "available"
      // becomes false.
      bool setUpgradeBtn = curUp < upgradeCap;
      int curVersion = _row.getInt("version");
      int curGenre = _row.getInt("genre");

      _ddEnabled = _row.getInt("dd_enabled") == 1;

      _versionCost.setFuncLevel(curVersion);

      // When no lookup runs, availability carries over from the previous one.
      bool someUpgrade = setUpgradeBtn && (_chicklet._checkUpgrade || (bool)_chicklet.nextUpgradeD["available"]);
      if (setUpgradeBtn && _chicklet._checkUpgrade)
      {
        _nextUpgradeCost.setFuncLevel(curUp + 1);
        
        TypeRow firstRow = TypeSelect
          .Select("upgrade_trees")
          .where("sub_id", curUp)
          .where("genre", curGenre)
          .first;
        TypeRow nextRow = TypeSelect
          .Select("upgrade_trees")
          .where("sub_id", curUp+1)
          .where("genre", curGenre)
          .first;

        TypeRow firstInfo = null;
        if (firstRow != null)
        {
          firstInfo = TypeSelect.Select("upgrades", firstRow.getInt("upgrade"));
        }
        TypeRow nextInfo = null;
        if (nextRow != null)
        {
          nextInfo = TypeSelect.Select("upgrades", nextRow.getInt("upgrade"));
        }

        // After a lookup, an upgrade is available only if the next tier maps to an upgrades row.
        someUpgrade = nextInfo != null;

        _chicklet.nextUpgradeD["type"] = nextInfo;
        _chicklet.nextUpgradeD["cost"] = "$" + Helpers.NumberToHuman(_nextUpgradeCost.getToken(0).absoluteTarget.ToString(),
          Helpers.NumberToHumanFormat.TwoLine);


        // A missing tier counts as minimum version 0.
        _chicklet._curMin = firstRow != null ? firstRow.getInt("min_version") : 0;
        _chicklet._nextMin = nextRow != null ? nextRow.getInt("min_version") : 0;
        _chicklet.nextUpgradeD["next_min_version"] = _chicklet._nextMin;

        _chicklet.nextUpgradeD["upgrade_description"] = nextInfo != null ? parseUpgradeDescription(nextInfo) : string.Empty;

      }
      else
      {
        _chicklet.nextUpgradeD["available"] = false;
      }
      _chicklet.nextUpgradeD["available"] = someUpgrade; 
      _chicklet.nextUpgradeD["progress_text"] = someUpgrade ? ( curVersion + "/" + _chicklet._nextMin ) : string.Empty;
      
      // Ready once the current version reaches the next tier's minimum version.
      _chicklet.nextUpgradeD["ready"] = someUpgrade ? curVersion >= _chicklet._nextMin : false;
      
      _chicklet._checkUpgrade = false;

      float percent = 0;
      if (someUpgrade)
      {
        // For example, curMin 10, nextMin 20 and version 15 give 5 / 10 = 0.5.
        float wholeDist = _chicklet._nextMin - _chicklet._curMin;
        float toGo = curVersion - _chicklet._curMin;
        percent = toGo / wholeDist;
      }

      _chicklet.nextUpgradeD["progress"] = percent;

      machine<ChickletGame>()._nextUpgradeDispatcher.dispatch(new DataSource(_chicklet.nextUpgradeD));
      
      _chicklet._profitButton.gameObject.SetActive(!_ddEnabled);
      _chicklet._buttonDD.gameObject.SetActive(!_ddEnabled);

      _set = true;
      // The multiplier is applied in thousandths. For example, base 200 and mult 1.25 give 200 *
      // 1250 / 1000 = 250 per second.
      _dps = _row.get<BigInteger>("dps_base") * (int)(_row.get<float>("dps_mult") * 1000) / 1000;
      _dst1000 = _row.get<BigInteger>("dst_base") * (int)(_row.get<float>("dst_mult") * 1000);
      _dst = _dst1000 / 1000;
      // Seconds to fill the cap, kept to four decimals by scaling by 10000. For example, dst 5 and
      // dps 100 give 500 / 10000 = 0.05.
      _trueTime = (float)BigInteger.ToUInt64(_dst * 10000 / _dps) / 10000;
      _lastCollect = _row.getDouble("last_collect");
      // Below 0.1 s, Update shows the bar as full, and the bar animation plays if direct deposits
      // are on.
      _fastAction = _trueTime < 0.1;
      
      _chicklet._profitBarAnim.SetActive(_fastAction && _ddEnabled);
      
      _ddLevel = _row.getInt("dd_level");
      // A level of 0 is treated as 1.
      _ddLevel = _ddLevel == 0 ? 1 : _ddLevel;
      _chicklet._profitProgressText.text = "$" +
                                           Helpers.NumberToHuman(_dps.ToString(), Helpers.NumberToHumanFormat.Standard) +
                                           "/sec";

      _chicklet._versionUpgradeCost.text = "$" + Helpers.NumberToHuman(_versionCost.getToken(0).absoluteTarget.ToString(),
          Helpers.NumberToHumanFormat.TwoLine);
      _chicklet._versionUpgradeButton.interactable = _versionCost.canAfford;

      _ddCost = _row.type().getCostML<BigInteger>(
        "dd_cost",
        1
      );
      // At the maximum version, the button stays disabled even when the cost is affordable.
      if (curVersion >= Int32.MaxValue)
      {
        _chicklet._versionUpgradeButton.interactable = false;
      }
      
      // Hides the upgrade section only while it shows, so the view chosen stays.
      if (_row.getInt("show_hierarchy") == 0 && _chicklet._upgradeSection.activeInHierarchy)
      {
        _chicklet.tapToggleView();
      }
    }

    /// <summary>
    /// Describes only the first effect entry. For example, ["profile","dps_incr","+",0.5] looks up
    /// "profile_dps_incr" and formats its readable text with "+0.5"; "*" is shown as "x".
    /// </summary>
    private string parseUpgradeDescription(TypeRow row)
    {
      JSONContainer data = new JSONContainer(row.getString("apply"));
      
      // [["profile", "dps_incr", "+", 0.5]]
      if (data[0] == null)
      {
        return "Record not found";
      }

      TypeRow nameInfo = TypeSelect
                            .Select("upgrade_names")
                            .where("type", data[0].getValue<string>(0) + "_" + data[0].getValue<string>(1),
                                   ParadigmRowSet.Operator.Equals).first;

      string answer = nameInfo != null ? nameInfo.getString("readable") : "Missing";
      string operand = data[0].getValue(2).ToString();
      if (operand.Equals("*"))
      {
        operand = "x";
      }
      string param = operand + data[0].getValue(3).ToString();
      return string.Format(answer, param);
    }

    /// <summary>
    /// Stops the pulsing tween and restores the profit button's scale before paying out.
    /// </summary>
    internal void tapCollect(bool isDirectDeposit = false, bool playExplosion = true)
    {
      if (_ddTween != null)
      {
        _ddTween.Kill();
        _chicklet._profitButton.transform.localScale = Vector3.one;
        _ddTween = null;
      }
      double newTime = ServerTime.getAccurate();

      // incorporate addons
      float multi = (Game.Me["profiles"][machine<ChickletGame>()._profileId].getFloat("dps_mult") )+ PromoManager.CurMult - 1;


      if (isDirectDeposit)
      {
        // Direct deposits pay for the elapsed time. For example, 100 per second over 2 s with
        // multi 1 gives 100 * 2000 / 1000 = 200.
        BigInteger income =  _dps * (int)((newTime - _lastCollect) * (int)Math.Round(1000 * multi));
        _cash["amount"] = (_cash["amount"] as BigInteger) + income / 1000;
      }
      else
      {
        // A manual collect pays the full cap, because Update enables the button only once the cap
        // is reached.
        BigInteger income = _dst * (int)Math.Round(1000 * multi);
        _cash["amount"] = (_cash["amount"] as BigInteger) + income / 1000;
      }
      Game.Me["stats"].getOrCreate("collects")["c"] = Game.Me["stats"]["collects"].getInt("c") + 1;

      // Cash explosions are spaced at least 0.2 s apart and skipped for direct deposits.
      if (!isDirectDeposit && newTime - _lastExplosion > 0.2)
      {
        _lastExplosion = newTime;
        if (playExplosion)
        {
          new CashExplosion(_chicklet._cashExplosionLocation, 5);
        }
      }

      // Resetting both copies restarts Update's elapsed time at zero.
      _row["last_collect"] = newTime;
      _lastCollect = newTime;
    }

    /// <summary>
    /// Accrues in thousandths: dps 10, profile mult 1 and 2500 ms give 10 * 1000 * 2500 / 1000 =
    /// 25000, which equals 25 in money. Growth stops at _dst1000.
    /// </summary>
    public override void Update()
    {
      double timeElapsed = ServerTime.getAccurate() - _lastCollect;

      ulong ms = (ulong) (timeElapsed * 1000);

      BigInteger moneyIncrease = 
        _dps * 
        (int)(Game.Me["profiles"][_chicklet._profileId].getFloat("dps_mult") * 1000) * 
        ms / 1000;
      
      bool hitMax = moneyIncrease >= _dst1000;

      if (hitMax)
      {
        moneyIncrease = _dst1000;
      }

      // Fraction of the cap filled. For example, dst 20, a profile dst_mult of 1 and 10000
      // thousandths give 10000 / 20 / 1000 = 0.5.
      float lerp = _fastAction ? 1 : (BigInteger.ToInt64(moneyIncrease / (_dst / Game.Me["profiles"][_chicklet._profileId].getInt("dst_mult"))) / 1000.0f);
      _chicklet._profitProgressBar.fillAmount = lerp;

      if (hitMax)
      {
        // enable the collect button
        if (_ddEnabled)
        {
          // With direct deposits on, reaching the cap collects at once without an explosion.
          tapCollect(true, false);
        }
        else
        {
          _chicklet._profitButton.interactable = true;
          checkDDButton();
          // The looping punch is started once and kept in _ddTween, so it doesn't stack;
          // tapCollect kills it.
          if (_ddTween == null)
          {
            _ddTween = _chicklet._profitButton.transform.DOPunchScale(
              Vector3.one * 0.2f, 
              1f, 
              10).SetLoops(-1);
          }
        }
      }
      else if (!_ddEnabled)
      {
        // disable the collect button
        _chicklet._profitButton.interactable = false;
        checkDDButton();
      }

      versionCostProgress();
      upgradeCostProgress();
    }

    /// <summary>
    /// A true argument counts down and toggles the alert when the count hits zero; a false argument
    /// hides it.
    /// </summary>
    void setRedAlert(bool b)
    {
      if (b)
      {
        _raCount--;
        if (_raCount == 0)
        {
          machine<ChickletGame>()._redAlert.gameObject.SetActive(!machine<ChickletGame>()._redAlert.gameObject.activeSelf);
          _raCount = 20;
        }
      }
      else
      {
        machine<ChickletGame>()._redAlert.gameObject.SetActive(false);
      }
    }
  }

  #endregion

}
