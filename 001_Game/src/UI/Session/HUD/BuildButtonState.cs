/*
 * Keeps a static table of per-button display states, keyed by each build element's localization
 * string, so definitions sharing a string share one state. PopulateConfigs fills the table, and
 * RefreshState recomputes Enabled, Disabled or NewlyEnabled from requirements and template
 * placeability. The seen flag turns a first-time enable into NewlyEnabled until
 * ClearNewlyEnabledState marks it seen. Save and Load pass each entry through the serializer. Load
 * only replaces keys already present, so PopulateConfigs must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Services.Settings;
using Game.Util;
using UnityEngine;

namespace Game.UI.Session.HUD
{
    public class BuildButtonState
    {
        public enum States
        {
            Enabled,
            Disabled,
            NewlyEnabled,
        }

        //the main data dictionary
        public static Dictionary<string, BuildButtonState> allconfigs;

        public States state;
        /// <summary>
        /// True once the button was available during initialization or was acknowledged; while
        /// false, meeting the requirements yields NewlyEnabled.
        /// </summary>
        public bool seen;

        [Obsolete()]
        public bool lastreqsstate;

        public static void PopulateConfigs(IEnumerable<UIBuildElementDef> defs, bool isInit)
        {
            if (allconfigs == null)
                allconfigs = new Dictionary<string, BuildButtonState>();

            // Definitions without a localization string are skipped, because that string is the
            // dictionary key.
            foreach (var def in defs.Where(def => def.GetLocString() != null))
            {
                var newconfig = new BuildButtonState();
                // With isInit true, buttons already available at startup are marked seen, so they
                // start as Enabled rather than NewlyEnabled.
                newconfig.RefreshState(def, isInit);
                // The first definition with a given key wins; later ones with the same string are
                // dropped.
                if (!allconfigs.ContainsKey(def.GetLocString()))
                {
                    allconfigs.Add(def.GetLocString(), newconfig);
                }
                else if (def.type != UIBuildElementType.Text)
                {
                    //dont complain about UITexts, they are meant to be but once anyway
                }
            }
        }

        public static void ClearConfigs()
        {
            allconfigs = null;
        }

        public static BuildButtonState GetConfig(BuildButtonContext ctx)
        {
            return GetConfig(ctx.def);
        }
        public static BuildButtonState GetConfig(UIBuildElementDef def)
        {
            var id = def.GetLocString();
            // Throws for a key that was never populated or for a null id.
            return allconfigs[id];
        }

        public static Hashtable Save()
        {
            var ret = new Hashtable();

            foreach (var kv in allconfigs)
                ret.Add(kv.Key, Game.serv.serializer.Serialize(kv.Value, false));
            return ret;
        }

        public static void Load(Hashtable data)
        {
            // Iterates a snapshot of the keys because values are reassigned inside the loop. Keys
            // absent from data keep their current state, and saved keys not in the table are
            // ignored.
            foreach (var key in allconfigs.Keys.ToArray())
            {
                if (data.ContainsKey(key))
                    allconfigs[key] = Game.serv.serializer.Deserialize<BuildButtonState>(data[key]);
            }
        }

        public States RefreshState(UIBuildElementDef def, bool isInit)
        {
            var hasreqs = def.reqs.Count > 0;
            var hasunsatreqs = hasreqs && !def.reqs.AllSatisfied();
            var isTemplate = def.action == UIBuildElementAction.PlaceTemplate;
            var isDisabled = isTemplate && !FeedbackUtil.CanTemplateBePlacedSomewhere(def.GetActionArg(0));

            // A button with no requirements that places no template is always Enabled and never
            // becomes NewlyEnabled.
            if (!hasreqs && !isTemplate)
            {
                state = States.Enabled;
            }
            else
            {
                // Example: a template button whose requirements are met but which cannot be placed
                // anywhere is Disabled; once it can be placed while seen is false, it becomes
                // NewlyEnabled.
                var reqsmet = !hasunsatreqs && !isDisabled;
                if (reqsmet)
                {
                    // seen only turns true here, and the Disabled branch leaves it untouched, so a
                    // seen button that is disabled and later re-enabled comes back as Enabled.
                    seen = seen || isInit;
                    state = seen ? States.Enabled : States.NewlyEnabled;
                }
                else
                {
                    state = States.Disabled;
                }
            }
            return state;
        }

        public void ClearNewlyEnabledState()
        {
            if (state == States.NewlyEnabled)
                state = States.Enabled;
            seen = true;
        }

        public static bool ShouldHighlight(UIBuildElementDef def)
        {
            var matchingcfg = GetConfig(def);
            if (matchingcfg.state == States.NewlyEnabled)
                return true;

            if (Game.ctx.hud.newbuild == null)//sometimes null, let's hope it'll catch when hud is ready
                return false;

            // If the first action argument names a subribbon, every button in its tabs is
            // refreshed and checked recursively, so a newly enabled button nested inside lights up
            // its parent.
            var sub = Game.ctx.hud.newbuild.FindSubOrNull(def.GetActionArg(0));
            if (sub != null)
            {
                for (int i = 0, count = sub.tabs.Count; i < count; i++)
                {
                    var tab = sub.tabs[i];
                    for (int j = 0, childcount = tab.elements.Count; j < childcount; j++)
                    {
                        var childdef = tab.elements[j];
                        if (childdef == null || !childdef.IsButton)
                            continue;

                        var childid = BuildButtonState.GetConfig(childdef);
                        // Refreshing first makes the child's state current even when the child is
                        // not on screen.
                        childid.RefreshState(childdef, false);
                        if (BuildButtonState.ShouldHighlight(childdef))
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
