/*
 * Builds the golden age purchase popup. On initialization it registers the golden-age mouseover
 * and wires the close button. It fills in a title and a description that shows the player's
 * current buzz tokens and the next age's length in game hours. It then creates one row per
 * configured buzz option list, with one button per option; each button carries a
 * GoldenAgeButtonContext holding its option. RefreshContents walks the rows to enable or grey out
 * each button by affordability and requirements. Clicking a valid button closes the popup and then
 * starts the golden age with that option.
 */
using Game.Services;
using Game.UI.MouseOvers;
using Game.UI.Popups;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.GoldenAge
{
    public class GoldenAgePopup : BasePopup
    {
        protected override GameObject CreateAndAttachGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.GoldenAgePopup, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            // Paired with the Unregister call in ReleaseGameObject.
            Game.serv.mouseovers.Register(MouseOverType.GoldenAgeButton, new GoldenAgeMouseOver());
            UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(OnClose);

            int buzzamt = Game.ctx.sim.player.GetTokens(global::Game.Session.Sim.TokenType.Buzz);
            int nexthrs = Game.ctx.sim.goldenage.GetNextAgeDurationInGameHours();
            UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("ui.goldenage.title");
            // The description template receives two named arguments: current, the buzz count
            // formatted as a number, and hours, the raw integer.
            UIUtil.GetTextMesh(_go, "Panel/Description").text = Loc.Get("ui.goldenage.description", "current", Loc.FormatNumber(buzzamt), "hours", nexthrs);

            // Rows must exist before RefreshContents runs, because the refresh only visits
            // children already under Panel/Rows.
            GenerateContents();
            RefreshContents();
        }

        protected override void ReleaseGameObject()
        {
            UIUtil.DestroyAllChildren(UIUtil.GetChild(_go, "Panel/Rows"));
            UIUtil.GetButton(_go, "Panel/Close Button").onClick.RemoveAllListeners();
            Game.serv.mouseovers.Unregister(MouseOverType.GoldenAgeButton);
        }

        private void GenerateContents()
        {
            GameObject rows = UIUtil.GetChild(_go, "Panel/Rows");
            // Clearing first keeps repeated generation from stacking duplicate rows.
            UIUtil.DestroyAllChildren(rows);

            var optionslist = Game.serv.globals.settings.currencies.buzz.options;

            for (int i = 0, count = optionslist.Count; i < count; i++)
                GenerateRow(rows, optionslist[i]);

            UIUtil.AttachSFXToAllButtons(rows);
        }

        /// <summary>
        /// One row per option list, with a localized title and one button per option inside it.
        /// </summary>
        private void GenerateRow(GameObject rows, Services.Settings.GoldenAgeOptionList options)
        {
            GameObject row = UIUtil.MakeUIPrefab(UIPrefab.GoldenAgeRow, rows);
            UIUtil.GetTextMesh(row, "Title").text = Loc.Get(options.locname);

            for (int i = 0, count = options.list.Count; i < count; i++)
                GenerateButton(row, options.list[i]);

            // pick the images from the list
            var imgs = UIUtil.GetChild(row.gameObject, "Images").transform;

            // Only the child whose index equals imageindex stays active. For example, imageindex 1
            // with three images shows only the second one, and an index outside the child range
            // hides them all.
            for (int i = 0, count = imgs.childCount; i < count; i++)
            {
                imgs.GetChild(i).gameObject.SetActive(i == options.imageindex);
            }
        }

        private GameObject GenerateButton(GameObject row, Services.Settings.GoldenAgeOption option)
        {
            var entry = UIUtil.MakeUIPrefab(UIPrefab.GoldenAgeButton, row);
            // The lambda captures this entry so the click handler can read the context attached to
            // it.
            entry.GetComponent<Button>().onClick.AddListener(() => { OnEntryClick(entry); });

            var context = entry.AddComponent<GoldenAgeButtonContext>();

            context.option = option;

            return entry;
        }


        private void RefreshContents()
        {
            GameObject rows = UIUtil.GetChild(_go, "Panel/Rows");

            // Visits every direct child of each row; children without a GoldenAgeButtonContext,
            // such as the Title and Images children, are skipped inside UpdateEntry.
            foreach (Transform row in rows.transform)
            {
                foreach (Transform entry in row)
                {
                    UpdateEntry(entry.gameObject);
                }
            }
        }

        private void UpdateEntry(GameObject entry)
        {
            var context = entry.GetComponent<GoldenAgeButtonContext>();

            if (context == null)
                return;

            bool canbuy = Game.ctx.sim.goldenage.CanPay(context.option);
            // An option with no requirement list counts as unlocked.
            bool unlocked = context.option.reqs == null || context.option.reqs.AllSatisfied();
            bool valid = canbuy && unlocked;

            // Disabling only the Button component keeps the entry visible but unclickable.
            entry.GetComponent<Button>().enabled = valid;

            string itemtitle = Loc.Get(context.option.locname);
            UIUtil.GetTextMesh(entry, "Text").text = !valid ? TextUtil.ColorifyTextMesh(itemtitle, TextUtil.TEXT_DISABLED_COLOR) : itemtitle;
            // Invalid entries show the lock icon instead of the buzz icon.
            UIUtil.GetTextMesh(entry, "Icon").text = !valid ? Loc.Get("ui.icon.lock") : Loc.Get("ui.icon.buzz");
        }

        private void OnClose()
        {
            Game.serv.dialogs.RemovePopup(this);
        }

        private void OnEntryClick(GameObject entry)
        {
            // Hides any open tooltip, since the button it belongs to is about to disappear.
            Game.serv.mouseovers.OnMouseOut(MouseOverType.GoldenAgeButton);

            var context = entry.GetComponent<GoldenAgeButtonContext>();

            if (context == null)
            {
                Logger.Error("Invalid entry: " + entry);
                return;
            }

            // The popup is removed before the golden age is started.
            OnClose();

            Game.ctx.sim.goldenage.StartGoldenAge(context.option);
        }

    }
}
