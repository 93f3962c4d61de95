/*
 * Builds the tooltip for a golden age option button from its GoldenAgeButtonContext. The text
 * lists the option's name and description, a Buzz token cost line, then one pass/fail line per
 * game-state requirement. The builder and requirement list are static, so they are shared by all
 * instances and emptied after each use.
 */
namespace Game.UI.Session.GoldenAge {
	using System.Text;
	using UnityEngine;

	using global::Game.UI.MouseOvers;
	using global::Game.Services;
	using global::Game.Services.Settings;
	using global::Game.Systems.Requirements;
	using global::Game.Session.Sim;
	using global::Game.Util;


	public class GoldenAgeMouseOver : BaseMouseOver {

		public GoldenAgeMouseOver () {

		}

		private static FeedbackRequirementList _reqs = new FeedbackRequirementList();
		private static StringBuilder _sb = new StringBuilder();

		protected override GameObject CreateGameObject () {
			return UIUtil.MakeUIPrefab(UIPrefab.GoldenAgeMouseOver);
		}

		public override void RefreshGameObject () {
			GoldenAgeButtonContext ctx = this.context.GetComponent<GoldenAgeButtonContext>();
			// Without a context the tooltip text is left as it was, and only a warning is logged.
			if (ctx == null) {
				Logger.Warning("Missing button context? " + this.context);
				return;
			}
			var text = UIUtil.GetTextMesh(this.go, "Text");
			
			_sb.AppendLine(Loc.Get(ctx.option.locname));
			_sb.AppendLine();
			_sb.AppendLine(Loc.Get(ctx.option.locdesc));
			_sb.AppendLine();
			int goldencost = Game.ctx.sim.goldenage.GetAgeCost(ctx.option);
			_sb.AppendLine(FeedbackUtil.MakeCostFeedbackString(TokenType.Buzz, -goldencost));
			// The null check matters because PopulateGameStateRequirements reads reqs directly; an
			// empty set returns false, so no stray blank line is added.
			if (ctx.option.reqs != null && FeedbackUtil.PopulateGameStateRequirements(ctx.option.reqs, _reqs)) {
				_reqs.PopulateString(_sb, 1);
				// Clearing after rendering keeps the shared static list empty for the next
				// refresh.
				_reqs.Clear();
			}
			text.text = _sb.ToStringAndReset();
		}
	}


	public class GoldenAgeButtonContext : MonoBehaviour {
		public GoldenAgeOption option;
	}
}
