/*
 * Shows or hides the pipe overlay for a single utility type when a build-ribbon tab whose
 * tabcallback names that utility is opened or closed. Two dictionaries map the same five names,
 * one to show actions and one to hide actions, and ProcessTabCallback picks between them by its
 * flag. Showing sets a pipe override on the infrastructure display for the newbuild HUD that lists
 * just that range type. Hiding clears the override.
 */
using System.Collections.Generic;
using Game.Systems;
using Game.Session.Board;
using Game.Services.Settings;
using Game.Util;

namespace Game.UI.Session.HUD
{

public static class BuildRibbonTabCallbacks 
{
    public const string UTILWATER = "utilwater";
    public const string UTILGAS = "utilgas";
    public const string UTILPOWER = "utilpower";
    public const string UTILPHONE = "utilphone";
    public const string UTILCABLE = "utilcable";

    /// <summary>
    /// Keep the keys of both maps matched, since a tab shown through one map is hidden through the
    /// other.
    /// </summary>
    public static readonly Dictionary<string, System.Action> showcallbacks;
    public static readonly Dictionary<string, System.Action> hidecallbacks;
    
    static BuildRibbonTabCallbacks()
    {
        var map = new Dictionary<string, System.Action>();
        map.Add(UTILPOWER, () => ShowOverride(RangeType.UtilPower, true));
        map.Add(UTILPHONE, () => ShowOverride(RangeType.UtilPhone, true));
        map.Add(UTILCABLE, () => ShowOverride(RangeType.UtilCable, true));
        map.Add(UTILWATER, () => ShowOverride(RangeType.UtilWater, true));
        map.Add(UTILGAS, () => ShowOverride(RangeType.UtilGas, true));
        showcallbacks = map;

        // A new dictionary is needed here; adding the same keys to the first map again would throw
        // on the duplicates.
        map = new Dictionary<string, System.Action>();
        map.Add(UTILPOWER, () => ShowOverride(RangeType.UtilPower, false));
        map.Add(UTILPHONE, () => ShowOverride(RangeType.UtilPhone, false));
        map.Add(UTILCABLE, () => ShowOverride(RangeType.UtilCable, false));
        map.Add(UTILWATER, () => ShowOverride(RangeType.UtilWater, false));
        map.Add(UTILGAS, () => ShowOverride(RangeType.UtilGas, false));
        hidecallbacks = map;
    }

    /// <summary>
    /// BuildSubController calls this with show false for the outgoing tab before calling it with
    /// show true for the incoming one. A null tab, or a tab with no tabcallback, returns silently.
    /// An unrecognized name only logs a warning.
    /// </summary>
    public static void ProcessTabCallback(UIBuildCategoryTab tab, bool show)
    {
        if(tab == null || tab.tabcallback == null)
        {
            return;
        }
        var fn = DictionaryUtil.FindOrNull(show ? showcallbacks : hidecallbacks, tab.tabcallback);
        if(fn == null)
        {
            Logger.Warning("Unknown hud tab callback: " + tab.tabcallback + ", show = " + show);
            return;
        }
        fn();
    }

    /// <summary>
    /// The hide path ignores type and clears the whole override for newbuild. Switching from the
    /// water tab to the gas tab therefore clears first and then sets the override to UtilGas alone.
    /// </summary>
    private static void ShowOverride(RangeType type, bool show)
    {
        if(show)
        {
            Game.ctx.sim.infra.display.SetPipeOverride(Game.ctx.hud.newbuild, new [] { type });
        }
        else
        {
            Game.ctx.sim.infra.display.ClearPipeOverride(Game.ctx.hud.newbuild);
        }
    }

}
}
