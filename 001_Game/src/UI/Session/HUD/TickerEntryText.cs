/*
 * Shows a timed HUD ticker entry with an icon glyph taken from a localization key, a text, and a
 * close button. It can also show an optional examine button that runs a caller-supplied action.
 * The entry expires after the given seconds through the ticker panel's countdown, or the player
 * can close it early.
 */
using Game.Services;
using Game.Util;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Game.UI.Session.HUD
{
  public class TickerEntryText : TickerEntry
  {
    public static readonly string ICON_INFO = "ticker.icon.info";
    public static readonly string ICON_CONTRACT = "ticker.icon.contract";

    protected string _iconkey;
    protected string _text;
    protected Action _callback;

    /// <summary>
    /// This short form uses the info icon and no callback, so the examine button stays hidden.
    /// </summary>
    public TickerEntryText(string text, float seconds)
      : this(ICON_INFO, text, null, seconds)
    {
    }
    public TickerEntryText(string iconkey, string text, Action callback, float seconds)
      : base(seconds)
    {
      _iconkey = iconkey;
      _text = text;
      _callback = callback;
    }

    protected override GameObject CreateGameObject(GameObject container)
    {
      return UIUtil.MakeUIPrefab(UIPrefab.TickerEntryText, container);
    }
    protected override void InitializeGameObject()
    {
      UIUtil.GetButton(go, "Close").onClick.SetListener(OnClose);
      UIUtil.GetTextMesh(go, "Icon").text = Loc.Get(_iconkey);
      UIUtil.GetTextMesh(go, "Text").text = _text;

      var btn = UIUtil.GetButton(go, "Ok Button");
      // The examine button is hidden when there is no callback and shown only when there is one,
      // so a reused prefab never keeps a stale state.
      if (_callback == null)
      {
        btn.gameObject.SetActive(false);
      }
      else
      {
        UIUtil.GetButtonTextMesh(btn).text = Loc.Get("button.examine");
        btn.gameObject.SetActive(true);
        // The lambda reads _callback when clicked, so it sees the field as it is at that moment.
        btn.onClick.SetListener(() => { _callback(); });
      }
    }
    protected override void ReleaseGameObject()
    {
      UIUtil.GetButton(go, "Close").onClick.RemoveAllListeners();
      UIUtil.GetButton(go, "Ok Button").onClick.RemoveAllListeners();
      go.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
      // Clearing the action drops the entry's reference to the caller's code once the object is
      // released.
      _callback = null;
    }

    private void OnClose()
    {
      Game.ctx.hud.tickers.Remove(this, false);
    }
  }
}
