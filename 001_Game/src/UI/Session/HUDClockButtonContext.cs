/*
 * Marks a button of the HUD clock with what it does, so the main HUD mouseover can explain it.
 * A None type closes the mouseover instead of showing empty text.
 */
using Game.Services;
using UnityEngine;

namespace Game.UI.Session
{
  public class HUDClockButtonContext : MonoBehaviour
  {
    public enum ButtonType
    {
      None, Money, Residents, Visitors, Prestige, Buzz, Favors, Loans, Save, Options, Quit,
      Pause, SpeedNormal, SpeedFast,
    }

    public ButtonType type;

    public string Explain()
    {
      return Loc.Get("ui.clock.mo." + type.ToString().ToLowerInvariant());
    }
  }
}
