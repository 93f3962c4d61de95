/*
 * Builds the main build ribbon dialog and drives its subribbons through a BuildSubController.
 * Initialization populates button states for every main-ribbon group and subribbon tab, creates
 * the controller and the main buttons, and subscribes to prestige, token and upgrade changes, each
 * of which refreshes all buttons. Clicking a button acknowledges its newly enabled state, then
 * opens its subribbon or runs its callback. Every change of subribbon first acknowledges the
 * buttons in the visible tab. Save and Load store the button-state table under one key, and
 * Release unsubscribes and clears that table.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.UI.MouseOvers;
using Game.Util;
using UnityEngine;

namespace Game.UI.Session.HUD
{
    public class BuildRibbon : BaseDialog, Services.ISaveLoadProvider, ICancelableHudDialog
    {
        public BuildRibbon() : base(true) { }

        internal UISettings settings => Game.serv.globals.settings.ui;

        public BuildSubController ctrl { get; private set; }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.BuildRibbon, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            foreach (UIBuildGroup group in settings.mainribbon)
            {
                // States must exist before MakeButtons, because creating a button refreshes it and
                // looks up its state.
                BuildButtonState.PopulateConfigs(group.group, true);
            }
            foreach (UIBuildCategory cat in settings.subribbons)
            {
                foreach (UIBuildCategoryTab tab in cat.tabs)
                {
                    BuildButtonState.PopulateConfigs(tab.elements, true);
                }
            }

            ctrl = new BuildSubController();
            // The controller must exist before SetActive, which uses it.
            ctrl.Initialize(this, _go);

            Game.serv.mouseovers.Register(MouseOverType.BuildRibbonButton, new BuildRibbonMouseover());

            MakeButtons();

            Game.ctx.sim.prestige.OnPrestigeUpdated.Add(OnPrestigeUpdated);
            Game.ctx.sim.player.OnTokenChange.Add(OnTokenChange);
            Game.ctx.sim.consultants.onUpgradesChanged.Add(OnUpgradesChanged);
            // Starts with no subribbon open.
            SetActive(null);
        }

        protected override void ReleaseGameObject()
        {
            // Closes the subribbon while ctrl and the state table still exist.
            SetActive(null);

            Game.ctx.sim.consultants.onUpgradesChanged.Remove(OnUpgradesChanged);
            Game.ctx.sim.player.OnTokenChange.Remove(OnTokenChange);
            Game.ctx.sim.prestige.OnPrestigeUpdated.Remove(OnPrestigeUpdated);
            Game.serv.mouseovers.Unregister(MouseOverType.BuildRibbonButton);
            ctrl.Release();
            ctrl = null;
            // Clearing the static table lets the next initialization rebuild it from settings.
            BuildButtonState.ClearConfigs();
        }


        private void MakeButtons()
        {
            var bar = settings.mainribbon;
            var container = UIUtil.GetChild(_go, "Main Panel");

            foreach (var group in bar)
            {
                var labelledgroup = UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonButtonGroup, container);

                // Each group gets its own labelled container, and all clicks route to
                // OnButtonClick.
                BuildRibbonUtils.RecreateElements(labelledgroup, group.group, OnButtonClick);
            }
        }

        internal void RefreshButtons()
        {
            var container = UIUtil.GetChild(_go, "Main Panel");
            BuildRibbonUtils.RefreshElements(container);

            // Subribbon buttons are refreshed only while a subribbon is showing.
            if (ctrl.subshowing)
                ctrl.RefreshButtons();
        }

        private void OnPrestigeUpdated()
        {
            RefreshButtons();
        }

        private void OnUpgradesChanged()
        {
            RefreshButtons();
        }
        /// <summary>
        /// The token type and amounts are ignored; any token change refreshes everything.
        /// </summary>
        private void OnTokenChange(global::Game.Session.Sim.TokenType type, int previous, int current)
        {
            RefreshButtons();
        }
        public bool CanCancel()
        {
            // Cancel applies only while a subribbon is open, and it closes that subribbon.
            return ctrl.subshowing;
        }

        public void OnCancel()
        {
            SetActive(null);
        }
        internal void ClearTabButtonsNewlyEnabledState()
        {
            bool any = false;
            // Only buttons in the currently visible tab are acknowledged. The flag captured by the
            // lambda ensures a single refresh afterward, and only if something changed.
            ctrl.ProcessTabElementsIfVisible((GameObject tab) =>
            {
                foreach (var buttonTr in tab.transform)
                {
                    var childid = ((Transform)buttonTr).gameObject.GetComponent<BuildButtonContext>();
                    if (childid == null || childid.def == null || !childid.def.IsButton)
                        continue;

                    var cfg = BuildButtonState.GetConfig(childid.def);
                    if (cfg.state == BuildButtonState.States.NewlyEnabled)
                    {
                        cfg.ClearNewlyEnabledState();
                        any = true;
                    }
                }
            });

            if (any)
                RefreshButtons();
        }

        public void ClearAllButtonNewlyEnabledState()
        {
            // Walks every descendant of the ribbon. For a button that opens a subribbon, every
            // button in all of that subribbon's tabs is acknowledged as well, including ones never
            // displayed.
            UIUtil.WalkChildren(_go, (Transform tr) =>
            {
                var ctx = tr.GetComponent<BuildButtonContext>();
                if (ctx == null || ctx.def == null || !ctx.def.IsButton)
                    return;

                var sub = FindSubOrNull(ctx.def.GetActionArg(0));
                if (sub != null)
                {
                    //enter sub's state here and clear/reactivate all new things in sub
                    foreach (var tab in sub.tabs)
                    {
                        foreach (var childdef in tab.elements.Where(childdef => childdef != null))
                        {
                            if (childdef.IsButton)
                                BuildButtonState.GetConfig(childdef).ClearNewlyEnabledState();
                        }
                    }

                }

                BuildButtonState.GetConfig(ctx).ClearNewlyEnabledState();

            }, recursive: true);
            // One refresh after the whole walk, then the subribbon is closed.
            RefreshButtons();
            SetActive(null);
        }

        private void OnButtonClick(GameObject element)
        {
            var ctx = element.GetComponent<BuildButtonContext>();
            // Acknowledging before the refresh removes the highlight from the clicked button right
            // away.
            BuildButtonState.GetConfig(ctx).ClearNewlyEnabledState();
            RefreshButtons();
            SetActive(ctx.def);
        }

        private void SetActive(UIBuildElementDef def)
        {
            Game.serv.mouseovers.OnMouseOut(MouseOverType.BuildRibbonButton);
            // Runs before the subribbon changes, so the tab being left is acknowledged while it is
            // still visible.
            ClearTabButtonsNewlyEnabledState();

            if (def == null)
            {
                ctrl.SetActiveSubribbon(null);
            }
            else if (def.action == UIBuildElementAction.Callback)
            {
                ctrl.SetActiveSubribbon(null);
                // Callback buttons close any open subribbon and then run their callback.
                ctrl.ProcessCallback(def);
            }
            else
            {
                // Any other action treats its first argument as the subribbon id.
                var subid = def.GetActionArg(0);
                ctrl.SetActiveSubribbon(subid);
            }
        }


        //for tab switching reenabling newly enabled buttons
        internal void OnBeforeTabSwitch()
        {
            ClearTabButtonsNewlyEnabledState();
        }

        public Hashtable Save()
        {
            var ret = new Hashtable();
            ret.Add("allconfigs", BuildButtonState.Save());
            return ret;
        }

        public void Load(Hashtable data)
        {
            // The key must match the one written by Save.
            var alldata = (Hashtable)data["allconfigs"];
            BuildButtonState.Load(alldata);
            RefreshButtons();
            // Unlike RefreshButtons, this refreshes the controller's buttons even when no
            // subribbon is showing.
            ctrl.RefreshButtons();
        }

        /// <summary>
        /// Linear search by id; returns null for a null or unknown id.
        /// </summary>
        internal UIBuildCategory FindSubOrNull(string id)
        {
            if (id != null)
            {
                var subribbons = settings.subribbons;
                for (int i = 0, count = subribbons.Count; i < count; i++)
                {
                    if (subribbons[i].id == id)
                        return subribbons[i];
                }
            }
            return null;
        }
    }
}
