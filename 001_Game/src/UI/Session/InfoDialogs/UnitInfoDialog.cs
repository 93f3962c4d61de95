/*
 * Builds and keeps current an info panel for one selected entity, made of four optional modules:
 * name and info, workplace info, variable rent and epilogue. A static table maps each
 * SelectionMode to an InfoConfig, and says which modules and options apply. Initialize loads the
 * prefab and fills that table from the global info-dialog settings. OnShow looks up the entity's
 * mode and runs every Init method once; RefreshContents later runs the matching Refresh methods.
 * Those refreshes return early for hidden modules, and they cache the last values shown so text is
 * rebuilt only when a value changes.
 */
using Game.Services;
using Game.Services.Input;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems;
using Game.Systems.Values;
using Game.UI.MouseOvers;
using Game.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Music;

namespace Game.UI.Session.InfoDialogs
{
  /// <summary>
  /// Besides showing the panel, it takes keyboard input through a capturing handler so that typing
  /// into the custom-name field is not read as game shortcuts.
  /// </summary>
  public class UnitInfoDialog : EntityInfoDialog, IKeyboardHandler
  {
    /// <summary>
    /// Created in Initialize and handed to the keyboard service through GetKeyHandler. Its
    /// predicate reports true only while the name input field exists and has focus.
    /// </summary>
    private CapturingKeyboardHandler _keyhandler;

    /// <summary>
    /// Shared by every instance and rebuilt on each Initialize. OnShow and RefreshContents both
    /// index it by the entity's SelectionMode.
    /// </summary>
    private static Dictionary<SelectionMode, InfoConfig> configs;

    private GameObject _container;

    /// <summary>
    /// Each module root is found by child name under the prefab. Its Init method shows it only when
    /// the InfoConfig has that module, and its Refresh method skips it while it is inactive.
    /// </summary>
    private GameObject _nameAndInfoModule;
    private GameObject _workplaceInfoModule;
    private GameObject _variableRentModule;
    private GameObject _epilogueModule;

    private InputField _inputField;

    /// <summary>
    /// These three caches let RefreshNameAndInfo skip rebuilding the satisfaction text when the
    /// face key, the trend key and the reason list all match what is shown. InitNameAndInfo clears
    /// them.
    /// </summary>
    private string lastHappinessKey;
    private string lastHappinessChangeKey;
    private List<string> lastSatReasons = new List<string>();

    // Used by the Navigate Through Workers & Residents buttons.
    private List<int> peeps;
    /// <summary>
    /// Index into peeps. It is advanced before use, so after a reset to 0 the first click moves the
    /// camera to the second entry.
    /// </summary>
    private int currentPeep;

    /// <summary>
    /// Compared with the rent actually paid on each workplace refresh. The rent text and the slider
    /// are rewritten only when the two differ.
    /// </summary>
    private Money lastRent = (Money)(-999);

    public UnitInfoDialog()
        : base(true, false)
    {
    }

    /// <summary>
    /// Shared by all instances for the satisfaction text. It must be empty before each use, and the
    /// ToStringAndReset call leaves it empty.
    /// </summary>
    private static StringBuilder _sb = new StringBuilder();

    /// <summary>
    /// Reused by every renovation button setup, with room for 128 ids set aside ahead. Each button
    /// copies it before keeping the ids.
    /// </summary>
    private static List<int> tmp_eids = new List<int>(128);

    /// <summary>
    /// The keyboard service receives this dialog through PushHandler and asks it for the handler
    /// through this method.
    /// </summary>
    public KeyboardHandler GetKeyHandler()
    {
          return _keyhandler;
    }

    protected override GameObject CreateGameObject()
    {
      return new GameObject();
    }


    /// <summary>
    /// Initialize leaves the container inactive. Showing activates it here and releasing
    /// deactivates it, so the same prefab instance is reused.
    /// </summary>
    protected override void InitializeGameObject()
    {
      _container.SetActive(true);
    }

    protected override void ReleaseGameObject()
    {
      _container.SetActive(false);
    }

    internal override void Initialize()
    {
      base.Initialize();

      // The prefab is made under the canvas and given button sounds, then hidden until the dialog
      // is shown.
      _container = UIUtil.MakeUIPrefab(UIPrefab.InfoUnit, UIUtil.FindCanvas());
      UIUtil.AttachSFXToAllButtons(_container);
      _container.SetActive(false);

      _nameAndInfoModule = UIUtil.GetChild(_container, "NameAndInfo");
      _workplaceInfoModule = UIUtil.GetChild(_container, "WorkplaceInfo");
      _variableRentModule = UIUtil.GetChild(_container, "VariableRent");
      _epilogueModule = UIUtil.GetChild(_container, "Epilogue");

      UIUtil.GetButton(_container, "Close Button").onClick.SetListener(OnCancel);

      // Set up mouseovers
      Game.serv.mouseovers.Register(MouseOverType.RenovateButton, new RenovateButtonMouseOver(GetEntity));
      Game.serv.mouseovers.Register(MouseOverType.EmployeesResidentsMouseover, new EmployeesResidentsMouseOver(GetEntity));

      // Hook into keyboard handling. Need to intercept all events while the text field is focused.
      _keyhandler = new CapturingKeyboardHandler(() => _inputField != null && _inputField.isFocused);
      Game.serv.keyboard.PushHandler(this);

      // The static table is rebuilt here, so it is filled before any OnShow or RefreshContents
      // reads it.
      ProcessGlobalConfigs();
    }

    internal override void Release()
    {
      // Undoes Initialize in reverse order: the keyboard handler first, then the mouseovers, then
      // the container, then the base release.
      Game.serv.keyboard.RemoveHandler(this);
      _keyhandler.Reset();
      _keyhandler = null;

      Game.serv.mouseovers.Unregister(MouseOverType.EmployeesResidentsMouseover);
      Game.serv.mouseovers.Unregister(MouseOverType.RenovateButton);

      UnityEngine.Object.Destroy(_container);

      base.Release();
    }

    public override void OnShow()
    {
      base.OnShow();

      try
      {
        // The four Init calls run in module order inside one try. An exception is logged rather
        // than thrown, and any Init calls after the failing one are skipped.
        Entity entity = GetEntity();
        SelectionMode key = entity.components.selection.config.mode;
        InfoConfig info = configs[key];

        InitNameAndInfo(entity, info.nameAndInfo);
        InitWorkplaceInfo(entity, info.workplaceInfo);
        InitVariableRent(entity, info.variableRent);
        InitEpilogue(entity, info.epilogue);
      }
      catch (Exception e)
      {
        Logger.Error("Error initializing unit info for " + GetEntity() + " -> " + e);
      }
    }

    protected override void RefreshContents()
    {
      // Unlike OnShow, this has no try. Each Refresh method returns on its own when its module
      // config is null or its module is hidden.
      Entity entity = GetEntity();
      SelectionMode key = entity.components.selection.config.mode;
      InfoConfig info = configs[key];

      RefreshNameAndInfo(entity, info.nameAndInfo);
      RefreshWorkplaceInfo(entity, info.workplaceInfo);
      RefreshVariableRent(entity, info.variableRent);
      RefreshEpilogue(entity, info.epilogue);
    }

    /// <summary>
    /// Sets up the global config mappings from selctionmode to settings
    /// Called once during creation of UI.
    /// Do not change configs at runtime from another class.
    /// </summary>
    private static void ProcessGlobalConfigs()
    {
      // Set up an entry for every selection mode
      configs = new Dictionary<SelectionMode, InfoConfig>(new SelectionModeEqualityComparer());
      // Every defined SelectionMode first gets its own InfoConfig. A later lookup by any defined
      // mode therefore finds an entry, even when no definition names that mode.
      foreach (object value in System.Enum.GetValues(typeof(SelectionMode)))
      {
        configs.Add((SelectionMode)value, new InfoConfig());
      }

      // For each definition, for each module, for each unit type, apply settings directly to memory
      List<InfoDialogDefinition> definitions = Game.serv.globals.settings.infodialog.definitions;
      // Definitions are applied in list order. Each module writes into the config of every mode
      // its definition lists, so a mode named by several definitions gets all of their modules in
      // that order.
      foreach (InfoDialogDefinition def in definitions)
      {
        foreach (InfoModule module in def.modules)
        {
          foreach (SelectionMode mode in def.units)
          {
            // def.units may name only defined enum values, because only those were added to the
            // table above.
            InfoConfig config = configs[mode];
            module.ApplyToInfoConfig(config);
          }
        }
      }
    }

    // These setup functions are called from OnShow().
    // They set the static options that do not change depending on what properties the unit has.

    private void InitNameAndInfo(Entity entity, ModuleNameAndInfo config)
    {
      // Just show or hide the module, don't refresh it
      if (config == null)
      {
        // Hiding the module here also stops RefreshNameAndInfo, which checks activeSelf.
        _nameAndInfoModule.SetActive(false);
        return;
      }
      _nameAndInfoModule.SetActive(true);

      // Title
      TextMeshProUGUI title = UIUtil.GetTextMesh(_nameAndInfoModule, "Title");
      title.text = Loc.Get("ui.info.nameandinfo");

      // Custom name field
      bool showCustomName = config.customname && entity.data.unit != null && (entity.data.unit.instance != null);
      GameObject callToActionObj = UIUtil.GetChild(_nameAndInfoModule, "Custom Name");
      callToActionObj.SetActive(showCustomName);
      if (showCustomName)
      {
        UIUtil.GetButton(callToActionObj, "Button").onClick.SetListener(OnNameButtonClick);
        _inputField = UIUtil.GetUIComp<InputField>(callToActionObj, "Input Field");
        _inputField.onEndEdit.SetListener(OnEndEdit);
        // The field starts with the stored instance name. OnEndEdit writes edits back to the
        // instance.
        _inputField.text = entity.data.unit.instance.name;
      }

      // Config name
      TextMeshProUGUI configNameText = UIUtil.GetTextMesh(_nameAndInfoModule, "Config Name");
      configNameText.gameObject.SetActive(false);
      // When configname is set and unit data exists, the config name appears only for templates.
      // In every other case, meaning configname is off or there is no unit data, a floor entity
      // shows the floor label instead.
      if (config.configname && entity.data.unit != null)
      {
        // Only show the config name if it's a template, otherwise assume the custom name is enough
        if (entity.data.unit.instance == null)
        {
          configNameText.gameObject.SetActive(true);
          configNameText.text = Loc.Get(entity.config.unit.locname);
        }
      }
      else if (entity.components.floor != null)
      {
        configNameText.gameObject.SetActive(true);
        configNameText.text = Loc.Get("ui.floorinfo");
      }

      // Config description
      bool showConfigDescription = config.configdescription && entity.config.unit != null && entity.config.unit.locdesc != null;
      TextMeshProUGUI configDescText = UIUtil.GetTextMesh(_nameAndInfoModule, "Config Description");
      configDescText.gameObject.SetActive(showConfigDescription);
      if (showConfigDescription)
      {
        // For a meter closet, the num argument is the first provides entry, evaluated now. The
        // description is built once per show and is not refreshed.
        if (entity.config.closet != null && entity.config.closet.IsMeter())
        {
          // Meter capacity is the only variable unit description currently.
          configDescText.text = Loc.Get(entity.config.unit.locdesc, "num", entity.components.closet.config.provides[0].provides.Evaluate());
        }
        else
        {
          configDescText.text = Loc.Get(entity.config.unit.locdesc);
        }
      }

      TextMeshProUGUI operatingCostsText = UIUtil.GetTextMesh(_nameAndInfoModule, "Operating Cost");
      operatingCostsText.gameObject.SetActive(false);
      if (config.operatingcosts)
      {
        // Both costs are cut to whole numbers; for example 120.7 becomes 120. When the entity has
        // both unit and closet costs, the closet utilities cost replaces the unit cost.
        float opx = 0;
        if (entity.config.unit != null && entity.config.unit.opx != null)
        {
          opx = (int)entity.components.unit.GetOperatingExpenses();
        }

        if (entity.config.closet != null && entity.config.closet.opx != null)
        {
          opx = (int)entity.components.closet.GetUtilitiesOpx();
        }

        // A cost of zero after truncation leaves the line hidden.
        if (opx != 0)
        {
          operatingCostsText.gameObject.SetActive(true);
          operatingCostsText.text = Loc.Get("ui.unitinfo.opx", "x", Loc.Money((Money)opx));
        }
      }

      GameObject rrchild = UIUtil.GetChild(_nameAndInfoModule, "Repair Renovate");
      rrchild.SetActive(false);
      // This only wires the renovate row. RefreshNameAndInfo decides later whether it stays
      // visible and whether the button can be pressed.
      if (config.repaircleanbutton && entity.config.unit != null && entity.config.unit.grimeenabled)
      {
        rrchild.SetActive(true);
        UIUtil.GetButton(rrchild, "Renovate Button").onClick.SetListener(TriggerRenovateUnit);
        UIUtil.GetTextMesh(rrchild, "Description").text = Loc.Get("ui.unitinfo.grimedesc");
      }

      // Satisfaction - don't do anything other than turn it on for now. Generated dynamically.
      TextMeshProUGUI satText = UIUtil.GetTextMesh(_nameAndInfoModule, "Satisfaction");
      satText.gameObject.SetActive(config.satisfaction);
      if (config.satisfaction)
      {
        // In case we've initialized while one was shown before, reset
        this.lastHappinessKey = null;
        this.lastHappinessChangeKey = null;
        this.lastSatReasons = new List<string>();
      }
    }

    /// <summary>
    /// Refreshes only the pieces of the UI that depend on the state of the unit (which can refresh).
    /// Currently it's a brute-force refresh because most of the UI works like this.
    /// </summary>
    private void RefreshNameAndInfo(Entity entity, ModuleNameAndInfo config)
    {
      // Update the satisfaction string
      if ((config == null) || (_nameAndInfoModule.activeSelf == false))
      {
        return;
      }

      if (config.repaircleanbutton && entity.config.unit != null && entity.config.unit.grimeenabled)
      {
        GameObject child = UIUtil.GetChild(_nameAndInfoModule, "Repair Renovate");
        // The row is visible only while the unit's grime is high enough to renovate.
        bool show = entity.data.unit.isGrimeEnoughToRenovate;
        child.SetActive(show);
        if (show)
        {
          // The button can be pressed only when three things hold: no renovate task exists yet for
          // this entity id, a "support-maintenance" unit exists, and the player can pay the
          // renovation cost.
          bool enabled = !Game.ctx.sim.support.DoesTaskExist(SupportTaskType.TaskRenovate, _eid);
          bool support = Game.ctx.entityman.UnitExistsByTemplate("support-maintenance");
          Money cost = Game.ctx.sim.support.GetRenovationCost(entity);
          bool canSpend = enabled && support && Game.ctx.sim.player.CanSpend(cost);
          UIUtil.GetButton(child, "Renovate Button").interactable = canSpend;
        }
      }

      // Satisfaction
      if (config.satisfaction)
      {
        TextMeshProUGUI satText = UIUtil.GetTextMesh(_nameAndInfoModule, "Satisfaction");

        // Get happiness info
        PController happiness = entity.data.unit.satvalue;
        // The face comes from the current happiness, and the arrow from the gap between goal and
        // current. For example, current 0.4 and goal 0.5 give a gap of 0.1, which shows the up
        // arrow.
        string satKey = HappinessToSpriteKey(happiness.current);
        string changeKey = HappinessMovementToSpriteKey(happiness.goal - happiness.current);

        // Get reasons
        List<string> reasons = new List<string>();
        // A new list is built on every refresh. Reasons whose magnitude is 0.01 or less are
        // dropped.
        PopulateSatisfactionReasons(entity, reasons, 0.01f);

        // Only reassemble the string if something changed.
        bool unitSatisfactionChanged =
            (satKey != this.lastHappinessKey || changeKey != this.lastHappinessChangeKey ||
            !ListUtil.ElementsEqual(reasons, lastSatReasons));

        // After a rebuild, the new reasons list becomes the cache and is never changed afterwards,
        // so the next comparison uses exactly what is shown.
        if (unitSatisfactionChanged)
        {
          // Display satisfaction changes
          _sb.Append(Loc.Get("ui.unitinfo.sat"));
          _sb.Append(" ");
          _sb.Append(Loc.Get(satKey));
          if (changeKey != null)
          {
            _sb.Append(" ");
            _sb.Append(Loc.Get(changeKey));
          }
          // The two line breaks put a blank line between the satisfaction header and the reason
          // lines.
          _sb.AppendLine();
          _sb.AppendLine();

          // Display reason strings
          foreach (string reason in reasons)
          {
            _sb.AppendLine(reason);
          }
          satText.text = _sb.ToStringAndReset();
          this.lastHappinessKey = satKey;
          this.lastHappinessChangeKey = changeKey;
          this.lastSatReasons = reasons;
        }
      }
    }

    /// <summary>
    /// Runs the renovation for the shown entity and plays the purchase and renovate sounds. It then
    /// refreshes so the button state reflects the new task.
    /// </summary>
    private void TriggerRenovateUnit()
    {
      // Renovate sim code throws if it can't be done, so this should be safe.
      Game.ctx.sim.support.StartRenovate(GetEntity());
      Game.serv.audio.PlayUISFX(UIEffectType.Purchase);
      Game.serv.audio.PlayUISFX(UIEffectType.ButtonClickRenovate);
      RefreshContents();
    }

    private void OnNameButtonClick()
    {
      _inputField.ActivateInputField();
    }

    private void OnEvictButton()
    {
      GetEntity().components.unit.StartEviction();
    }

    private void OnAdaButton()
    {
      Ada.AdaReport.Show(Ada.AdaReport.Type.TenantListing);
    }

    private void OnEndEdit(string name)
    {
      // Reads the field's text rather than the argument. Empty text leaves the stored name
      // unchanged.
      string escaped = _inputField.text;
      if (escaped != String.Empty)
      {
        Entity entity = GetEntity();
        entity.data.unit.instance.SetNameEscaped(escaped);
      }
    }

    /// <summary>
    /// Populates the reasons describing the unit's satisfaction state.
    /// Currently expected to be run each frame because the satisfaction can change.
    /// </summary>
    private static void PopulateSatisfactionReasons(Entity e, List<string> reasons, float velThreshold)
    {
      // Check for move out notice
      if (e.components.unit.IsInDangerOfMovingOut())
      {
        // The move-out warning is always listed before the per-reason lines.
        reasons.Add(Loc.Get("ui.details.moveoutdanger"));
      }

      // Check each satisfaction reason
      UnitData unit = e.data.unit;
      // satreasons is indexed by SatisfactionReason values, so position i must hold the value for
      // the member cast from i.
      for (int reasonIndex = 0, length = unit.satreasons.Count; reasonIndex < length; reasonIndex++)
      {
        // Only show items if they're actually impacting us, for clarity
        float reasonSat = unit.satreasons[reasonIndex];
        // Only values outside ±velThreshold are listed. With 0.01, a value of 0.005 is skipped,
        // while -0.02 is listed with the negative key.
        if (reasonSat > velThreshold || reasonSat < -velThreshold)
        {
          // Lookup the reason for the unit in question
          SatisfactionReason reasonEnum = (SatisfactionReason)reasonIndex;
          switch (reasonEnum)
          {
            // Special case: custom formatting order
            case SatisfactionReason.ReasonPlacementReq:
              // The unit adds one line per failed placement requirement, each prefixed with the
              // neutral face string and a space.
              e.components.unit.GetFailedRequirementsStrings(e, reasons, Loc.Get("ui.face.neutral") + " ");
              break;
            // Special cases: Need to display cap percentage
            case SatisfactionReason.ReasonUtilsPower:
            case SatisfactionReason.ReasonUtilsWater:
            case SatisfactionReason.ReasonUtilsGas:
            case SatisfactionReason.ReasonUtilsPhone:
            case SatisfactionReason.ReasonUtilsCable:
              // The sign of the value chooses the positive or negative key for the utility line.
              reasons.Add(FindUtilityReason(e, reasonEnum, reasonSat > 0));
              break;
            // Special cases: Need to display golden age
            case SatisfactionReason.ReasonGoldenAge:
              // This may add nothing at all, when no golden age is active.
              ApplyCurrentGoldenAgeReason(reasonEnum, reasonSat > 0, reasons);
              break;
            default:
              reasons.Add(GetReasonString(reasonEnum, reasonSat > 0));
              break;
          }
        }
      }

      // Check for failed requests
      PopulateFailedRequests(e, reasons);
    }

    /// <summary>
    /// Builds "ui." plus the lowercased enum name plus ".p" or ".n". For example, ReasonUtilsPower
    /// with positive false gives "ui.reasonutilspower.n".
    /// </summary>
    protected static string GetReasonKey(SatisfactionReason reason, bool positive)
    {
      string reasonString = Enum.GetName(typeof(SatisfactionReason), reason).ToLowerInvariant();

      // Populate the string builder, then grab as string and reset with one call
      tmp_sb.Append("ui.");
      tmp_sb.Append(reasonString);
      tmp_sb.Append(positive ? ".p" : ".n");

      return tmp_sb.ToStringAndReset();
    }

    protected static string GetReasonString(SatisfactionReason reason, bool positive)
    {
      return Loc.Get(GetReasonKey(reason, positive));
    }

    /// <summary>
    /// Builds "ui.taskfail." plus the lowercased task type name and localizes it. The shared
    /// builder is emptied by setting Length to 0.
    /// </summary>
    protected static string GetTaskFailureString(SupportTaskType type)
    {
      string typeName = Enum.GetName(typeof(SupportTaskType), type).ToLowerInvariant();
      tmp_sb.Append("ui.taskfail.");
      tmp_sb.Append(typeName);

      string result = Loc.Get(tmp_sb.ToString());
      tmp_sb.Length = 0;
      return result;
    }

    /// <summary>
    /// A shared scratch builder for the key methods above. It is emptied after every use.
    /// </summary>
    private static StringBuilder tmp_sb = new StringBuilder();
    /// <summary>
    /// A shared scratch set of timed-out task types. Being a set, it lists each type once.
    /// </summary>
    private static HashSet<SupportTaskType> tmp_taskset
        = new HashSet<SupportTaskType>(new SupportTaskTypeEqualityComparer());

    protected static void PopulateFailedRequests(Entity e, List<string> reasons)
    {
      // The set is cleared both before and after use, so the next caller starts empty.
      tmp_taskset.Clear();
      e.components.unit.FindTimedOutRequests(ref tmp_taskset);

      if (tmp_taskset.Count > 0)
      {
        // Display all elements
        foreach (SupportTaskType type in tmp_taskset)
        {
          reasons.Add(GetTaskFailureString(type));
        }
      }
      tmp_taskset.Clear();
    }

    /// <summary>
    /// Appends "cap" to the reason key when the unit is connected to that utility. For example,
    /// "ui.reasonutilspower.p" becomes "ui.reasonutilspower.pcap".
    /// </summary>
    private static string FindUtilityReason(Entity e, SatisfactionReason reason, bool positive)
    {
      RangeType type = ReasonToRangeType(reason);
      string key = GetReasonKey(reason, positive);
      bool capped = e.components.unit.IsConnectedToUtilities(type);
      if (capped)
      {
        key += "cap";
      }
      return Loc.Get(key);
    }
    /// <summary>
    /// Applies the current golden age based satisfaction reason if present (and the user wants to see it).
    /// This is special because the satreasons list doesn't contain the information to tell us which
    /// age we're in, and if nothing showed up we should show nothing.
    /// </summary>
    private static void ApplyCurrentGoldenAgeReason(SatisfactionReason reason, bool positive, List<string> reasons)
    {
      // The satreasons value gives only the sign. The age's display name comes from the
      // simulation's active age.
      GoldenAgeOption ageContributing = Game.ctx.sim.goldenage.GetActiveAgeOrNull();

      if (ageContributing != null)
      {
        var key = GetReasonKey(reason, positive);
        reasons.Add(Loc.Get(key, "name", Loc.Get(ageContributing.locname)));
      }
    }

    private static RangeType ReasonToRangeType(SatisfactionReason reason)
    {
      // Only the five utility reasons reach this from PopulateSatisfactionReasons. Any other
      // reason maps to Nav.
      switch (reason)
      {
        case SatisfactionReason.ReasonUtilsCable: return RangeType.UtilCable;
        case SatisfactionReason.ReasonUtilsGas: return RangeType.UtilGas;
        case SatisfactionReason.ReasonUtilsPhone: return RangeType.UtilPhone;
        case SatisfactionReason.ReasonUtilsPower: return RangeType.UtilPower;
        case SatisfactionReason.ReasonUtilsWater: return RangeType.UtilWater;
        default: return RangeType.Nav;
      }
    }

    public static string HappinessToSpriteKey(float happiness)
    {
      // The thresholds are checked in rising order and the first one above the happiness wins. Any
      // value at or above HappinessGood maps to superhappy.
      if (happiness < PeepConstants.HappinessBad)
      {
        return "ui.face.mad";
      }
      if (happiness < PeepConstants.HappinessOk)
      {
        return "ui.face.neutral";
      }
      if (happiness < PeepConstants.HappinessGood)
      {
        return "ui.face.happy";
      }
      return "ui.face.superhappy";
    }

    public static string HappinessMovementToSpriteKey(float delta)
    {
        // A dead zone of ±0.01 means no arrow. A delta of 0.005 returns null, and the caller then
        // leaves out the trend text.
        if (delta > 0.01)
        {
          return "ui.icon.triangleup";
        }
        if (delta < -0.01)
        {
          return "ui.icon.triangledown";
        }
        else
        {
          return null;
        }
    }


    private void InitWorkplaceInfo(Entity entity, ModuleWorkplaceInfo config)
    {
      // Show and enable but don't make it process anything
      if (config == null)
      {
        _workplaceInfoModule.SetActive(false);
        return;
      }
      // The module is shown here, and every child below is switched on or off by its own config
      // flag.
      _workplaceInfoModule.SetActive(true);

      // Title
      // Standardized.
      TextMeshProUGUI title = UIUtil.GetTextMesh(_workplaceInfoModule, "Title");
      title.text = Loc.Get("ui.info.workplaceinfo");

      // Hide the rent slider for a new opening
      ShowUnitRentSlider(false);

      // Init static content (rent), as well as enabling all the toggles that are hidden
      GameObject panel = UIUtil.GetChild(_workplaceInfoModule, "Panel");
      // Rent text and the rent button appear only when the rent option is set.
      panel.SetActive(config.rent);

      if (config.rent)
      {
        // Custom rent calculation based on 1) contracted base or 2) if the unit doesn't support one, storedbase
        Money rentbase = entity.components.unit.GetRentContractualBase();
        Money rentstored = entity.components.unit.GetRentContractualActuallyPaid();
        TMPro.TextMeshProUGUI rentText = UIUtil.GetTextMesh(panel, "Rent");
        // The text shows the rent actually paid, formatted as a whole number. The contractual base
        // only controls whether the rent button appears.
        rentText.text = Loc.Get("ui.unitinfo.rentstatic", "x", Loc.FormatNumber((int)rentstored));

        // Rent button
        UnityEngine.UI.Button rentButton = UIUtil.GetButton(panel, "Rent Button");
        rentButton.onClick.SetListener(ToggleUnitRentSlider);
        // A zero contractual base hides the rent button. Otherwise the slider takes the static
        // showRentSlider state, so it stays open across shows.
        rentButton.gameObject.SetActive(rentbase != 0);
        if (rentbase != 0)
        {
          ShowUnitRentSlider(showRentSlider);
        }
      }

      // Work Hours
      // Condition: has a workplace
      TextMeshProUGUI workHoursText = UIUtil.GetTextMesh(_workplaceInfoModule, "Work Hours");
      workHoursText.gameObject.SetActive(config.workhours);
      if (config.workhours)
      {
        // The workhours option requires a workplace config on the entity.
        DailyInterval interval = entity.config.workplace.workhours;
        workHoursText.text = Loc.Get("ui.unitinfo.workhours", "range", Loc.TimeRange(interval.from, interval.to));
      }

      // Setup worker/resident panel
      GameObject people = UIUtil.GetChild(_workplaceInfoModule, "People Panel");
      people.SetActive(config.numpeople);
      if (config.numpeople)
      {
        // Set number of people
        TextMeshProUGUI peopleAmount = UIUtil.GetTextMesh(people, "People");
        int numPeople;
        string peopleKey;
        // Entities with a workplace config show the configured worker count. All others show the
        // resident count, or 0 when there is no residence data or no residents list.
        bool hasRole = entity.config.workplace != null;
        if (hasRole)
        {
          numPeople = (int)entity.config.workplace.GetWorkerCount();
          peopleKey = "ui.unitinfo.workers";
        }
        else
        {
          numPeople = (entity.data.residence == null || entity.data.residence.residents == null) ? 0 : entity.data.residence.residents.peeps.Count;
          peopleKey = "ui.unitinfo.residents";
        }
        peopleAmount.text = Loc.Get(peopleKey, "x", numPeople);

        // Cycle workers button
        UnityEngine.UI.Button cycleWorkersButton = UIUtil.GetButton(people, "Cycle Workers");
        UnityEngine.UI.Button cycleResidentsButton = UIUtil.GetButton(people, "Cycle Residents");

        // Cycle workers button
        cycleWorkersButton.gameObject.SetActive(false);
        if (config.cycleworkers && entity.data.workplace.workers != null)
        {
          cycleWorkersButton.gameObject.SetActive(true);
          // Stores a snapshot of worker ids and resets the index. Workers who join or leave later
          // are not picked up until the next show.
          peeps = entity.data.workplace.workers.Select(worker => worker.id).ToList();
          currentPeep = 0;
          cycleWorkersButton.onClick.SetListener(GoToNextPeep);
        }

        // Cycle residents button
        cycleResidentsButton.gameObject.SetActive(false);
        if (config.cycleresidents && entity.data.residence.residents != null)
        {
          cycleResidentsButton.gameObject.SetActive(true);
          peeps = entity.data.residence.residents.peeps.Select(peep => peep.id).ToList();
          currentPeep = 0;
          cycleResidentsButton.onClick.SetListener(GoToNextPeep);
        }
      }
    }

    /// <summary>
    /// Compares the rent actually paid with lastRent. Only a change rewrites the text and moves the
    /// slider.
    /// </summary>
    private void RefreshWorkplaceInfo(Entity entity, ModuleWorkplaceInfo config)
    {
      if (config == null || _workplaceInfoModule.activeSelf == false)
      {
        return;
      }
      // Rent can change, the slider might be updating (we dont want to check every frame, so various things turn on and off)
      Money actualrent = entity.components.unit.GetRentContractualActuallyPaid();
      if (actualrent != lastRent)
      {
        lastRent = actualrent;
        var rentText = UIUtil.GetTextMesh(_workplaceInfoModule, "Panel/Rent");
        rentText.text = Loc.Get("ui.unitinfo.rentstatic", "x", actualrent);	
        UpdateRentSlider();
      }
    }

    /// <summary>
    /// The index advances modulo the list size. With three peeps the clicks visit indexes 1, 2 and
    /// 0; with one peep the index stays at 0.
    /// </summary>
    private void GoToNextPeep()
    {
      if (peeps == null || peeps.Count == 0)
      {
        return;
      }
      currentPeep = (currentPeep + 1) % peeps.Count;
      Entity peep = Game.ctx.entityman.Find(peeps[currentPeep]);
      // An id that no longer resolves ends this click without moving the camera, but the index has
      // already advanced.
      if (peep == null)
      {
        return;
      }

      GridPosF pos;
      peep.components.placement.GetFootprintCenter(out pos);
      Game.serv.camera.SetPosition(pos.ToWorldPos(), true, 1.0f); // Positioning without enabling focus mode
    }

    /*
     * Rent display
     */

    private static bool showRentSlider = false;

    /// <summary>
    /// The flag is static, so the open or closed state carries over to other entities and later
    /// shows.
    /// </summary>
    private void ToggleUnitRentSlider()
    {
      showRentSlider = !showRentSlider;
      ShowUnitRentSlider(showRentSlider);
    }

    /// <summary>
    /// Opening the slider sets its label, wires the value listener and syncs the handle to the
    /// unit's rent modifier. Closing only hides it.
    /// </summary>
    private void ShowUnitRentSlider(bool show) {
      GameObject slider = UIUtil.GetChild(_workplaceInfoModule, "Rent Slider Area");
      if (show)
      {
        slider.SetActive(true);
        UIUtil.GetTextMesh(slider, "Rent Slider/Text Left").text = Loc.Get("ui.unitinfo.rentlabel");
        UIUtil.GetChild(slider, "Rent Slider/Slider").GetComponent<UnityEngine.UI.Slider>().onValueChanged.SetListener(OnRentSliderValueChanged);
        UpdateRentSlider();
      }
      else
      {
        slider.SetActive(false);
      }
    }

    private void UpdateRentSlider()
    {
      float rentMod = GetEntity().data.unit.rentmod;
      GameObject slider = UIUtil.GetChild(_workplaceInfoModule, "Rent Slider Area/Rent Slider");
      UnityEngine.UI.Slider handle = UIUtil.GetChild(slider, "Slider").GetComponent<UnityEngine.UI.Slider>();
      // The modifier range 0 to 2 is mapped onto the slider range, so a modifier of 1 sits in the
      // middle. Setting a UnityEngine.UI.Slider's value raises onValueChanged when the value
      // changes, which calls OnRentSliderValueChanged.
      handle.value = MathUtil.ConvertRange(rentMod, 0, 2f, handle.minValue, handle.maxValue);
      UIUtil.GetTextMesh(slider, "Text Right").text = Loc.Percentage(rentMod);
    }

    private void OnRentSliderValueChanged(float newvalue)
    {
      Entity entity = GetEntity();
      GameObject slider = UIUtil.GetChild(_workplaceInfoModule, "Rent Slider Area/Rent Slider");
      UnityEngine.UI.Slider handle = UIUtil.GetChild(slider, "Slider").GetComponent<UnityEngine.UI.Slider>();

      // A value of 1 means "snap to" green
      float percentage = MathUtil.ConvertRange(newvalue, handle.minValue, handle.maxValue, 0f, 2.0f);
      if (Math.Abs(percentage - 1f) < 0.02)
      {
        percentage = 1f;
      }
      entity.components.unit.SetRentMultiplier(percentage);

      // Delaying refresh of contents a little bit because slider change marks dirty and overrides the sim update later.
      TimerUtil.RunNextFrame(()=> {
        // The entity is captured when the slider changes, so the deferred update works on that
        // entity even if the dialog has moved on.
        entity.components.unit.UpdateSatisfaction(true);
        RefreshContents();
      });
    }


    /*
     * Daily Variable Rent Module to Display Rent and Touristry
     * Includes:
     * - Revenues Today
	 *     "Today: {{amt}}"
     * - Revenues Yesterday
	 *     Yesterday: {{amt}}
     * - Customers Yesterday
	 *     Customers Yesterday: {{amt}}
     * - Regulars Today
	 *     Regulars Today: {{amt}}
	 *
	 * "Daily Variable Rent" for title
     */

    private void InitVariableRent(Entity entity, ModuleVariableRent config)
    {
      // Shows the module and sets its title. The live numbers are filled in by
      // RefreshVariableRent.
      if (config == null)
      {
        _variableRentModule.SetActive(false);
        return;
      }
      _variableRentModule.SetActive(true);

      // Title
      TextMeshProUGUI title = UIUtil.GetTextMesh(_variableRentModule, "Title");
      title.text = Loc.Get("ui.info.variablerent");

      // Reset values
      lastRentToday = (Money)(-999);
      lastRentYesterday = (Money)(-999);
      lastCustomersYesterday = (Money)(-999);
      lastRegularCustomers = (Money)(-999);
    }

    /// <summary>
    /// Cached values for the four daily lines. InitVariableRent resets them to the marker value, so
    /// the first refresh rewrites every line whose value differs from it.
    /// </summary>
    Money lastRentToday = (Money)(-999);
    Money lastRentYesterday = (Money)(-999);
    Money lastCustomersYesterday = (Money)(-999);
    Money lastRegularCustomers = (Money)(-999);


    private void RefreshVariableRent(Entity entity, ModuleVariableRent config)
    {
      // Each of the four lines is rewritten only when its value differs from its cache.
      if (config == null || _variableRentModule.activeSelf == false)
      {
        return;
      }

      // Daily table stats, only updated when they change
      if (entity.data.service.today.revs != lastRentToday)
      {
        TextMeshProUGUI rentToday = UIUtil.GetTextMesh(_variableRentModule, "Rent Today");
        rentToday.text = Loc.Get("ui.unitinfo.revstoday", "amt", Loc.Money(entity.data.service.today.revs));
        lastRentToday = entity.data.service.today.revs;
      }
      if (entity.data.service.yesterday.revs != lastRentYesterday)
      {
        TextMeshProUGUI rentYesterday = UIUtil.GetTextMesh(_variableRentModule, "Rent Yesterday");
        rentYesterday.text = Loc.Get("ui.unitinfo.revsyesterday", "amt", Loc.Money(entity.data.service.yesterday.revs));
        lastRentYesterday = entity.data.service.yesterday.revs;
      }
      // The counts are cast to Money only so they can be compared with, and stored in, the Money
      // caches.
      if ((Money)entity.data.service.yesterday.customers != lastCustomersYesterday)
      {
        TextMeshProUGUI customers = UIUtil.GetTextMesh(_variableRentModule, "Customers Yesterday");
        customers.text = Loc.Get("ui.unitinfo.customers", "amt", entity.data.service.yesterday.customers);
        lastCustomersYesterday = (Money)entity.data.service.yesterday.customers;
      }
      if ((Money)entity.data.service.today.favoritedby != lastRegularCustomers)
      {
        TextMeshProUGUI regularsToday = UIUtil.GetTextMesh(_variableRentModule, "Regular Customers");
        regularsToday.text = Loc.Get("ui.unitinfo.regulars", "amt", entity.data.service.today.favoritedby);
        // The regulars line is hidden while the count is zero.
        regularsToday.gameObject.SetActive(entity.data.service.today.favoritedby != 0);
        lastRegularCustomers = (Money)entity.data.service.today.favoritedby;
      }
    }

    private void InitEpilogue(Entity entity, ModuleEpilogue config)
    {
      if (config == null)
      {
        _epilogueModule.SetActive(false);
        return;
      }
      _epilogueModule.SetActive(true);

      // Text - you can add any available overload here with code
      TextMeshProUGUI other = UIUtil.GetTextMesh(_epilogueModule, "Other Text");
      // The text starts empty, and each matching part is appended in a fixed order: residence,
      // collector, dock, then meter.
      other.text = string.Empty;
      if (entity.components.residence != null)
      {
        other.text += FindResidenceInfo(entity);
      }
      if (entity.components.collector != null)
      {
        other.text += FindCollectorInfo(entity);
      }
      if (entity.components.dock != null)
      {
        other.text += FindDockInfo(entity);
      }
      // The utilityprovided option requires a closet config on the entity.
      if (config.utilityprovided && entity.config.closet.IsMeter())
      {
        other.text += FindMeterInfo(entity);
      }      
      // The text line is hidden when no part added anything.
      other.gameObject.SetActive(other.text != string.Empty);

      bool isSupportUnitSimple = entity.config.template == "support-maintenance";
      bool isSupportUnitExpanded = entity.config.template == "support-maintenance-expanded";

      // Renovation buttons
      GameObject repair = UIUtil.GetChild(_epilogueModule, "Repair");
      repair.SetActive(false);
      // The renovation block appears only for the two support-maintenance templates, and only when
      // the config allows it.
      if (config.mayberenovate)
      {
        if (isSupportUnitSimple || isSupportUnitExpanded)
        {
          repair.SetActive(true);
          RefreshRenovateButtons(entity);
        }
      }

      // Maintenance buttons
      UnityEngine.UI.Button evictButton = UIUtil.GetButton(_epilogueModule, "Panel/Evict Button");
      // The evict and Ada buttons are each shown and wired only when the config asks for them.
      evictButton.gameObject.SetActive(config.evictbutton);
      if (config.evictbutton)
      {
        evictButton.onClick.SetListener(OnEvictButton);
      }
      UnityEngine.UI.Button adaButton = UIUtil.GetButton(_epilogueModule, "Panel/Ada Button");
      adaButton.gameObject.SetActive(config.adabutton);
      if (config.adabutton)
      {
        adaButton.onClick.SetListener(OnAdaButton);
      }
      TextMeshProUGUI breakage = UIUtil.GetTextMesh(_epilogueModule, "Breakage");
      breakage.gameObject.SetActive(config.breakagetext);
      if (config.breakagetext)
      {
        breakage.text = Loc.Get("ui.unitinfo.broken");
      }
    }

    private string FindMeterInfo(Entity entity)
    {
        StringBuilder sb = MideTra.Utils.StringBuilderPool.Instance.Allocate();
        // A closet with no provides entries gives no meter text.
        if (entity.config.closet.provides.Count < 1)
        {
            return string.Empty;
        }

        var meter = entity.config.closet.provides[0];
        var type = meter.type;

        sb.AppendLine(Loc.Get("ui.unitinfo.utilprod"));
        sb.AppendLine(Loc.Get("ui.unitinfo.iconentry",
            "icon", Loc.UtilityIcon(type),
            "name", Loc.UtilityName(type),
            "amt", meter.provides.Evaluate()));

        // Metric stats
        var totalAvailability = Game.ctx.sim.infra.stats.GetAvailable(type);
        var totalDemand = Game.ctx.sim.infra.stats.GetNeeded(type);
        // Demand is divided by availability, giving 0 when availability is zero. For example, a
        // demand of 300 with 400 available gives 0.75.
        float perc = (totalAvailability == 0) ? 0 : ((float)totalDemand) / ((float)totalAvailability);
        sb.AppendLine();
        sb.AppendLine(Loc.Get("ui.unitinfo.utilstats"));
        sb.AppendLine(Loc.Get("ui.unitinfo.utiltot",
            "icon", Loc.UtilityIcon(type),
            "amt", totalAvailability));
        sb.AppendLine(Loc.Get("ui.unitinfo.utildem",
            "icon", Loc.UtilityIcon(type),
            "amt", totalDemand));
        sb.AppendLine(Loc.Get("ui.unitinfo.utilcap",
            "icon", Loc.UtilityIcon(type),
            "percent", Loc.Percentage(perc)));

        return MideTra.Utils.StringBuilderPool.Instance.ProduceValueAndFree(sb);
    }

    private string FindResidenceInfo(Entity entity)
    {
      // Shows a waiting message only while the residence has no residents. Otherwise it
      // contributes nothing.
      if (!entity.components.residence.HasResidents)
      {
        return Loc.Get("ui.unitinfo.reswaiting");
      }
      return string.Empty;
    }
    
    private string FindDockInfo(Entity entity)
    {
      DockComponent dcc = entity.components.dock;
      // A consuming dock lists how many bays it needs. Any other dock lists its totals; for
      // example 4 total with 1 claimed shows 3 available.
      if (dcc.config.type == DockConfig.Type.Consumes)
      {
        return Loc.GetPluralized("ui.unitinfo.needbays", dcc.config.amount, "amt", dcc.config.amount);
      }
      return Loc.Get("ui.unitinfo.docks", "total", dcc.baysTotal, "occ", dcc.baysClaimed, "avail", dcc.baysTotal - dcc.baysClaimed);
    }

    private string FindCollectorInfo(Entity entity)
    {
      CollectorComponent collector = entity.components.collector;
      CollectorConfig cconfig = entity.config.collector;
      StringBuilder sb = MideTra.Utils.StringBuilderPool.Instance.Allocate();
      // The trash or recycle key is chosen from the collected item, and the same choice picks the
      // error key further down.
      bool isTrashRemoval = cconfig.item == TrashType.Trash;
      string amountKey = isTrashRemoval ? "ui.unitinfo.trash": "ui.unitinfo.recycle";
      sb.AppendLine(Loc.Get(amountKey, "percent", Loc.Percentage(collector.fractionOccupied)));

      if (cconfig.type == CollectorConfig.UnitType.Destroyer)
      {
        sb.AppendLine(Loc.Get("ui.unitinfo.collection", "hour", Loc.TimeFromHourOfDay(cconfig.destroytime)));
      }

      if (cconfig.type == CollectorConfig.UnitType.Bin)
      {
        // A bin with no available destroyer gets a blank line followed by the error text.
        Entity otherTruck = entity.components.collector.FindNextAvailableDestroyer();

        if (otherTruck == null)
        {
          sb.AppendLine();
          sb.AppendLine(Loc.Get(isTrashRemoval ? "ui.unitinfo.trasherror" : "ui.unitinfo.recycleerror"));
        }
      }
      return MideTra.Utils.StringBuilderPool.Instance.ProduceValueAndFree(sb);
    }

    private void RefreshRenovateButtons(Entity entity)
    {
      bool isSupportUnitSimple = entity.config.template == "support-maintenance";
      bool isSupportUnitExpanded = entity.config.template == "support-maintenance-expanded";

      // Returns at once for any template other than the two support-maintenance ones.
      if (!(isSupportUnitSimple || isSupportUnitExpanded))
      {
        // Buttons have already been disabled and cannot be enabled by this function, ignore.
        return;
      }

      GameObject repair = UIUtil.GetChild(_epilogueModule, "Repair");
      UIUtil.GetTextMesh(repair, "Label").text = Loc.Get("ui.unitinfo.ren.title");

      // Set up each of the five classes of buttons
      SetUpRenovateButton(repair, "Offices", "ui.unitinfo.ren.off", SupportTaskManager.RenovationTargetType.Offices);
      SetUpRenovateButton(repair, "Restaurants", "ui.unitinfo.ren.rest", SupportTaskManager.RenovationTargetType.Restaurants);
      SetUpRenovateButton(repair, "Retail", "ui.unitinfo.ren.ret", SupportTaskManager.RenovationTargetType.Retail);
      SetUpRenovateButton(repair, "Apartments", "ui.unitinfo.ren.apts", SupportTaskManager.RenovationTargetType.Apartments);
      SetUpRenovateButton(repair, "Everything", "ui.unitinfo.ren.all", SupportTaskManager.RenovationTargetType.All);

      // The automate toggle appears only for the expanded template. It reflects and sets the
      // simulation's auto-renovate flag.
      UnityEngine.UI.Toggle automate = UIUtil.GetChild(repair, "Automate").GetComponent<UnityEngine.UI.Toggle>();
      if (isSupportUnitExpanded)
      {
        automate.gameObject.SetActive(true);
        automate.isOn = Game.ctx.sim.support.data.autorenovate;
        automate.onValueChanged.SetListener(OnAutomateChange);
      }
      else
      {
        automate.gameObject.SetActive(false);
      }
    }

    private void OnAutomateChange(bool value)
    {
      Game.ctx.sim.support.SetAutoRenovate(value);
    }

    /// <summary>
    /// Sets up one of the renovation buttons.
    /// </summary>
    private void SetUpRenovateButton(GameObject parent, string child, string lockey, SupportTaskManager.RenovationTargetType type)
    {
      GameObject choiceObj = UIUtil.GetChild(parent, child);
      UnityEngine.UI.Button renovateButton = UIUtil.GetButton(choiceObj, "Button");
      Money cost;
      // Fills the shared tmp_eids with the targets of this type and returns their total cost. The
      // five button setups use this list one after another.
      Game.ctx.sim.support.CountNeedingRenovation(type, out cost, ref tmp_eids);
      int total = tmp_eids.Count;
      // True when there is at least one target and the player can afford the cost, which means
      // the button is usable.
      bool usable = total > 0 && Game.ctx.sim.player.CanSpend(cost);
      string costString = Loc.Money(cost);
      UIUtil.GetTextMesh(choiceObj, "Label").text = Loc.GetPluralized(lockey, total, "num", total);
      UIUtil.GetButtonTextMesh(renovateButton).text = usable ? costString : TextUtil.ColorifyTextMesh(costString, TextUtil.TEXT_DISABLED_COLOR);
      renovateButton.enabled = renovateButton.interactable = usable;
      // Old listeners are removed first, so a button with zero targets does nothing when clicked.
      renovateButton.onClick.RemoveAllListeners();
      if (total > 0)
      {
        // copy the targets now because the sim could change before the renovation begins
        List<int> copy = new List<int>(tmp_eids);
        renovateButton.onClick.SetListener(() =>
        {
          Game.ctx.sim.support.StartRenovate(type, copy);
          Game.serv.audio.PlayUISFX(UIEffectType.Purchase);
          Game.serv.audio.PlayUISFX(UIEffectType.ButtonClickRenovate);
          // After starting, all five buttons are rebuilt, so their counts and costs reflect the
          // renovation just queued.
          RefreshRenovateButtons(GetEntity());
        });

      }
    }

    private void RefreshEpilogue(Entity entity, ModuleEpilogue config)
    {
      // Only the breakage line changes here. It is shown only when the config enables it and the
      // entity's path is broken.
      if (config == null || _epilogueModule == null)
      {
        return;
      }

      // Breakage text
      TextMeshProUGUI breakage = UIUtil.GetTextMesh(_epilogueModule, "Breakage");
      breakage.gameObject.SetActive(false);

      if (config.breakagetext)
      {
        breakage.gameObject.SetActive(entity.components.path.IsBroken);
      }
    }
  }
}
