/*
 * Dialog comparing the building's current stats with the lot's limits, plus a size category for
 * its floor count. InitializeGameObject fills the fixed labels, wires the three buttons and
 * subscribes RefreshContents to the board space's building-stats event, so the numbers follow each
 * change. ReleaseGameObject undoes the subscription and clears the button listeners. Rolldown and
 * cancel hand control to the hud's lot controller, and the consultant button opens the consultants
 * popup.
 */
using Game.Services;
using Game.Session.Board;
using Game.Session.Input;
using Game.Session.Sim;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.Lot
{
    public class LotInfoDialog : BaseDialog, ICancelableHudDialog
    {
        public LotInfoDialog() : base(false)
        {
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.LotInfoDialog, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetTextMesh(_go, "Title").text = Loc.Get("ui.lot.title");
            UIUtil.GetButton(_go, "Close Button").onClick.SetListener(OnCancel);
            UIUtil.GetButton(_go, "Rolldown Button").onClick.SetListener(OnRolldown);
            UIUtil.GetButton(_go, "Consultant Button").onClick.SetListener(OnConsultant);

            UIUtil.GetTextMesh(_go, "Height Details/Header Left").text = Loc.Get("ui.lot.headerleft");
            UIUtil.GetTextMesh(_go, "Height Details/Header Right").text = Loc.Get("ui.lot.headerright");
            UIUtil.GetTextMesh(_go, "Height Details/Preprint Left").text = Loc.Get("ui.lot.infoleft");
            UIUtil.GetTextMesh(_go, "Height Details/Preprint Right").text = string.Empty;
            UIUtil.GetTextMesh(_go, "Details/Preprint Left").text = Loc.Get("ui.lot.detailsleft");
            UIUtil.GetTextMesh(_go, "Details/Preprint Right").text = Loc.Get("ui.lot.detailsright");

            Game.ctx.board.space.onBuildingStatsChanged.Add(RefreshContents);

            // Sets the dialog's draw order among its parent's children, at index 2.
            _go.transform.SetSiblingIndex(2);
            RefreshContents();
        }

        protected override void ReleaseGameObject()
        {
            UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
            UIUtil.GetButton(_go, "Rolldown Button").onClick.RemoveAllListeners();
            UIUtil.GetButton(_go, "Consultant Button").onClick.RemoveAllListeners();

            Game.ctx.board.space.onBuildingStatsChanged.Remove(RefreshContents);
        }

        /// <summary>
        /// The left column shows the building: ground-floor width, floor count and total floor
        /// area. The right column shows the lot limits: width, top and floor-space cap.
        /// total_floors adds 1 for floor 0, so maxFloor 9 gives 10 floors.
        /// </summary>
        public void RefreshContents()
        {
            var bounds = Game.ctx.scenario.board.lot;
            var bstats = Game.ctx.board.space.stats;
            var total_floors = bstats.maxFloor + 1;

            UIUtil.GetTextMesh(_go, "Height Details/Numbers Left").text = (Loc.Width(bstats.floorTilesGround) + '\n') + (Loc.Height(total_floors) + '\n') + Loc.Area(bstats.floorTiles);
            UIUtil.GetTextMesh(_go, "Height Details/Numbers Right").text = (Loc.Width(bounds.width) + '\n') + (Loc.Height(bounds.top) + '\n') + Loc.Area(bounds.floorspacecap);
            // The leading newline leaves the first row of these columns empty. The basement depth
            // is minFloor negated, so minFloor -3 shows as 3.
            UIUtil.GetTextMesh(_go, "Details/Numbers Left").text = '\n' + Loc.Height(-bstats.minFloor) + '\n' + Loc.Area(bstats.plazaTiles);
            UIUtil.GetTextMesh(_go, "Details/Numbers Right").text = '\n' + FindCategory(total_floors);
        }

        /// <summary>
        /// Checks the bands in ascending order and returns the first one the floor count is below.
        /// The "x" argument is that band's top floor count, one less than the next minimum; the top
        /// band shows the skyscraper minimum. For example, if the midrise minimum were 5, then 4
        /// floors would give the low category with x = 4.
        /// </summary>
        private string FindCategory(int floors)
        {
            if (floors < BuildingConstants.MIN_FLOORS_MIDRISE) return Loc.Get("ui.lot.cat.low", "x", BuildingConstants.MIN_FLOORS_MIDRISE - 1);
            if (floors < BuildingConstants.MIN_FLOORS_HIGHRISE) return Loc.Get("ui.lot.cat.mid", "x", BuildingConstants.MIN_FLOORS_HIGHRISE - 1);
            if (floors < BuildingConstants.MIN_FLOORS_SKYSCRAPER) return Loc.Get("ui.lot.cat.high", "x", BuildingConstants.MIN_FLOORS_SKYSCRAPER - 1);
            return Loc.Get("ui.lot.cat.sky", "x", BuildingConstants.MIN_FLOORS_SKYSCRAPER);
        }

        public void OnRolldown()
        {
            // Passes true, where the minimized dialog passes false.
            Game.ctx.hud.lots.ShowInfoBox(true);
        }

        public bool CanCancel()
        {
            return true;
        }

        /// <summary>
        /// When the default input mode is active, this closes the whole lot display through the
        /// hud. Otherwise it hides only this dialog.
        /// </summary>
        public void OnCancel()
        {
            if (DefaultInputMode.IsDefaultActive)
            {
                Game.ctx.hud.lots.ShowLotDisplay(false);
            }
            else
            {
                Hide();
            }
        }

        public void OnConsultant()
        {
            Game.ctx.sim.consultants.ShowPopup();
        }
    }
}
