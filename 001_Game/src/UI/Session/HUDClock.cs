/*
 * Runs the top HUD bar: the clock hands and time text, cash with the day's recurring delta,
 * resident and visitor counts, prestige, favors and buzz. It also wires buttons for popups, game
 * speed, save, options and quit. OnShow subscribes to clock, pause, prestige, cash, token and
 * golden age events, and OnHide removes them in reverse order. Most handlers feed RefreshStats,
 * which rewrites a label only when its cached value changed. MainHudMouseover explains hovered
 * ribbon buttons, and HUDClockPulse makes a label's color pulse to draw attention.
 */
using Game.UI.Popups;
using Game.UI.MouseOvers;
using Game.Services;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Util;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Game.UI.Session.Ada;

namespace Game.UI.Session
{
  public class HUDClock : BaseDialog
  {
    private GameObject _clockHourHand;
    private GameObject _clockMinuteHand;
    private GameObject _clockText;
    /// <summary>
    /// These fields cache the last shown values. The -1 start values make the first refresh write
    /// every label whose value is not -1.
    /// </summary>
    private Money _lastCash = (Money)(-1);
    private int _lastLocals = -1;
    private int _lastVisitors = -1;
    private int _lastPrestige = -1;
    private int _lastFavors = -1;

    public HUDClock()
      : base(true)
    {
    }

    public override void OnShow()
    {
      base.OnShow();

      Game.ctx.clock.onClockTick.Add(OnTimeChange);
      Game.ctx.clock.onPaused.Add(OnPauseChange);
      Game.ctx.sim.prestige.OnPrestigeUpdated.Add(OnPrestigeChange);
      Game.ctx.sim.player.OnCashChange.Add(OnCashChange);
      Game.ctx.sim.player.OnTokenChange.Add(OnTokenChange);
      Game.ctx.events.AddListener(GameEventType.GoldenAgeChanged, OnGoldenAgeChange);
    }
    public override void OnHide()
    {
      Game.ctx.events.RemoveListener(GameEventType.GoldenAgeChanged, OnGoldenAgeChange);
      Game.ctx.sim.player.OnTokenChange.Remove(OnTokenChange);
      Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);
      Game.ctx.sim.prestige.OnPrestigeUpdated.Remove(OnPrestigeChange);
      Game.ctx.clock.onPaused.Remove(OnPauseChange);
      Game.ctx.clock.onClockTick.Remove(OnTimeChange);

      base.OnHide();
    }

    protected override GameObject CreateGameObject()
    {
      return UIUtil.MakeUIPrefab(UIPrefab.HUDClock, UIUtil.FindCanvas());
    }
    protected override void InitializeGameObject()
    {
      UIUtil.GetButton(_go, "MoneyText").onClick.AddListener(delegate
      {
        Game.serv.dialogs.AddPopup(new Economy.CashflowPopup());
      });
      UIUtil.GetButton(_go, "TextResidents").onClick.AddListener(delegate
      {
        AdaReport.Show(AdaReport.Type.Population);
      });
      UIUtil.GetButton(_go, "TextVisitors").onClick.AddListener(delegate
      {
        AdaReport.Show(AdaReport.Type.Visitors);
      });
      UIUtil.GetButton(_go, "LoanButton").onClick.AddListener(OnLoanButton);
      // In a tutorial scenario the save button is disabled, though its listener is still attached.
      UIUtil.GetButton(_go, "Save").enabled = !Game.ctx.scenario.tutorial;
      UIUtil.GetButton(_go, "Save").onClick.AddListener(delegate
      {
        // Opening the popup is put off to the next frame instead of being done inside the click
        // handler.
        TimerUtil.RunNextFrame(() => Game.serv.dialogs.AddPopup(new SaveLoadPopup(LoadSaveOperation.Save)));
      });
      UIUtil.GetButton(_go, "Options").onClick.AddListener(delegate
      {
        TimerUtil.RunNextFrame(() => Game.serv.dialogs.AddPopup(new OptionsPopup()));
      });
      UIUtil.GetButton(_go, "Quit").onClick.AddListener(OnQuitClick);
      UIUtil.GetButton(_go, "RatingsTextBuzz").onClick.AddListener(Game.ctx.sim.goldenage.TryShowPopup);
      UIUtil.GetButton(_go, "RatingsTextFavors").onClick.AddListener(Game.ctx.sim.consultants.ShowPopup);
      UIUtil.GetButton(_go, "SpeedButton1").onClick.AddListener(Game.ctx.clock.ToggleSpeedPaused);
      UIUtil.GetButton(_go, "SpeedButton2").onClick.AddListener(Game.ctx.clock.SetSpeedNormal);
      UIUtil.GetButton(_go, "SpeedButton3").onClick.AddListener(Game.ctx.clock.SetSpeedFast);
      _clockHourHand = UIUtil.GetChild(_go, "Clock/ClockHandSmall");
      _clockMinuteHand = UIUtil.GetChild(_go, "Clock/ClockHandLarge");
      _clockText = UIUtil.GetChild(_go, "Clock/TimeText");

      // The pulse components must exist before RefreshStats below, because RefreshFavors and
      // RefreshBuzz fetch them with GetComponent.
      UIUtil.GetChild(_go, "RatingsTextBuzz").AddComponent<HUDClockPulse>();
      UIUtil.GetChild(_go, "RatingsTextFavors").AddComponent<HUDClockPulse>();
      Game.serv.mouseovers.Register(MouseOverType.MainHudRibbonButton, new MainHudMouseover());

      RefreshTimeDisplay(true);
      RefreshStats();
    }
    protected override void ReleaseGameObject()
    {
      Game.serv.mouseovers.Unregister(MouseOverType.MainHudRibbonButton);

      _clockText = null;
      _clockHourHand = null;
      _clockMinuteHand = null;

      // The true argument means the walk goes through the prefab's descendants and strips every
      // button's click listeners, including those added in InitializeGameObject.
      _go.WalkChildren(delegate(Transform tr)
      {
        var btn = tr.GetComponent<Button>();
        if (btn != null)
        {
          btn.onClick.RemoveAllListeners();
        }
      }, true);
    }

    private void OnQuitClick()
    {
      Game.ctx.hud.TryAutosaveAndQuit();
    }
    private void OnCashChange(Money before, Money after)
    {
      RefreshStats();

      // The hint shows only when cash crosses from zero or more to below zero. For example, 50 to
      // -10 shows it, and -10 to -20 does not.
      if (before >= 0 && after < 0)
      {
        Game.ctx.hud.onetimehints.MaybeShowHintLoc("ui.outofmoney.hint");
      }
    }
    private void OnTokenChange(TokenType type, int before, int after)
    {
      RefreshStats();
    }
    private void OnTimeChange(float timebefore, float timeafter)
    {
      // The clock hands move on every tick, but the text and stats change only when the whole
      // second changes. For example, 12.3 to 12.9 does not count, and 12.9 to 13.1 does.
      bool secondchanged = ((int)timebefore != (int)timeafter);

      RefreshTimeDisplay(secondchanged);
      if (secondchanged)
      {
        RefreshStats();
      }
    }
    private void OnPauseChange(bool paused)
    {
      UIUtil.GetChild(_go, "Clock/Overlay").SetActive(paused);
    }
    private void OnPrestigeChange()
    {
      RefreshStats();
    }
    private void OnLoanButton()
    {
      Game.ctx.sim.economy.ShowLoansPopup();
    }
    private void OnGoldenAgeChange(GameEvent gev)
    {
      GoldenAgeStatus status = Game.ctx.sim.goldenage.GetStatus();
      RefreshBuzz(status);
    }

    private void RefreshTimeDisplay(bool secondChanged)
    {
      // The minute hand uses minutes modulo 60 and the hour hand uses hours modulo 12. With 90
      // minutes the fraction is 0.5 and the angle is 180 degrees. With 15 hours the fraction is
      // 0.25 and the angle is 270 degrees, a quarter turn clockwise.
      float minfrac = MathUtil.Modulus(Game.ctx.clock.elapsedCalMinutes, 60f) / 60f;
      float hourfrac = MathUtil.Modulus(Game.ctx.clock.elapsedCalHours, 12f) / 12f;

      _clockHourHand.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 360f * (1f - hourfrac)));
      _clockMinuteHand.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 360f * (1f - minfrac)));

      if (secondChanged)
      {
        // The text uses a 24-hour value, unlike the 12-hour dial.
        float hourofday = MathUtil.Modulus(Game.ctx.clock.elapsedCalHours, 24f);
        _clockText.GetComponent<TextMeshProUGUI>().text = Loc.TimeFromHourOfDay(hourofday);
      }
    }
    private void RefreshStats()
    {
      Money cash = Game.ctx.sim.player.cash;
      if (_lastCash != cash)
      {
        // The delta label stays empty when the day's recurring sum is zero or a tutorial is
        // running. Otherwise the loc key carries the sign and the number shown is the absolute
        // integer value.
        Money dayvalue = Game.ctx.sim.player.history.today.SumRecurring();
        string valwithpm = dayvalue == 0 || Game.serv.tutorial.IsAnyRunning ? string.Empty :
          Loc.Get(dayvalue > 0 ? "ui.clock.delta.pos" : "ui.clock.delta.neg",
            "x", Loc.FormatNumber(Math.Abs((int)dayvalue)));

        _lastCash = cash;
        UIUtil.GetTextMesh(_go, "MoneyText").text = Loc.FormatNumber((int)cash);
        UIUtil.GetTextMesh(_go, "MoneyDeltaText").text = valwithpm;
      }

      int num_locals = Game.ctx.board.peeppos.GetCountLocals();
      if (_lastLocals != num_locals)
      {
        _lastLocals = num_locals;
        UIUtil.GetTextMesh(_go, "TextResidents").text = Loc.Get("ui.clock.pop", "pop", Loc.FormatNumber(num_locals));
      }
      int num_nonlocals = Game.ctx.board.peeppos.GetCountNonLocals();
      if (_lastVisitors != num_nonlocals)
      {
        _lastVisitors = num_nonlocals;
        UIUtil.GetTextMesh(_go, "TextVisitors").text = Loc.Get("ui.clock.vis", "vis", Loc.FormatNumber(num_nonlocals));
      }
      // Flooring means fractional prestige changes do not rewrite the label. For example, 4.2 and
      // 4.9 both show 4.
      int prestige = (int)Math.Floor(Game.ctx.sim.prestige.GetPrestigeCurrent());
      if (_lastPrestige != prestige)
      {
        _lastPrestige = prestige;
        UIUtil.GetTextMesh(_go, "TextPrestige").text = WrapWithAlpha(prestige > 0, Loc.Get("ui.withicon.prestige", "x", prestige));
      }
      // Favors keep their own cache, but buzz is rebuilt on every call because it also depends on
      // golden age status.
      RefreshFavors();

      RefreshBuzz(Game.ctx.sim.goldenage.GetStatus());
    }
    private void RefreshFavors()
    {
      int favors = Game.ctx.sim.player.GetTokens(TokenType.Favors);
      if (_lastFavors != favors)
      {
        _lastFavors = favors;
        // The favors label pulses when the player holds enough favors for the next consultant
        // upgrade.
        bool favorsavailable = Game.ctx.sim.consultants.GetNextUpgradeCost() <= favors;
        var tmp = UIUtil.GetTextMesh(_go, "RatingsTextFavors");
        tmp.text = WrapWithAlpha(favors > 0, Loc.Get("ui.clock.favors", "x", Loc.FormatNumber(favors)));
        tmp.gameObject.GetComponent<HUDClockPulse>().Show(favorsavailable);
      }
    }
    private void RefreshBuzz(GoldenAgeStatus status)
    {
      int buzztokens = Game.ctx.sim.player.GetTokens(TokenType.Buzz);
      bool buzzavailable = buzztokens > 0;
      bool acthighlight = false;
      string s = string.Empty;

      // Active shows the remaining time at full alpha whatever the token count. Available shows
      // the token count and pulses. None shows only the token count, dimmed when no tokens are
      // held.
      switch (status)
      {
        case GoldenAgeStatus.Active:
          buzzavailable = true;
          // Remaining sim seconds are divided by the per-minute constant, so the label shows
          // calendar minutes.
          float mins = Game.ctx.sim.goldenage.SimSecondsLeftUntilEndOfAge() / GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE;
          s = Loc.Get("ui.clock.buzztimer", "x", Loc.TimeSpanMinutes(mins));
          break;
        case GoldenAgeStatus.Available:
          acthighlight = true;
          s = Loc.Get("ui.clock.buzz", "x", Loc.FormatNumber(buzztokens));
          break;
        case GoldenAgeStatus.None:
          s = Loc.Get("ui.clock.buzz", "x", Loc.FormatNumber(buzztokens));
          break;
        default:
          Logger.Error("Unexpected status: " + status);
          break;
      }

      var tmp = UIUtil.GetTextMesh(_go, "RatingsTextBuzz");
      tmp.text = WrapWithAlpha(buzzavailable, s);
      tmp.gameObject.GetComponent<HUDClockPulse>().Show(acthighlight);
    }

    private string WrapWithAlpha(bool testvalue, string s)
    {
      // A false test value prefixes an alpha tag, which shows the text at half opacity.
      return testvalue ? s :
        TextUtil.PrependTag("alpha=.5", s);
    }
  }

  /// <summary>
  /// Fills the ribbon hover box from the HUDClockButtonContext on the hovered object.
  /// </summary>
  public class MainHudMouseover : BaseMouseOver
  {
    public MainHudMouseover()
    {
    }

    protected override GameObject CreateGameObject()
    {
      return UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonMouseOver);
    }

    public override void RefreshGameObject()
    {
      GameObject ctx = context;
      HUDClockButtonContext btnctx = ctx.GetComponent<HUDClockButtonContext>();
      // If the object has no context or its type is None, the mouseover is closed instead of
      // showing empty text.
      if (btnctx == null || btnctx.type == HUDClockButtonContext.ButtonType.None)
      {
        Game.serv.mouseovers.OnMouseOut(MouseOverType.MainHudRibbonButton);
      }
      else
      {
        UIUtil.GetTextMesh(go, "Text").text = btnctx.Explain();
      }
    }
  }

  /// <summary>
  /// Pulses the attached text between the default and highlight colors while showing is set. A
  /// click stops the pulse until Show(false) clears the clicked flag.
  /// </summary>
  class HUDClockPulse : MonoBehaviour, IPointerClickHandler
  {
    public Color colorDefault = Color.white;
    public Color colorHighlight = BaseDialog.NewButtonColor;

    public bool clicked { get; private set; }
    public bool showing { get; private set; }

    public void OnPointerClick(PointerEventData eventData)
    {
      clicked = true;
      Hide();
    }
    public void Show(bool show)
    {
      // During a tutorial, requests to start pulsing are ignored, but requests to stop still take
      // effect.
      if (show && Game.serv.tutorial.IsAnyRunning)
      {
        return;
      }

      // Show(false) clears clicked, so after a click the label stays calm until the condition
      // turns off and on again.
      if (!show)
      {
        clicked = false;
        SetTextColor(colorDefault);
      }
      showing = show && !clicked;
    }
    public void Hide()
    {
      showing = false;
      SetTextColor(colorDefault);
    }

    private void Update()
    {
      if (!showing)
      {
        return;
      }
      // Squaring the sine keeps the blend factor between 0 and 1, giving a full pulse about every
      // 3.14 seconds of real time, whatever the game speed.
      float cycle = (float)Math.Sin(Time.realtimeSinceStartup);
      Color c = Color.Lerp(colorDefault, colorHighlight, cycle * cycle);
      SetTextColor(c);
    }

    private void SetTextColor(Color c)
    {
      gameObject.GetComponent<TextMeshProUGUI>().color = c;
    }
  }
}
