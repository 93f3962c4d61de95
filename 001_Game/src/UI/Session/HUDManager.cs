/*
 * The session's HUD: owns the clock, tickers, build ribbon, map layers, flyouts, lot display and
 * the dialogs the sim opens (info, move-ins, contracts, hints, placement). The always-on parts show
 * when it initializes; escape and cancel close the topmost open HUD dialog; the ribbon's and the
 * hints' state is saved with the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Services;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Quests;
using Game.Session.Sim;
using Game.UI.Flyouts;
using Game.UI.Session.HUD;
using Game.UI.Session.InfoDialogs;
using Game.UI.Session.Lot;
using Game.UI.Session.MoveIns;
using Game.UI.Session.Quests;
using Game.Util;

namespace Game.UI.Session
{
  public class HUDManager : BaseManager, ISaveLoadProvider
  {
    public FlyoutManager flyouts;
    public LotDisplay lots;
    public HUDClock clock;
    public TickerPanel tickers;
    public BuildRibbon newbuild;
    public HUDMapLayers hudmap;
    public QuestDialog quests;
    public UnitInfoDialog unitinfo;
    public PeepInfoDialog peepinfo;
    public EntityPlacementDialog placement;
    public MoveInAdDialog addialog;
    public MoveInTenantsDialog tenantsdialog;
    public MoveInServicesDialog servicesdialog;
    public OneTimeHintPanel onetimehints;
    public HUDPlacementMouseover placementmo;

    private List<BaseDialog> _dialogs;

    public override List<Type> GetManagerDependencies()
    {
      return new List<Type> { typeof(GameClock), typeof(EntityManager), typeof(BoardManager), typeof(SimManager), typeof(QuestManager) };
    }

    public override void Initialize(SessionContext ctx)
    {
      base.Initialize(ctx);

      flyouts = new FlyoutManager();
      flyouts.Initialize();
      lots = new LotDisplay();
      lots.Initialize();

      _dialogs = new List<BaseDialog> {
        (clock = new HUDClock()), (tickers = new TickerPanel()), (newbuild = new BuildRibbon()), (hudmap = new HUDMapLayers()),
        (quests = new QuestDialog()), (unitinfo = new UnitInfoDialog()), (peepinfo = new PeepInfoDialog()),
        (placement = new EntityPlacementDialog()), (addialog = new MoveInAdDialog()), (tenantsdialog = new MoveInTenantsDialog()),
        (servicesdialog = new MoveInServicesDialog()), (onetimehints = new OneTimeHintPanel()), (placementmo = new HUDPlacementMouseover()),
      };
      foreach (var dialog in _dialogs)
      {
        dialog.Initialize();
      }

      // The ribbon must be up before a save loads into it.
      clock.Show();
      tickers.Show();
      newbuild.Show();
      hudmap.Show();
    }

    public override void Release()
    {
      for (int i = _dialogs.Count - 1; i >= 0; i--)
      {
        _dialogs[i].Hide();
        _dialogs[i].Release();
      }
      _dialogs = null;
      lots.Release();
      flyouts.Release();
      base.Release();
    }

    public override void Update()
    {
      flyouts.Update();
      // Info dialogs show live sim state, so they refresh every frame.
      unitinfo.Update();
      peepinfo.Update();
      addialog.Update();
    }

    /// <summary>
    /// Escape closes the top popup if there is one; otherwise the current input mode cancels,
    /// which in the default mode comes back here through OnCancel.
    /// </summary>
    public void OnEscape()
    {
      if (Game.serv.dialogs.TopPopupUnsafe != null)
      {
        Game.serv.dialogs.RemoveTopPopup();
        return;
      }
      var mode = Game.serv.input.Peek();
      if (mode != null)
      {
        mode.OnCancel();
      }
    }

    /// <summary>
    /// Closes the topmost open HUD dialog: hints, contracts, move-ins, info dialogs, the lot
    /// display, then the build sub-menu.
    /// </summary>
    public void OnCancel()
    {
      var order = new ICancelableHudDialog[] { onetimehints, quests, servicesdialog, tenantsdialog, addialog, peepinfo, unitinfo };
      foreach (var dialog in order)
      {
        if (((BaseDialog)dialog).showing && dialog.CanCancel())
        {
          dialog.OnCancel();
          return;
        }
      }
      if (lots.showing)
      {
        lots.ShowLotDisplay(false);
      }
      else if (newbuild.showing && newbuild.CanCancel())
      {
        newbuild.OnCancel();
      }
    }

    /// <summary>
    /// Autosaves unless the session can't be autosaved (tutorials), then returns to the main menu
    /// on the next frame, outside the click that asked for it.
    /// </summary>
    public void TryAutosaveAndQuit()
    {
      if (Game.ctx.CanAutosaveGame)
      {
        Game.ctx.AutosaveGame(true);
      }
      TimerUtil.RunNextFrame(Game.ctx.QuitGame);
    }

    public Hashtable Save()
    {
      return SaveLoadUtils.SaveMembersByName(this);
    }

    public void Load(Hashtable data)
    {
      SaveLoadUtils.LoadMembersByName(this, data);
    }
  }
}
