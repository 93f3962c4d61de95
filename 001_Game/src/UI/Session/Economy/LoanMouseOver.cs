/*
 * Builds the tooltip text for a loan card from the LoanCardContext that LoansPopup attaches to
 * each card. When the economy already has an active loan with the card's id, the text shows the
 * total owed, original amount, payment and days left, plus a note if the loan cannot be fully
 * repaid. Otherwise it shows the loan's terms, plus a note when the loan cap is reached. Both
 * branches add requirement lines, and all text goes through one reused StringBuilder.
 */
namespace Game.UI.Session.Economy {
	using System.Text;

	using global::Game.UI.MouseOvers;
	using global::Game.Services;
	using global::Game.Services.Settings;
	using global::Game.Session.Sim;
	using global::Game.Util;

	using UnityEngine;
	using UnityEngine.UI;


	public class LoanMouseOver : BaseMouseOver {

		private StringBuilder _sb = new StringBuilder();

		public LoanMouseOver () {

		}

		protected override UnityEngine.GameObject CreateGameObject () {
			return UIUtil.MakeUIPrefab(UIPrefab.LoanMouseOver);
		}

		public override void OnDestroy () {
			// The builder is kept across refreshes, so it is emptied here to drop any text left
			// from the last build.
			this._sb.Length = 0;
			base.OnDestroy();
		}

		public override void RefreshGameObject () {
			// The hovered object is expected to be a card made by LoansPopup.MakeCard, which adds
			// this component and sets loandef.
			var ctx = this.context.GetComponent<LoansPopup.LoanCardContext>();
			LoanDefinition def = ctx.loandef;
			Money loan = new Money(def.loanamt.Evaluate());
			ActiveLoan activeloan = Game.ctx.sim.economy.FindActiveLoan(def.id);
			if (activeloan != null) {
				int payment = activeloan.paymentamt;
				int daysleft = activeloan.daysleft;
				Money totalamt = activeloan.TotalAmountOwed();
				this._sb.AppendLine(Loc.Get("loans.cardactivemo", "desc", Loc.Get(def.locmouseover), "total", Loc.Money(totalamt), "loan", Loc.Money(loan), "payment", Loc.Money(payment), "days", daysleft));
				// A blank line separates the description from the requirement lines, and each line
				// shows whether its requirement passes with no calling entity.
				FeedbackUtil.AppendRequirementsFeedback(this._sb, def.reqs, true, null);
				if (!activeloan.CanBeFullyRepaid()) {
					this._sb.AppendLine();
					this._sb.AppendLine(Loc.Get("loans.cannotrepay"));
				}
			} else {
				Money payment = new Money(def.paymentamt.Evaluate());
				int days = (int)def.days.Evaluate();
				this._sb.AppendLine(Loc.Get("loans.cardmo", "desc", Loc.Get(def.locmouseover), "loan", Loc.Money(loan), "payment", Loc.Money(payment),"days", days));
				FeedbackUtil.AppendRequirementsFeedback(this._sb, def.reqs, true, null);
				EconomyManager eman = Game.ctx.sim.economy;
				// The cap note appears only on cards for loans not yet taken, since it explains
				// why a new loan cannot be accepted.
				if (eman.IsAtLoanCap()) {
					this._sb.AppendLine();
					this._sb.AppendLine(Loc.Get("loans.atcap", "num", Game.ctx.sim.economy.GetLoanCap()));
				}
			}
			var text = UIUtil.GetTextMesh(go, "Text");
			// The whole text is written at once after both branches, so the builder must hold only
			// this refresh's content.
			text.text = this._sb.ToStringAndReset();
		}
	}
}
