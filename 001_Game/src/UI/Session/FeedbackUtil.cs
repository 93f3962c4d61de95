/*
 * Turns costs and requirements into localized lines, each led by a check or cross icon, for
 * tooltips. Requirements are either checked and written straight into a StringBuilder, or first
 * collected as pass/fail entries in a FeedbackRequirementList. Such a list can then be rendered
 * with PopulateString or tested with AllValid. CanTemplateBePlacedSomewhere combines a build-cost
 * check with the placement pre-checks, using one static list that it fills and clears on each
 * call.
 */
namespace Game.UI.Session {
	using System.Text;

	using global::Game.Services;
	using global::Game.Services.Settings;
	using global::Game.Session.Entities;
	using global::Game.Session.Entities.Config;
	using global::Game.Session.Sim;
	using global::Game.Session.Board;
	using global::Game.Systems;
	using global::Game.Systems.Requirements;
	using global::Game.Util;

	using UnityEngine;


	public struct FeedbackRequirementEntry {

		/// <summary>
		/// Result of the requirement's check at the moment the entry was collected; it is not
		/// re-evaluated later.
		/// </summary>
		public bool valid;
		public IRequirement req;

		public FeedbackRequirementEntry (bool valid, IRequirement req) {
			this.req = req;
			this.valid = valid;
		}
	}


	public class FeedbackRequirementList : System.Collections.Generic.List<FeedbackRequirementEntry> {

		public FeedbackRequirementList () {
		}

		/// <summary>
		/// Either cheat flag makes this true regardless of entries, and an empty list is also true.
		/// </summary>
		public bool AllValid () {
			CheatSettings cheats = Game.serv.globals.settings.cheats;
			if (cheats.allowplacementanywhere || cheats.ignoreallrequirements) {
				return true;
			}
			for (int i = 0, len = this.Count; i < len; i++) {
				if (!this[i].valid) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// prependNewlines is a count of blank lines; 0 adds none.
		/// </summary>
		public void PopulateString (StringBuilder sb, int prependNewlines) {
			for (int i = 0; i < prependNewlines; i++) {
				sb.AppendLine();
			}
			for (int i = 0, len = this.Count; i < len; i++) {
				FeedbackRequirementEntry fre = this[i];
				FeedbackUtil.AddRequirementFeedbackString(sb, fre.req, fre.valid);
			}
		}
	}


	public class CommentList : System.Collections.Generic.List<string> {
		
		public CommentList () {
		}

		/// <summary>
		/// Each comment becomes its own line, in list order.
		/// </summary>
		public void PopulateString (StringBuilder sb, bool prependNewline) {
			if (prependNewline) {
				sb.AppendLine();
			}
			for (int i = 0, len = this.Count; i < len; i++) {
				sb.AppendLine(this[i]);
			}
		}
	}
	

	public static class FeedbackUtil {

		/// <summary>
		/// Scratch list reused by CanTemplateBePlacedSomewhere instead of allocating one per call;
		/// it is cleared before and after each use.
		/// </summary>
		private static FeedbackRequirementList _canreqs = new FeedbackRequirementList();


		//=============================
		// Entries
		//=============================

		public static string MakeIconString (bool pass) {
			return Loc.Get(!pass ? "ui.icon.cross" : "ui.icon.check");
		}

		public static string MakeCostFeedbackString (Money cost) {
			bool valid = Game.ctx.sim.player.CanSpend(cost);
			// Zero cost shows the free text instead of a number, and the amount is cast to int for
			// display.
			string costtext = cost != 0 ? Loc.Get("ui.withicon.cashcost", "x", Loc.FormatNumber((int)cost)) : Loc.Get("ui.withicon.free");
			return Loc.Get("ui.iconline", "icon", MakeIconString(valid), "text", costtext);
		}

		public static string MakeCostFeedbackString (TokenType token, int amount) {
			bool valid = Game.ctx.sim.player.CanSpendTokens(token, amount);
			string costtext = TokenUtil.GetTokenNumLoc(token, amount, false);
			return Loc.Get("ui.iconcostline", "icon", MakeIconString(valid), "text", costtext);
		}

		public static string MakeOpxCostFeedbackString (Money cost) {
			bool valid = Game.ctx.sim.player.CanSpend(cost);
			return Loc.Get("ui.iconopxcost", "icon", MakeIconString(valid), "x", Loc.FormatNumber((int)cost));
		}

		public static string MakeBuildCostFeedbackString (Money cost) {
			bool valid = Game.ctx.sim.player.CanSpend(cost);
			// A zero cost selects the free variant of the text, though the same icon and number
			// are still supplied.
			string lockey = cost != 0 ? "ui.iconbuildcost" : "ui.iconbuildcostfree";
			return Loc.Get(lockey, "icon", MakeIconString(valid), "x", Loc.FormatNumber((int)cost));
		}

		public static void AddRequirementFeedbackString (StringBuilder sb, IRequirement req, bool pass) {
			RequirementExplanation explain = req.Explain();
			// A requirement whose explanation is not visible writes nothing, even though it has
			// already been checked.
			if (explain.visible) {
				sb.AppendLine(Loc.Get("ui.iconline", "icon", MakeIconString(pass), "text", explain.text));
			}
		}

		public static void AppendRequirementsFeedback (StringBuilder sb, GameStateRequirements reqs, bool prependNewline = true, Entity caller = null) {
			// A null or empty set writes nothing, not even the leading newline.
			if (reqs != null && reqs.Count > 0) {
				if (prependNewline) {
					sb.AppendLine();
				}
				for (int i = 0; i < reqs.Count; i++) {
					IGameStateRequirement req = reqs[i];
					bool pass = req.IsSatisfied(caller);
					AddRequirementFeedbackString(sb, req, pass);
				}
			}
		}

		public static void AppendRequirementsFeedback (StringBuilder sb, PlacementRequirements reqs, EntityTemplate template, GridPos pos, bool prependNewline = true) {
			if (reqs != null && reqs.Count > 0) {
				// Unlike the game-state overload, the newline is skipped when the builder is
				// empty, so the text never starts with a blank line.
				if (prependNewline && sb.Length > 0) {
					sb.AppendLine();
				}
				// The cell can be null for a position with no grid cell, and it is passed to each
				// requirement unchanged.
				GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(pos);
				for (int i = 0; i < reqs.Count; i++) {
					IPlacementRequirement req = reqs[i];
					bool pass = req.CanPlace(template, cell, pos);
					AddRequirementFeedbackString(sb, req, pass);
				}
			}
		}

		public static string MakeTokenCostFeedbackString (TokenType type, int cost) {
			Player player = Game.ctx.sim.player;
			bool valid = player.CanSpendTokens(type, cost);
			string icon = Loc.Get(!valid ? "ui.icon.cross" : "ui.icon.check");
			// The cost is negated for display, while affordability is checked with the positive
			// cost.
			return Loc.Get("ui.iconcostline", "icon", icon, "text", TokenUtil.GetTokenNumLoc(type, -cost, false));
		}


		//=============================
		// Helpers
		//=============================

		public static bool PopulateGameStateRequirements (GameStateRequirements reqs, FeedbackRequirementList results, Entity caller = null) {
			// Clearing first lets callers reuse one list. reqs must be non-null because its Count
			// is read directly. Returns true only when at least one requirement was added.
			results.Clear();
			for (int i = 0; i < reqs.Count; i++) {
				bool pass = reqs[i].IsSatisfied(caller);
				results.Add(new FeedbackRequirementEntry(pass, reqs[i]));
			}
			return results.Count > 0;
		}

		public static bool PopulatePlacementRequirements (EntityTemplate candidate, FeedbackRequirementList results) {
			results.Clear();
			var reqs = candidate.placement.reqs;
			if (reqs != null) {
				for (int i = 0; i < reqs.Count; i++) {
					// Pass starts true, and a requirement implementing both interfaces must
					// satisfy both. One implementing neither counts as passing, since no cell or
					// position is known here.
					bool pass = true;
					IPlacementRequirement req = reqs[i];
					IUnitRequirement unitreq = req as IUnitRequirement;
					if (unitreq != null) {
						pass = pass && unitreq.CanAddUnit(candidate);
					}
					var gsreq = req as IGameStateRequirement;
					if (gsreq != null) {
						pass = pass && gsreq.IsSatisfied(null);
					}
					FeedbackRequirementEntry entry = new FeedbackRequirementEntry(pass, req);
					results.Add(entry);
				}
			}
			return results.Count > 0;
		}

		public static bool CanTemplateBePlacedSomewhere (string template) {
			EntityTemplate candidate = Game.ctx.entityman.FindTemplate(template);
			if (candidate == null) {
				return false;
			}
			if (candidate.unit != null) {
				// Only game-state inputs are used to evaluate the build cost, because no placement
				// position is involved.
				Money buildcost = (Money)candidate.unit.buildcost.EvaluateGameStateOnly();
				if (!Game.ctx.sim.player.CanSpend(buildcost)) {
					return false;
				}
			}
			// The result is read before the shared list is cleared. With no placement
			// requirements, the template passes this step.
			if (PopulatePlacementRequirements(candidate, _canreqs)) {
				bool pass = _canreqs.AllValid();
				_canreqs.Clear();
				if (!pass) {
					return false;
				}
			}
			return true;
		}
	}
}
