using System.Collections.Generic;
using Game.Components;
using Game.Entities.Config;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Util;

namespace Game.Session.Entities.Components
{
	public static class FloorUtil
	{
		// makes me scrunch up my nose a little bit- it's pretty nasty to reference 
		// the floor entity directly here instead of passing in the config. but I'm in 
		// a hurry so...
		public static WallpaperConfig FindWallpaperConfig(string name) {
			// Wallpaper configs are read from the "floor-base" template, not from this entity's
			// own config.
			EntityTemplate floor = Game.ctx.entityman.FindTemplate("floor-base");
			return floor.floor.FindWallpaper(name);
		}

	}

	public class FloorComponent : BaseComponent
	{
		public FloorConfig config { get { return _baseConfig as FloorConfig; } }

		public void ClearWallpaper() {
			this._entity.data.floor.wallpaperid = null;
		}

		public void UpdateWallpaper(GridCell cell) {
			string animation = GetPieceForFloorOrNull(cell);
			if (animation == null) {
				animation = "default";
			}

			// fragile but fast.
			bool changed = this._entity.components.sprite.SetAnimation(animation, picker: SpritePicker);

			// this is a little janky. this works in theory for regular units, but parterre and extreme
			// units are special. they can come from late in the ground pieces up to high above 30 stories up
			// and they sample backdrop wall colors for their color. so we wanna recalculate as we change. this could
			// also work for the traffic delineator, but that one's already tinted.
			if (changed) {
				// The backdrop tint is recomputed only when the animation really changed.
				Game.ctx.backdrop.UpdateFloorSpriteColor(cell);
			}
		}

		AnimationEntry SpritePicker(List<AnimationEntry> list) {
			GridPos gp = this._entity.components.placement.GetGridPosition();
			// Below ground the variant is picked by x alone; from row 0 up it uses x+y, so stacked
			// cells alternate.
			int offset = gp.y >= 0 ? gp.x + gp.y : gp.x;
			// Modulus keeps negative offsets in range, e.g. offset -1 with 3 entries picks index
			// 2.
			return list[MathUtil.Modulus(offset, list.Count)];
		}

		string GetPieceForFloorOrNull(GridCell cell) {
			// Endcaps come before wallpaper and built state.
			if (cell.hasEndcapAny) {
				return GetEndcapPiece(cell, this._entity.data.floor.wallpaperid);
			}
			if (_entity.data.floor.wallpaperid != null) {
				return GetWallpaperPiece(_entity.data.floor.wallpaperid, cell);
			}
			if (this._entity.data.placement.isbuilt) {
				// Built floors draw from the finished piece lists, unbuilt ones from the
				// under-construction lists.
				return PickForPosition(this.config.piecesabove, this.config.piecesbelow, cell.pos);
			} else {
				return PickForPosition(this.config.ucabove, this.config.ucbelow, cell.pos);
			}
		}

		string PickForPosition(List<string> above, List<string> below, GridPos pos) {
			// Row y<0 counts as below ground; y=0 uses the above list.
			var list = pos.y < 0 ? below : above;
			return list[MathUtil.Modulus(pos.x + pos.y, list.Count)];
		}

		private string GetEndcapPiece(GridCell cell, string wallpaper) {
			bool endcapLeft = cell.hasEndcapLeft;
			bool endcapRight = cell.hasEndcapRight;

			// I dunno how I feel about this, but exceptions here are 
			// all overlay pieces. they are two pieces in one, but they're still pretty unique.
			var p = cell.pos;
			if (endcapLeft || endcapRight) {
				bool wallpapered = wallpaper != null;
				// The overlay applies to a left endcap on any row except 0, and only when the cell
				// to its right holds a unit or this floor is wallpapered.
				if (endcapLeft && p.y != 0) {
					var right = Game.ctx.board.grid.FindGridCellOrNull(p.Add(1, 0)); ;
					if (right != null) {
						if (right.hasUnit || wallpapered) {
							// Row -1 gets its own basement piece, lower rows share the below
							// piece.
							if (p.y == -1) {
								return "endcap-left-overlay-basement";
							}
							else if (p.y < 0) {
								return "endcap-left-overlay-below";
							}
							else {
								return "endcap-left-overlay-above";
							}
						}
					}
				}
				bool bothend = endcapLeft && endcapRight;
				// Row 0 uses parterre pieces, row -1 basement pieces, lower rows below pieces and
				// higher rows above pieces.
				if (p.y == 0) {
					return bothend ? "endcap-both-parterre" : (!endcapLeft ? "endcap-right-parterre" : "endcap-left-parterre");
				}
				if (p.y == -1) {
					return bothend ? "endcap-both-basement" : (!endcapLeft ? "endcap-right-basement" : "endcap-left-basement");
				}
				if (p.y < 0) {
					return bothend ? "endcap-both-below" : (!endcapLeft ? "endcap-right-below" : "endcap-left-below");
				} else {
					return bothend ? "endcap-both-above" : (!endcapLeft ? "endcap-right-above" : "endcap-left-above");
				}
			}

			// Cells with neither a left nor a right endcap fall back to roof and pylon pieces;
			// unknown types use roof-middle.
			switch (cell.getEndcapType) {
			case Endcap.TopLeft:
				return "roof-left";
			case Endcap.TopMiddle:
				return "roof-middle";
			case Endcap.TopRight:
				return "roof-right";
			case Endcap.TopBoth:
				return "roof-both";
			case Endcap.LTopLeft:
				return "roof-el-left";
			case Endcap.LTopRight:
				return "roof-el-right";
			case Endcap.LTopBoth:
				return "roof-el-both";
			case Endcap.BasementPylon:
				return "pylon";
			default:
				return "roof-middle";
			}
		}

		private string GetWallpaperPiece(string wallpaperid, GridCell cell) {
			WallpaperConfig wall = FloorUtil.FindWallpaperConfig(wallpaperid);
			if (cell == null) {
				Logger.Error("Null floor cell?");
				return wall.animfront;
			}
			if (cell.hasUnit) {
				return wall.animfront;
			}
			// Checks the neighbour at x-1 to choose between the side and front wallpaper art.
			GridCell left = Game.ctx.board.grid.FindGridCellOrNull(new GridPos(cell.pos.x - 1, cell.pos.y));
			if (left == null || left.hasEndcapLeftRight) {
				return wall.animside;
			}
			if (left.hasUnit) {
				Entity next = Game.ctx.entityman.Find(left.wallId);
				string nextwall = next == null || next.data.floor == null ? null : next.data.floor.wallpaperid;
				// The side art is used when the neighbouring unit's floor has the no-wallpaper id,
				// and also when that floor is missing.
				return nextwall == WallpaperConfig.NO_WALLPAPER_ID ? wall.animside : wall.animfront;
			}
			return wall.animfront;
		}
	}
}
