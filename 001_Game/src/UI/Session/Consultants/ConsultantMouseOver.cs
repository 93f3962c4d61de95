/*
 * Builds the hover tooltip for consultant popup entries. RefreshGameObject first tries the hovered
 * object's UpgradeContext, then the CategoryContext on its parent, and hides the tooltip when
 * neither yields text. Both paths append into one shared StringBuilder, whose text is copied into
 * the tooltip and then reset on each refresh.
 */
using System.Text;
using UnityEngine;
using Game.Session.Sim;
using Game.Util;
using Game.UI.MouseOvers;
using static Game.UI.Popups.ConsultantPopup;
using Game.Services;

namespace Game.UI.Session.Consultants
{
	public class ConsultantMouseOver : BaseMouseOver
	{
		private readonly StringBuilder _sb = new StringBuilder();
		private readonly FeedbackRequirementList _reqs = new FeedbackRequirementList();

		protected override GameObject CreateGameObject()
		{
			return UIUtil.MakeUIPrefab(UIPrefab.ConsultantMouseOver);
		}

		public override void OnDestroy()
		{
			_sb.Length = 0;
			base.OnDestroy();
		}

		public override void RefreshGameObject()
		{
			bool shown = TryRefreshFromButton();
			if(!shown)
			{
				shown = TryRefreshFromCategory();
			}

			go.SetActive(shown);

			// Reset runs even when the tooltip is hidden, so no text carries into the next
			// refresh.
			string s = _sb.ToStringAndReset();
			UIUtil.GetTextMesh(go, "Text").text = s;
		}

		private bool TryRefreshFromButton()
		{
			UpgradeContext ctx = context.GetComponent<UpgradeContext>();
			if (ctx == null || ctx.up == null)
			{
				return false;
			}

			// An active upgrade shows only its info; otherwise the tooltip adds the cash cost, the
			// favor cost and any unmet game-state requirements.
			bool active = Game.ctx.sim.consultants.IsUpgradeActive(ctx.up);
			if (active)
			{
				_sb.AppendLine(Loc.Get("cons.built.upgrade"));
				_sb.AppendLine();
				_sb.AppendLine(Game.ctx.sim.consultants.GetUpgradeInfo(ctx.up));
				return true;
			}

			_sb.AppendLine(Game.ctx.sim.consultants.GetUpgradeInfo(ctx.up));
			_sb.AppendLine();

			Money cost = (Money)ctx.up.cashcost.Evaluate();
			_sb.AppendLine(FeedbackUtil.MakeCostFeedbackString(cost));

			// The favor cost comes from the manager's next-upgrade cost rather than from this
			// upgrade, and it is passed negated to the feedback string.
			int favors = Game.ctx.sim.consultants.GetNextUpgradeCost();
			_sb.AppendLine(FeedbackUtil.MakeTokenCostFeedbackString(TokenType.Favors, -favors));

			if (FeedbackUtil.PopulateGameStateRequirements(ctx.up.reqs, _reqs, null))
			{
				_reqs.PopulateString(_sb, 1);
			}

			return true;
		}

		private bool TryRefreshFromCategory()
		{
			// The lookup goes through the hovered object's parent, so only a direct child of a
			// column finds a CategoryContext; any other object returns false and hides the
			// tooltip.
			CategoryContext ctx = context.transform.parent.gameObject.GetComponent<CategoryContext>();
			if (ctx == null || ctx.def == null)
			{
				return false;
			}

			_sb.AppendLine(Loc.Get(ctx.def.locdesc));
			_sb.AppendLine();

			bool office = Game.ctx.sim.consultants.IsConsultantOfficePlaced(ctx.def);
			if(office)
			{
				_sb.Append(Loc.Get("cons.built"));
			}
			else
			{
				FeedbackUtil.AppendRequirementsFeedback(_sb, ctx.def.reqs, true, null);
			}

			return true;
		}
	}
}
