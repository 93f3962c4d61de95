/*
 * Maps the callback names used in build-ribbon button definitions to handlers that either install
 * a new input mode or open a HUD dialog or popup. A button's action argument 0 selects the handler
 * through the public callbacks dictionary. Each handler reads its own settings from argument 1 and
 * beyond: an enum name for a RangeType or ServiceType, a template name, or an index. Enum names
 * are parsed ignoring case, and a missing or unparsable name is logged, after which the handler
 * does nothing rather than throwing. The dictionary is filled once, in the static constructor.
 */
using Game.Services.Settings;
using Game.Session.Input;
using System.Collections.Generic;
using Game.Util;
using Game.Session.Board;

namespace Game.UI.Session.HUD
{

public static class BuildRibbonCallbacks 
{
    public const string ADDFLOOR = "addfloor";
    public const string ADDUTIL = "addutil";
    public const string DELUTIL = "delutil";
    public const string BUYUTIL = "buyutil";
    public const string BUYSERV = "buyservice";
    public const string BUILDELEVATOR = "buildelevator";
    public const string BULLDOZE = "bulldoze";
    public const string CONTRACTS = "contracts";
    public const string WALLPAPER = "wallpaper";
    public const string ADA = "ada";
    public const string MODS = "mods";

    /// <summary>
    /// Keyed by the constants above. BuildSubController.ProcessCallback looks names up with
    /// FindOrNull, so an unknown name gives null instead of a KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<string, System.Action<UIBuildElementDef>> callbacks;

    static BuildRibbonCallbacks()
    {
        // Dictionary.Add throws on a duplicate key, so every constant must be distinct; a repeat
        // would make the static constructor fail, and the whole class would then throw
        // TypeInitializationException on use.
        var map = new Dictionary<string, System.Action<UIBuildElementDef>>();
        // ADDFLOOR and BULLDOZE ignore the definition and only install a fresh input mode.
        map.Add(ADDFLOOR, (def) => Game.serv.input.Replace(new AddFloorInputMode()));
        map.Add(ADDUTIL, AddUtil);
        map.Add(DELUTIL, DelUtil);
        map.Add(BUYUTIL, BuyUtilTemplate);
        map.Add(BUYSERV, BuyService);
        map.Add(BUILDELEVATOR, BuildElevator);
        map.Add(WALLPAPER, AddWallpaper);
        map.Add(BULLDOZE, (def) => Game.serv.input.Replace(new DeleteEntityMode()));
        map.Add(CONTRACTS, (def) => Game.ctx.hud.quests.Toggle());
        map.Add(ADA, (def) => Game.serv.dialogs.AddPopup(new UI.Session.Ada.AdaReport()));
        map.Add(MODS, (def) => Game.serv.dialogs.AddPopup(new UI.Session.Mods.PlaceModPopup()));
        callbacks = map;
    }

    /// <summary>
    /// Argument 1 names the utility range. For example, "utilwater" parses to RangeType.UtilWater
    /// because the parse ignores case.
    /// </summary>
    private static void AddUtil(UIBuildElementDef def)
    {
        var type = ParseRangeType(def.GetActionArg(1));
        if(type != null)
        {
            Game.serv.input.Replace(new AddPipeInputMode(type.Value));
        }
    }

    private static void DelUtil(UIBuildElementDef def)
    {
        var type = ParseRangeType(def.GetActionArg(1));
        if(type != null)
        {
            Game.serv.input.Replace(new DeletePipeInputMode(type.Value));
        }
    }

    /// <summary>
    /// Both the range type (argument 1) and a template name (argument 2) are required. If the
    /// template is missing, nothing happens and nothing is logged; only a bad range name logs an
    /// error.
    /// </summary>
    private static void BuyUtilTemplate(UIBuildElementDef def)
    {
        var type = ParseRangeType(def.GetActionArg(1));
        var template = def.GetActionArg(2);
        if(type != null && template != null)
        {
            Game.serv.input.Replace(new BuyUtilityEntityInputMode(template, type.Value));
        }
    }

    private static void BuyService(UIBuildElementDef def)
    {
        var type = ParseServiceType(def.GetActionArg(1));
        if (type != null)
        {
            Game.ctx.hud.servicesdialog.ShowType(type.Value);
        }
    }

    /// <summary>
    /// Passes argument 1 to the mode as it is, including null.
    /// </summary>
    private static void BuildElevator(UIBuildElementDef def)
    {
        var templatename = def.GetActionArg(1);
        Game.serv.input.Replace(new BuyElevatorInputMode(templatename));
    }

    private static void AddWallpaper(UIBuildElementDef def)
    {
        var index = def.GetActionArg(1);
        Game.serv.input.Replace(new AddWallpaperInputMode(index));
    }

    /// <summary>
    /// i1 reports success and i2 holds the parsed value, or default(T) on failure. Enum.Parse also
    /// accepts a numeric string such as "3". An unknown name throws ArgumentException, which is
    /// caught and logged, so a bad name never escapes to the caller.
    /// </summary>
    private static Tuple<bool,T> ParseEnum<T>(string name) where T : struct
    {
        T type;
        if(name != null)
        {
            try
            {
                type = ((T)System.Enum.Parse(typeof(T), name, true));
                return new Tuple<bool,T>() { i1 = true, i2 = type };
            }
            catch (System.Exception)
            {
                Logger.Error("Failed to parse util name " + name + " in button definition");
            }
        }
        else
        {
            Logger.Error("Missing util name in util button definition!");
        }
        return new Tuple<bool,T>() { i1 = false, i2 = default(T) };
    }

    /// <summary>
    /// Turns the success pair into a nullable, so the handlers above only need a null check.
    /// </summary>
    public static RangeType? ParseRangeType(string name)
    {
        var res = ParseEnum<RangeType>(name);
        return res.i1 ? new RangeType?(res.i2) : null;
    }

    public static ServiceType? ParseServiceType(string name)
    {
        var res = ParseEnum<ServiceType>(name);
        return res.i1 ? new ServiceType?(res.i2) : null;
    }
}
}
