/*
 * The HUD's map layers panel: one button toggles the lot display, and one button per configured
 * heatmap shows that heatmap (clicking the shown one turns it off). ForceCloseAll turns every
 * layer off.
 */
using Game.Session.Board;
using Game.Util;
using UnityEngine;

namespace Game.UI.Session.HUD
{
    public class HUDMapLayers : BaseDialog
    {
        public HUDMapLayers() : base(true) { }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.HUDLayers, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetButton(_go, "Lot Button").onClick.AddListener(Game.ctx.hud.lots.Toggle);
            foreach (var entry in Game.serv.globals.settings.heatmaps.entries)
            {
                HeatmapType type = entry.type;
                UIUtil.GetButton(_go, "Heatmaps/" + type).onClick.AddListener(() => ToggleHeatmap(type));
            }
        }

        protected override void ReleaseGameObject()
        {
            UIUtil.GetButton(_go, "Lot Button").onClick.RemoveAllListeners();
            foreach (var entry in Game.serv.globals.settings.heatmaps.entries)
            {
                UIUtil.GetButton(_go, "Heatmaps/" + entry.type).onClick.RemoveAllListeners();
            }
        }

        private void ToggleHeatmap(HeatmapType type)
        {
            HeatmapsDisplay display = Game.ctx.board.debug.heatmaps;
            display.ShowHeatmap(display.currentHeatmap == type ? HeatmapType.DISABLED : type);
        }

        public void ForceCloseAll()
        {
            Game.ctx.board.debug.HideHeatmaps();
            Game.ctx.hud.lots.ShowLotDisplay(false);
        }
    }
}
