/*
 * Lets the player paint a wallpaper onto floor cells, charging the wallpaper's cost for each cell.
 * The cost, the paint check and the charge all come from one WallpaperConfig resolved in the
 * constructor, and the target cell is the cursor entity's own placement grid position. The first
 * paint of a stroke also notifies the achievements service.
 */
using Game.Services;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Systems.Events;
using UnityEngine;

namespace Game.Session.Input {
    public class AddWallpaperInputMode : AbstractPaintInputMode {
        protected WallpaperConfig _wallpaper;

        public AddWallpaperInputMode(string wallpaperid) {
            // An empty id is replaced by WallpaperConfig.NO_WALLPAPER_ID, so this mode can also
            // paint the "no wallpaper" config.
            wallpaperid = (wallpaperid != string.Empty) ? wallpaperid : WallpaperConfig.NO_WALLPAPER_ID;
            _cursortemplate = Game.ctx.entityman.FindTemplate("floor-cursor");
            _wallpaper = FloorUtil.FindWallpaperConfig(wallpaperid);
        }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            title = Loc.Get("ui.mode.wallpaper");
            body = Loc.Get("ui.mode.addfloorcost", "cost", Loc.Money((Money)_wallpaper.cost));
            delete = false;
        }

        protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos) {
            _cursor.components.placement.MoveWorld(worldpos);
        }

        protected override bool CanPaint() {
            if (!CanPay()) {
                return false;
            }
            // The cell comes from the cursor entity's placement data rather than _cursorpos;
            // PayAndPaint uses the same source, so the check and the paint target the same cell.
            var gridpos = _cursor.data.placement.gridpos;
            return _grid.CanSetWallpaper(gridpos, _wallpaper);
        }

        protected override bool CanPay() {
            return Game.ctx.sim.player.CanSpend((Money)_wallpaper.cost);
        }

        protected override void PayAndPaint() {
            var gridpos = _cursor.data.placement.gridpos;
            Game.ctx.sim.player.DoAdd((Money)_wallpaper.cost, Reason.BuildCost, gridpos);
            _grid.SetWallpaper(gridpos, _wallpaper);
			// The achievement hook fires only while _paintcount is still zero, which is the first
			// paint counted for this mode.
			if (_wallpaper != null && _paintcount == 0) {
				Game.serv.achievements.OnAfterWallpaperStarted();
			}
        }
    }
}
