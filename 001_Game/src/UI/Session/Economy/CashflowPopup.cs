/*
 * Builds a text summary of today's ledger and keeps it current while the popup is open.
 * InitializeGameObject wires the buttons, subscribes to the player's cash changes and fills the
 * text once. Each cash change rebuilds the whole text through RefreshContents. ReleaseGameObject
 * drops that subscription and the button listeners, so a closed popup stops reacting to the
 * player's cash.
 */
namespace Game.UI.Session.Economy {
	using System.Text;
	using UnityEngine;

	using global::Game.Services;
	using global::Game.Session.Sim;
	using global::Game.UI.Popups;
	using global::Game.Util;


	/// <summary>
	/// Today's cashflow, opened from the HUD's money text: recurring and one-time revenues and
	/// expenses so far today, with the day's total; from here the rent and loans popups open.
	/// </summary>
	public class CashflowPopup : BasePopup {

		/// <summary>
		/// Reused across refreshes; RefreshContents relies on ToStringAndReset so that each rebuild
		/// starts from an empty builder.
		/// </summary>
		private StringBuilder _sb = new StringBuilder();

		protected override GameObject CreateAndAttachGameObject () {
			return UIUtil.MakeUIPrefab(UIPrefab.CashflowTodayPopup, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject () {
			UIUtil.GetButton(this._go, "Panel/Close Button").onClick.AddListener(Close);
			UIUtil.GetButton(this._go, "Panel/Rent Button").onClick.AddListener(OnRent);
			UIUtil.GetButton(this._go, "Panel/Loans Button").onClick.AddListener(OnLoans);
			UIUtil.GetTextMesh(this._go, "Panel/Title").text = Loc.Get("budget.title");
			UIUtil.GetTextMesh(this._go, "Panel/Rent Button/Text").text = Loc.Get("budget.rent.title");
			UIUtil.GetTextMesh(this._go, "Panel/Loans Button/Text").text = Loc.Get("loans.title");
			// Paired with the Remove in ReleaseGameObject; without it, cash changes would keep
			// refreshing a released popup.
			Game.ctx.sim.player.OnCashChange.Add(OnCashChange);
			this.RefreshContents();
		}

		protected override void ReleaseGameObject () {
			Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);
			UIUtil.GetButton(this._go, "Panel/Close Button").onClick.RemoveAllListeners();
			UIUtil.GetButton(this._go, "Panel/Rent Button").onClick.RemoveAllListeners();
			UIUtil.GetButton(this._go, "Panel/Loans Button").onClick.RemoveAllListeners();
		}

		private void OnCashChange (Money before, Money after) {
			this.RefreshContents();
		}

		public void RefreshContents () {
			DailyLedger today = Game.ctx.sim.player.history.today;
			// Four category lines, a blank separator, then the total. The total comes from
			// today.SumEntries() rather than from adding up the four lines above it.
			this.AppendLine("budget.recurrevs", today.SumRecurRevs());
			this.AppendLine("budget.recurexps", today.SumRecurExps());
			this.AppendLine("budget.otherrevs", today.SumOtherRevs());
			this.AppendLine("budget.otherexps", today.SumOtherExps());
			this._sb.AppendLine();
			this.AppendLine("budget.total", today.SumEntries());
			UIUtil.GetTextMesh(this._go, "Panel/Description").text = this._sb.ToStringAndReset();
		}

		private void AppendLine (string lockey, Money amount) {
			// Each line is a localized template whose "amt" parameter receives the formatted money
			// amount.
			this._sb.AppendLine(Loc.Get(lockey, "amt", Loc.Money(amount)));
		}

		private void OnRent () {
			// The rent popup is pushed onto the dialog service's popup stack, on top of this one.
			Game.serv.dialogs.AddPopup(new RentPopup());
		}

		private void OnLoans () {
			// The economy decides how the loans popup opens; this popup stays open.
			Game.ctx.sim.economy.ShowLoansPopup();
		}
	}
}
