/*
 * Forwards a localization key to the HUD's one-time hint display, doing nothing when there is no
 * game context or HUD. The overloads differ only in passing an entity id, a board position or a
 * callback, and they fill unused arguments with 0 or null.
 */
namespace Game.UI.Session {

	using System;
	using global::Game.Session.Entities;
	using global::Game.Session.Board;
	using global::Game.UI.Session.HUD;
	using global::Game.Util;


	public static class OneTimeHintUtil {

		public static void ShowHint (string lockey) {
			if (Game.ctx == null || Game.ctx.hud == null) {
				return;
			}
			Game.ctx.hud.onetimehints.MaybeShowHintLoc(lockey, 0, null, null);
		}

		public static void ShowHint (string lockey, Entity e) {
			// A null entity drops the hint silently instead of showing it unanchored; the callback
			// overload drops on a null callback the same way.
			if (Game.ctx == null || Game.ctx.hud == null || e == null) {
				return;
			}
			Game.ctx.hud.onetimehints.MaybeShowHintLoc(lockey, e.id, null, null);
		}

		public static void ShowHint (string lockey, Action callback) {
			if (Game.ctx == null || Game.ctx.hud == null || callback == null) {
				return;
			}
			Game.ctx.hud.onetimehints.MaybeShowHintLoc(lockey, 0, null, callback);
		}

		public static void ShowHint (string lockey, GridPosF pos) {
			if (Game.ctx == null || Game.ctx.hud == null) {
				return;
			}
			Game.ctx.hud.onetimehints.MaybeShowHintLoc(lockey, 0, pos, null);
		}
	}
}
