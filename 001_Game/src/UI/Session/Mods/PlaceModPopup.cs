/*
 * Popup listing the deco mods the player can place, each as a button entry. Initialization
 * registers the mouseover type for hover tooltips, and ReleaseGameObject unregisters it. Refresh
 * fetches the mod list, makes sure there are enough entries, and stores each mod's template and
 * index in the entry's EntryContext. Entries whose cost the player can't pay are greyed out and
 * their buttons disabled. Clicking an entry closes the popup and switches input to a buy mode for
 * that template.
 */
using Game.Services;
using Game.Session.Entities.Config;
using Game.Session.Input;
using Game.Session.Sim;
using Game.UI.MouseOvers;
using Game.UI.Popups;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using Money = Game.Session.Sim.Money;
using Object = UnityEngine.Object;

namespace Game.UI.Session.Mods
{
    public class PlaceModPopup : BasePopup
    {
        /// <summary>
        /// Per-entry data read by OnClick and by PlaceModMouseOver through the hovered object.
        /// </summary>
        public class EntryContext : MonoBehaviour
        {
            public int index;
            public EntityTemplate template;
        }

        protected override GameObject CreateAndAttachGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.PlaceModPopup, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(Close);
            UIUtil.SetScrollRectElasticity(_go, "Panel/Scroll View");
            UIUtil.GetChild(_go, "Panel/Scroll View/Scrollbar").SetActive(false);

            Game.serv.mouseovers.Register(MouseOverType.PlaceModMouseover, new PlaceModMouseOver());
            Refresh();
        }

        protected override void ReleaseGameObject()
        {
            Game.serv.mouseovers.Unregister(MouseOverType.PlaceModMouseover);
        }

        public void Refresh()
        {
            // Any open tooltip is closed first, so none is left describing an entry whose template
            // is about to change.
            Game.serv.mouseovers.OnMouseOut(MouseOverType.PlaceModMouseover);

            var units = ModsService.GetDecoModsUnsafe();
            // A null or empty list logs an error and leaves the existing title and entries
            // untouched.
            if (units == null || units.Count == 0)
            {
                Logger.Error("Cannot display user generated contents, it's missing!");
                return;
            }

            UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("ui.mods.placemod.title");
            UIUtil.GetTextMesh(_go, "Panel/Description").text = Loc.Get("ui.mods.placemod.desc");

            var container = UIUtil.GetChild(_go, "Panel/Scroll View/Contents");
            // New entries come from MakeEntry. The loop below pairs child i with mod i.
            UIUtil.EnsureEntryCount(container, units.Count, MakeEntry);

            Transform t = container.transform;
            for (int i = 0, c = t.childCount; i < c; i++)
            {
                var child = t.GetChild(i);
                UpdateEntry(i, child.gameObject, units[i]);
            }

            UIUtil.RepositionScrolledContainerEntries(container);
            UIUtil.ShowOrHideScrollbar(container, UIUtil.GetChild(_go, "Panel/Scroll View/Scrollbar"));
        }

        private GameObject MakeEntry()
        {
            var go = UIUtil.MakeUIPrefab(UIPrefab.PlaceModPopupEntry);
            var ctx = go.AddComponent<EntryContext>();

            // The lambda captures this entry's context, so a click reads whatever template
            // UpdateEntry stored most recently.
            go.GetComponent<Button>().onClick.AddListener(() => OnClick(ctx));
            UIUtil.GetTextMesh(go, "Text").text = string.Empty;
            return go;
        }

        private void UpdateEntry(int i, GameObject go, EntityTemplate config)
        {
            var ctx = go.GetComponent<EntryContext>();
            ctx.index = i;
            ctx.template = config;

            var fulltext =
                Loc.Get(config.unit.locname) + '\n' +
                Loc.Get(config.unit.locdesc);

            Money placecost = new Money(ctx.template.unit.buildcost.EvaluateGameStateOnly());
            // One affordability check decides the entry's text, its colours and whether its button
            // works.
            bool canPlace = Game.ctx.sim.player.CanSpend(placecost);

            if (canPlace)
            {
                UIUtil.GetTextMesh(go, "Icon").text = Loc.Get("ui.build.specialmods");
                UIUtil.GetTextMesh(go, "Text").text = fulltext;
                UIUtil.GetTextMesh(go, "Cost").text = Loc.Get("ui.services.place", "cost", Loc.Money(placecost));
            }
            else
            {
                UIUtil.GetTextMesh(go, "Icon").text = TextUtil.ColorifyTextMesh(Loc.Get("ui.services.icon"), TextUtil.TEXT_DISABLED_MOVEIN);
                UIUtil.GetTextMesh(go, "Text").text = TextUtil.ColorifyTextMesh(fulltext, TextUtil.TEXT_DISABLED_MOVEIN);
                UIUtil.GetTextMesh(go, "Cost").text = Loc.Get("ui.icon.lock");
            }

            // A disabled Button ignores clicks, so OnClick runs only for entries the player could
            // afford at the last refresh.
            go.GetComponent<Button>().enabled = canPlace;
        }

        private void OnClick(EntryContext ctx)
        {
            Close();
            // The popup closes first, then buy mode for the entry's template replaces the current
            // input mode.
            Game.serv.input.Replace(new BuyEntityInputMode(ctx.template, null));
        }
    }
}
