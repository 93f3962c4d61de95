/*
 * Keeps the ticker entries in the order given by TickerEntry's own comparison, counts their
 * lifetimes down on the real-time clock, and animates them. Add places a new entry to the right of
 * the panel and marks the layout dirty. The hidden TickerUpdateComponent then calls
 * RepositionDirtyEntries during OnGUI, which tweens every entry to its stacked slot. Removal
 * either slides the entry off to the right and then calls AfterTweeningOut, or, during shutdown,
 * calls AfterTweeningOut at once.
 */
using Game.UI.Session;
using Game.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.UI.Session.HUD
{
  /// <summary>
  /// Holds a list of ticker entries shown at right edge of screen.
  /// </summary>
  public class TickerPanel : BaseDialog
  {
    private List<TickerEntry> _entries;

    public TickerPanel()
      : base(true)
    {
    }

    protected override GameObject CreateGameObject()
    {
      return UIUtil.MakeUIPrefab(UIPrefab.TickerPanel, UIUtil.FindCanvas());
    }
    protected override void InitializeGameObject()
    {
      Game.ctx.clock.onRealTick.Add(OnClockTick);

      _go.AddComponent<TickerUpdateComponent>();
      _entries = new List<TickerEntry>();
    }
    protected override void ReleaseGameObject()
    {
      // Each shutdown removal takes an entry out of the list, so the loop ends once the list is
      // empty.
      while (_entries.Count > 0)
      {
        Remove(_entries[_entries.Count - 1], true);
      }
      _entries = null;

      Game.ctx.clock.onRealTick.Remove(OnClockTick);
    }

    public GameObject container { get { return _go; } }
    public int count { get { return _entries.Count; } }

    /// <summary>
    /// To watch the stuff in the list without modification. If this somehow got
    /// dirtied, an exception would be thrown at the first use of the iterator.
    /// </summary>
    public List<TickerEntry> GetTickersUnsafe()
    {
      return _entries;
    }

    public void Add(TickerEntry ticker)
    {
      _entries.Add(ticker);
      ticker.BeforeTweeningIn(this);

      Rect panelRT = UIUtil.GetUIElementRect(_go);
      Transform t = ticker.go.transform;
      _entries.Sort();

      // The entry's own height is subtracted before the break, so it starts one row below its
      // final slot. For example, with heights 30 and 40 and the new entry second, it starts at y
      // -70 and later tweens to y -30.
      float z = 0f;
      foreach (var it in _entries)
      {
        z -= UIUtil.GetUIElementRect(it.go).height;
        if (it == ticker)
        {
          break;
        }
      }
      // x equal to the panel width starts the entry just off the panel's right edge, so it can
      // slide in.
      t.localPosition = new Vector2(panelRT.width, z);
      t.SetAsLastSibling();

      RefreshEntries();
    }

    public void Remove(TickerEntry ticker, bool shutdown = false)
    {
      _entries.Remove(ticker);
      if (shutdown)
      {
        ticker.AfterTweeningOut();
      }
      else
      {
        TweenTickerOffScreen(ticker);
        RefreshEntries();
      }
    }

    internal void OnClockTick()
    {
      float dt = Time.unscaledDeltaTime;

      TickerEntry expiredticker = null;
      // Every entry loses the same real elapsed time. Only the first expired entry is removed per
      // tick, and others that are also expired are removed on later ticks.
      for (int i = 0; i < _entries.Count; i++)
      {
        var entry = _entries[i];
        entry.timeleft -= dt;
        if (entry.timeleft <= 0f && expiredticker == null)
        {
          expiredticker = entry;
        }
      }
      if (expiredticker != null)
      {
        Remove(expiredticker, false);
      }
    }

    internal void RepositionDirtyEntries()
    {
      // Reposition list.
      float z = 0f;
      // Slots are cumulative heights in sorted order: the first entry sits at 0 and each later
      // entry sits below the sum of the heights before it.
      _entries.Sort();
      foreach (var ticker in _entries)
      {
        TweenTickerToListPosition(ticker, z);
        Rect rt = UIUtil.GetUIElementRect(ticker.go);
        z -= rt.height;
      }
    }

    //
    // Internals
    //

    private void RefreshEntries()
    {
      _go.GetComponent<TickerUpdateComponent>().dirty = true;
    }

    private void TweenTickerToListPosition(TickerEntry ticker, float y)
    {
      // Cancelling first stops an earlier move or slide-out from fighting the new tween.
      LeanTween.cancel(ticker.go);
      LeanTween.moveLocal(ticker.go, new Vector3(0f, y, 0f), 0.2f).
        setEase(LeanTweenType.easeOutQuad);
    }

    private void TweenTickerOffScreen(TickerEntry ticker)
    {
      Rect panelRT = UIUtil.GetUIElementRect(_go);
      Transform t = ticker.go.transform;
      var end = t.localPosition;

      // Moving the entry to the first sibling draws it behind the remaining entries while it
      // leaves.
      t.SetAsFirstSibling();

      LeanTween.cancel(ticker.go);
      // The tween moves x from its current value to one panel width further right over 0.3 seconds
      // while keeping y. It then calls AfterTweeningOut.
      LeanTween.value(ticker.go, delegate(float val) { t.localPosition = new Vector3(val, end.y); },
        end.x, end.x + panelRT.width, 0.3f).setEase(LeanTweenType.easeOutQuad)
        .setOnComplete(ticker.AfterTweeningOut);
    }

    private class TickerUpdateComponent : MonoBehaviour
    {
      public bool dirty = false;

      /// <summary>
      /// OnGUI can run more than once per frame. The flag limits repositioning to one pass after
      /// any number of Add and Remove calls.
      /// </summary>
      public void OnGUI()
      {
        if (dirty)
        {
          dirty = false;
          Game.ctx.hud.tickers.RepositionDirtyEntries();
        }
      }
    }
  }
}
