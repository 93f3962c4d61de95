/*
 * Static helpers that create ribbon elements from definitions and keep each element's visibility,
 * enabled state, label and colour in step with BuildButtonState. RecreateElements clears a
 * container and adds one element per definition. Buttons get a BuildButtonContext and a click
 * listener that passes the element back to the caller. RefreshElements walks a container's
 * descendants, toggles visibility from visibility requirements and recomputes each button's state.
 * GetLocString supplies the key under which button states are stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using Game.Services.Settings;
using Game.UI.MouseOvers;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.HUD
{
    internal static class BuildRibbonUtils
    {
        /// <summary>
        /// Label colours: white for available, orange for newly enabled or highlighted, and dark
        /// grey for disabled.
        /// </summary>
        public static readonly Color ValidButtonColor = new Color32(0xff, 0xff, 0xff, 0xff);
        public static readonly Color NewButtonColor = new Color32(0xff, 0xb4, 0x28, 0xff);
        public static readonly Color InvalidButtonColor = new Color32(0x50, 0x50, 0x50, 0xff);


        public static void RecreateElements(GameObject container, List<UIBuildElementDef> defs, Action<GameObject> action)
        {
            // Existing children are destroyed before the new elements are added.
            container.DestroyAllChildren();
            for (int i = 0, count = defs.Count; i < count; i++)
            {
                MakeAndAddElement(container.transform, defs[i], action);
            }
        }
        public static void PopulateTabHeader(GameObject headerpanel, UIBuildCategoryTab tab)
        {
            if (tab.tabheader == null)
            {
                headerpanel.SetActive(false);
            }
            else
            {
                headerpanel.SetActive(true);
                UIUtil.GetTextMesh(headerpanel, "Text").text = Loc.Get(tab.tabheader);
            }
        }
        ///<summary>Updates the status of all elements in that container, based on their requirements and such.
        ///Does not affect elements added or removed from the container some other way after RecreateElements().</summary>
        public static void RefreshElements(GameObject container)
        {
            var containertr = container.GetComponent<Transform>();
            // Recursive walk, so buttons nested inside groups are reached too.
            containertr.WalkChildren(child =>
            {
                var childgo = child.gameObject;
                var childctx = childgo.GetComponent<BuildButtonContext>();
                // Elements without a context, such as separators and texts, keep their visibility;
                // hidden buttons still have their state recomputed.
                if (childctx != null && childctx.def != null)
                    childgo.SetActive(childctx.def.visreqs.AllSatisfied());
                RefreshValidState(childgo);
            }, true);
        }

        public static void MakeAndAddElement(Transform container, UIBuildElementDef def, Action<GameObject> action)
        {
            GameObject go = null;
            switch (def.type)
            {
                case UIBuildElementType.Separator: go = MakeSeparator(def); break;
                case UIBuildElementType.Text: go = MakeText(def); break;
                case UIBuildElementType.ButtonPreview:
                case UIBuildElementType.Button: go = MakeButton(def, action); break;
                // Unknown types are logged and produce no element.
                default: Logger.Warning("Unknown type: " + def.type); break;
            }

            if (go != null)
            {
                go.transform.SetParent(container, false);
                // Initial visibility comes from the visibility requirements, separately from the
                // enabled state.
                go.SetActive(def.visreqs.AllSatisfied());
            }
        }

        public static GameObject MakeSeparator(UIBuildElementDef def)
        {
            var go = UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonSeparator);
            if (def.width != 0)
                Logger.Warning("TODO: implement separator width override");
            return go;
        }

        public static GameObject MakeText(UIBuildElementDef def)
        {
            var go = UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonText);
            if (def.width != 0)
                Logger.Warning("TODO: implement text width override");
            go.GetComponent<TMPro.TextMeshProUGUI>().text = Loc.Get(def.locname);
            return go;
        }

        public static GameObject MakeButton(UIBuildElementDef def, Action<GameObject> action)
        {
            // ButtonPreview uses a different prefab but gets the same wiring.
            var element = UIUtil.MakeUIPrefab(def.type == UIBuildElementType.Button ? UIPrefab.BuildRibbonButton : UIPrefab.BuildRibbonButtonPreview);
            if (def.width != 0)
                Logger.Warning("TODO: implement button width override");

            var ctx = element.AddComponent<BuildButtonContext>();
            ctx.def = def;

            var btn = element.GetComponent<Button>();
            // The lambda captures this element, so the caller's action receives the clicked
            // GameObject.
            btn.onClick.AddListener(() => { action(element); });
            UIUtil.AttachSFXToGameObject(element);
            element.GetComponent<Assets.Code.Music.PlayUISound>().EffectCategory = def.sfx;

            // The state table must already contain this definition's key, or GetConfig throws.
            RefreshValidState(element);
            return element;
        }

        /// <summary>
        /// Returns the database name of the active element, or null if none exists.
        /// locname - template id - first template
        /// </summary>
        public static string GetLocString(this UIBuildElementDef def)
        {
            // Lookup order: locname first, then the locname of the unit of the template named by
            // the first value.
            if (def.locname != null)
                return def.locname;//most probable case
            else if (def.action == UIBuildElementAction.PlaceTemplate && def.values.Count > 0)
            {
                var template = Game.ctx.entityman.FindTemplate(def.values[0]);
                if (template != null && template.unit != null && template.unit.locname != null)
                    return template.unit.locname;
                else
                    return null;//template in id is incorrect?
            }
            else
                return null;//missing both locname and action?
        }

        /// <summary>
        /// Returns the name meant for ingame display of the active element.
        /// Do not use it for databases eg. loading/saving.
        /// </summary>
        public static string GetLocName(this UIBuildElementDef def)
        {
            var loc = def.GetLocString();
            if (loc == null)
            {
                Logger.Warning("Missing button locname!");
                // A "?" label stands in when no name can be resolved.
                return "?";
            }
            else
                return Loc.Get(loc);
        }

        //refreshing enabled and validity colors
        public static void RefreshValidState(GameObject element)
        {
            var ctx = element.GetComponent<BuildButtonContext>();
            // Separators, texts and elements without a definition are left alone.
            if (ctx == null || ctx.def == null || !ctx.def.IsButton)
                return;

            var btn = element.GetComponent<Button>();
            if (btn == null)
                return;

            var newstate = BuildButtonState.GetConfig(ctx).RefreshState(ctx.def, false);

            // NewlyEnabled buttons are clickable, just like Enabled ones.
            btn.enabled = (newstate == BuildButtonState.States.Enabled || newstate == BuildButtonState.States.NewlyEnabled);

            var name = ctx.def.GetLocName();
            var highlight = false;
            var invalid = false;
            switch (newstate)
            {
                case BuildButtonState.States.Disabled: invalid = true; break;
                case BuildButtonState.States.NewlyEnabled: highlight = true; break;
                case BuildButtonState.States.Enabled:
                    // An Enabled button is still highlighted when its subribbon holds a newly
                    // enabled button.
                    if (BuildButtonState.ShouldHighlight(ctx.def))
                        highlight = true;
                    break;
            }

            // The GameObject is named after locname itself, not GetLocString's template fallback.
            element.name = ctx.def.locname;
            UIUtil.GetButtonTextMesh(btn).text = name;

            // Disabled takes precedence over highlight. For example, an Enabled button whose
            // subribbon contains a newly enabled button gets NewButtonColor.
            UIUtil.GetButtonTextMesh(btn).color = invalid ? InvalidButtonColor : (highlight ? NewButtonColor : ValidButtonColor);
        }
    }

}
