/*
 * Tracks which sub-ribbon category and tab of the build ribbon are open, and rebuilds the tab
 * strip and button panel under the view's GameObject to match. SetActiveSubribbon and SetActiveTab
 * both funnel into SetActiveContentsAndTab, which hides the old tab's overlay, swaps state,
 * rebuilds both button rows, shows the new overlay and restarts the default input mode. A click on
 * a ribbon button either places an entity template or dispatches a named handler from
 * BuildRibbonCallbacks. Initialize must run before the other methods, since it caches the child
 * objects and registers the listener that Release removes.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Services;
using Game.Systems.Events;
using Game.Services.Settings;
using Game.Session.Input;
using Game.Util;
using Game.Session.Board;
using System.Linq;

namespace Game.UI.Session.HUD
{
public class BuildSubController
{

    /// <summary>
    /// Child objects cached by Initialize: the open tab's button panel, its header, and the strip
    /// of tab buttons.
    /// </summary>
    GameObject _viewgo;
    GameObject _thistab;
    GameObject _thistabheader;
    GameObject _alltabs;

    public BuildRibbon view { get; private set; }
    public UIBuildCategory category { get; private set; }
    public UIBuildCategoryTab tab { get; private set; }

    public void Initialize(BuildRibbon view, GameObject viewgo) 
    {
        this.view = view;
        _viewgo = viewgo;
        _thistab = UIUtil.GetChild(_viewgo, "Subpanel");
        _thistabheader = UIUtil.GetChild(_viewgo, "Subpanel Header");
        _alltabs = UIUtil.GetChild(_viewgo, "Tabs");

        // Starts with nothing open, which hides both panels.
        SetActiveSubribbon(null);

        Game.ctx.events.AddListener(GameEventType.DefaultModeAfterStarted, OnDefaultInputModeStarted);
    }

    public void Release() 
    {
        Game.ctx.events.RemoveListener(GameEventType.DefaultModeAfterStarted, OnDefaultInputModeStarted);

        SetActiveSubribbon(null);
        _alltabs = null;
        _thistabheader = null;
        _thistab = null;
        _viewgo = null;
        view = null;
    }

    /// <summary>
    /// While any tutorial is running, the start of the default input mode closes the sub-ribbon.
    /// </summary>
    private void OnDefaultInputModeStarted(GameEvent gev) 
    {
        if (Game.serv.tutorial.IsAnyRunning)
        {
            Game.ctx.hud.newbuild.ctrl.SetActiveSubribbon(null);
        }
    }

    public bool subshowing
    {
        get
        {
            return category != null;
        }
    }

    /// <summary>
    /// Passing the id of the category already open toggles it closed: with "x" open,
    /// SetActiveSubribbon("x") turns id into null, so category and tab both become null. A newly
    /// opened category always starts on its first tab.
    /// </summary>
    public void SetActiveSubribbon(string id)
    {
        if(category != null && id == category.id)
        { 
            id = null;
        }

        var newcat = FindSubOrNull(id);
        var newtab = newcat != null ? FindFirstTab(newcat) : null;
        SetActiveContentsAndTab(newcat, newtab);
    }

    public void SetActiveTab(string id)
    {
        var newtab = FindTabOrNull(category, id);
        SetActiveContentsAndTab(category, newtab);
    }

    /// <summary>
    /// Runs tab teardown and setup code and recreates things.
    /// </summary>
    private void SetActiveContentsAndTab(UIBuildCategory newcat, UIBuildCategoryTab newtab)
    {
        // The order matters. The hide callback and OnBeforeTabSwitch must see the outgoing tab
        // before the fields change. Buttons are rebuilt from the new state before the show
        // callback runs, and the default input mode is restarted only once the new tab is in
        // place.
        BuildRibbonTabCallbacks.ProcessTabCallback(tab, false);
        if(tab != null) { view.OnBeforeTabSwitch(); }

        category = newcat;
        tab = newtab;

        RecreateAllTabsButtons();
        RecreateThisTabButtons();

        BuildRibbonTabCallbacks.ProcessTabCallback(tab, true);

        DefaultInputMode.Start(false);
    }

    private UIBuildCategory FindSubOrNull(string id)
    {
        // First throws InvalidOperationException when no sub-ribbon in settings has this id, so
        // ids must come from the settings; a null id gives null.
        return id != null ? view.settings.subribbons.First(sub => sub.id == id) : null;
    }

    private UIBuildCategoryTab FindFirstTab(UIBuildCategory def)
    {
        // Requires at least one tab; an empty list throws ArgumentOutOfRangeException.
        return def.tabs[0];
    }

    private UIBuildCategoryTab FindTabOrNull(UIBuildCategory def, string id)
    {
        // Also throws for an unknown tab id. With no category open, this returns null, so
        // SetActiveTab leaves the ribbon closed.
        return def != null ? def.tabs.First(tab => tab.id == id) : null;
    }

    private void RecreateThisTabButtons()
    {
        if (category == null || tab == null)
        {
            _thistab.SetActive(false);
            _thistabheader.SetActive(false);
        }
        else
        {
            _thistab.SetActive(true);
            _thistabheader.SetActive(true);
            BuildRibbonUtils.PopulateTabHeader(_thistabheader, tab);
            BuildRibbonUtils.RecreateElements(_thistab, tab.elements, OnRibbonButtonClick);
        }
    }

    /// <summary>
    /// With no tab open, the panel holds no live elements, so there is nothing to refresh.
    /// </summary>
    internal void RefreshButtons() 
    {
        if (tab != null)
        {
            BuildRibbonUtils.RefreshElements(_thistab);
        }
    }

    internal void ProcessTabElementsIfVisible(System.Action<GameObject> fn)
    {
        if (tab != null)
        {
            fn(_thistab);
        }
    }

    /// <summary>
    /// Updates the list of top level tabs, if applicable.
    /// </summary>
    private void RecreateAllTabsButtons()
    {
        // A tab without an id hides the strip of tab buttons, while its own panel is still shown.
        if(tab == null || tab.id == null)
        {
            _alltabs.SetActive(false);
        }
        else { 
            _alltabs.SetActive(true);
            RecreateTabButtons(_alltabs.transform, category, tab);
        }
    }

    /// <summary>
    /// Destroys the existing buttons, then builds one button per tab whose visibility requirements
    /// pass; other tabs get no button at all. Each foreach iteration captures its own def, so every
    /// click handler reports its own tab id.
    /// </summary>
    public void RecreateTabButtons(Transform container, UIBuildCategory subdef, UIBuildCategoryTab tab)
    {
        UIUtil.DestroyAllChildren(container);

        foreach(var def in subdef.tabs)
        {
            if(!def.visreqs.AllSatisfied(null))
            {
                continue;
            }

            var tabbutton = UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonTabButton);
            tabbutton.name = def.id;

            var button = tabbutton.GetComponent<Button>();

            var textmesh = UIUtil.GetButtonTextMesh(button);
            textmesh.text = Loc.Get(def.tabname);

            button.onClick.AddListener(() => 
            {
                OnTabButtonClick(def.id);
            });

            // Compares references: the active tab is the same object held in category.tabs.
            var isactive = def == tab;
            UIUtil.GetChild(tabbutton, "Image Active").SetActive(isactive);
            UIUtil.GetChild(tabbutton, "Image Inactive").SetActive(!isactive);
            tabbutton.transform.SetParent(container);
            // SetParent keeps the world transform by default, which can change localScale under a
            // scaled canvas, so the scale is reset afterwards.
            tabbutton.transform.localScale = new Vector3(1,1,1);
        }
    }

    private void OnTabButtonClick(string tabname)
    {
        SetActiveTab(tabname);
    }

    /// <summary>
    /// Clears the button's newly-enabled marker and refreshes the ribbon before running the action,
    /// so the marker disappears even if the action fails.
    /// </summary>
    private void OnRibbonButtonClick(GameObject button)
    {
        var ctx = button.GetComponent<BuildButtonContext>();
        BuildButtonState.GetConfig(ctx).ClearNewlyEnabledState();

        view.RefreshButtons();

        switch(ctx.def.action)
        {
            case UIBuildElementAction.PlaceTemplate:
                PlaceTemplate(ctx.def);
            break;
            case UIBuildElementAction.Callback:
                ProcessCallback(ctx.def);
            break;
            default:
                Logger.Error("Unexpected action: " + ctx.def.action);
            break;
        }
    }

    internal void PlaceTemplate(UIBuildElementDef def)
    {
        // For PlaceTemplate, argument 0 is the template name; Callback actions use argument 0 for
        // the handler name instead.
        var templatename = def.GetActionArg(0);
        if(templatename == null)
        {
            Logger.Error("Missing template for action template, def: " + def.locname);
            return;
        }
        
        Game.serv.input.Replace(new BuyEntityInputMode(templatename));
    }

    internal void ProcessCallback(UIBuildElementDef def)
    {
        var callbackname = def.GetActionArg(0);
        if(callbackname == null)
        {
            Logger.Error("Missing callback name for action callback, def: " + def.locname);
            return;
        }

        var callback = DictionaryUtil.FindOrNull(BuildRibbonCallbacks.callbacks, callbackname);
        if(callback == null)
        {
            Logger.Error("Unknown callback " + callbackname + " for def: " + def.locname);
            return;
        }

        callback(def);
    }

}
}
