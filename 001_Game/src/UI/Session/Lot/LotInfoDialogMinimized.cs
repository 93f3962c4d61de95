/*
 * Collapsed form of the lot info dialog. It has only a title, a close button and a rolldown
 * button: no stats and no event subscription. Rolldown calls the hud's ShowInfoBox with false,
 * where the full dialog passes true. Cancel follows the same rule as the full dialog: it closes
 * the whole lot display in the default input mode, and otherwise just hides itself.
 * ReleaseGameObject removes the button listeners added in InitializeGameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Services;
using Game.Session.Input;
using Game.Session.Sim;
using Game.Util;

namespace Game.UI.Session.Lot
{
    public class LotInfoDialogMinimized : BaseDialog, ICancelableHudDialog
    {
        public LotInfoDialogMinimized() : base(false)
        {
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.LotInfoDialogMinimized, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetTextMesh(_go, "Title").text = Loc.Get("ui.lot.title");
            UIUtil.GetButton(_go, "Close Button").onClick.AddListener(OnCancel);
            UIUtil.GetButton(_go, "Rolldown Button").onClick.AddListener(OnRolldown);
            _go.transform.SetSiblingIndex(2);
        }

        protected override void ReleaseGameObject()
        {
            UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
            UIUtil.GetButton(_go, "Rolldown Button").onClick.RemoveAllListeners();
        }

        public void OnRolldown()
        {
            Game.ctx.hud.lots.ShowInfoBox(false);
        }

        public bool CanCancel()
        {
            return true;
        }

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
    }
}
