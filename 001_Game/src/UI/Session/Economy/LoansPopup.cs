/*
 * Popup that shows one card per visible loan definition in a two-column scrolling grid.
 * InitializeGameObject builds the cards and registers LoanMouseOver as the card tooltip. It also
 * subscribes to loan, cash and token changes so that each change re-runs RefreshContents, which
 * recomputes every card's text, button state, icon and banner. ReleaseGameObject removes the same
 * subscriptions and the tooltip registration before dropping the economy reference. A card's
 * button repays an active loan after confirmation, or accepts an inactive one at once.
 */
namespace Game.UI.Session.Economy {
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	using global::Game.Services;
	using global::Game.Services.Settings;
	using global::Game.Session.Sim;
	using global::Game.UI.MouseOvers;
	using global::Game.UI.Popups;
	using global::Game.Util;


	public class LoansPopup : BasePopup {


		public LoansPopup () {

		}


		protected override UnityEngine.GameObject CreateAndAttachGameObject () {
			return UIUtil.MakeUIPrefab(UIPrefab.LoansPopup,
				UIUtil.FindCanvas(), 0, 0);
		}

		protected override void InitializeGameObject () {
			// The manager must be set first, because MakeContents reads the definitions from it
			// and every refresh queries it.
			this._manager = Game.ctx.sim.economy;
			Game.serv.mouseovers.Register(MouseOverType.LoansCard, new LoanMouseOver());
			var closeButton = UIUtil.GetButton(this._go, "Panel/Close Button");
			closeButton.onClick.AddListener(Close);
			var titleComp = UIUtil.GetTextMesh(this._go, "Panel/Title");
			titleComp.text = Loc.Get("loans.title");
			var descComp = UIUtil.GetTextMesh(this._go, "Panel/Description");
			descComp.text = Loc.Get("loans.description", "num", this._manager.GetLoanCap());
			GameObject contents = UIUtil.GetChild(this._go, "Panel/Scroll View/Contents");
			// Cards are created without text; the following refresh fills them, so removing it
			// would leave blank cards until the next change event.
			this.MakeContents(contents);
			this.RefreshContents();
			// These handlers use _manager and _go, so ReleaseGameObject removes all three before
			// it clears _manager.
			this._manager.OnLoanChange.Add(OnLoanChange);
			Game.ctx.sim.player.OnCashChange.Add(OnCashChange);
			Game.ctx.sim.player.OnTokenChange.Add(OnTokenChange);
		}

		protected override void ReleaseGameObject () {
			this._manager.OnLoanChange.Remove(OnLoanChange);
			Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);
			Game.ctx.sim.player.OnTokenChange.Remove(OnTokenChange);
			var closeButton = UIUtil.GetButton(this._go, "Panel/Close Button");
			closeButton.onClick.RemoveAllListeners();
			Game.serv.mouseovers.Unregister(MouseOverType.LoansCard);
			// Cleared only after the handlers are removed, so no event can reach a refresh with a
			// null manager.
			this._manager = null;
		}


		//====================
		// Events
		//====================

		private void OnCashChange (Money before, Money after) {
			this.RefreshContents();
		}

		private void OnTokenChange (TokenType type, int before, int after) {
			this.RefreshContents();
		}

		private void OnLoanChange (string id) {
			this.RefreshContents();
		}


		//====================
		// Methods - Structure
		//====================

		private GameObject MakeCard () {
			// Each card gets a LoanCardContext, which RefreshContents, OnCardClick and
			// LoanMouseOver later read to find its definition.
			GameObject card = UIUtil.MakeUIPrefab(UIPrefab.LoanCard);
			card.AddComponent<LoanCardContext>();
			UIUtil.AttachSFXToAllButtons(card);
			return card;
		}

		private void MakeContents (GameObject container) {
			var containTrans = container.transform;
			List<LoanDefinition> defs = this._manager.GetLoanDefinitions();
			int len = defs.Count;
			for (int i = 0; i < len; i++) {
				LoanDefinition def = defs[i];
				// Hidden definitions make no card, so a card's child position can differ from
				// ctx.index. For example, if definition 1 is hidden, definition 2 becomes child 1
				// but keeps index 2.
				if (!def.IsVisible()) {
					continue;
				}
				GameObject card = this.MakeCard();
				var ctx = card.GetComponent<LoanCardContext>();
				ctx.index = i;
				ctx.loandef = def;
				// The card holds a banner for each image index.
				UIUtil.GetChild(card, "Banners").transform.GetChild(def.imageindex);
				Button button = UIUtil.GetButton(card, "Accept Button");
				// The lambda captures this card, so each button reports its own card.
				button.onClick.AddListener(() => {
					this.OnCardClick(card);
				});
				// Passing false keeps the prefab's local layout instead of preserving its world
				// position, so the grid can place it.
				card.transform.SetParent(containTrans, false);
			}
			var scrollParent = containTrans.parent.gameObject;
			UIUtil.SetScrollRectElasticity(scrollParent);
			int lenx = 2;
			// Rows are rounded up for two columns: 5 cards give (5+1)/2 = 3 rows, and 4 cards give
			// 2.
			int leny = (containTrans.childCount + 1)/lenx;
			var grid = container.GetComponent<GridLayoutGroup>();
			// The content rect is sized to the full grid, for example 2 cell widths by 3 cell
			// heights for 5 cards, so the scroll view knows how far to scroll.
			UIUtil.ForceRectSizeHack(container, grid.cellSize.x * lenx, grid.cellSize.y * leny);
			UIUtil.ShowOrHideScrollbar(container,
				UIUtil.GetChild(scrollParent, "Scrollbar"), true);
		}

		private void RefreshContents () {
			var container = UIUtil.GetChild(this._go, "Panel/Scroll View/Contents");
			int len = container.transform.childCount;
			// Every child of the container is treated as a card carrying LoanCardContext.
			for (int i = 0; i < len; i++) {
				var card = container.transform.GetChild(i).gameObject;
				var ctx = card.GetComponent<LoanCardContext>();
				LoanDefinition def = ctx.loandef;
				Money loanamt = new Money(def.loanamt.Evaluate());
				int days = (int)def.days.Evaluate();
				Money paymentamt = new Money(def.paymentamt.Evaluate());
				bool loanactive = this._manager.IsLoanActive(def);
				bool loanavail = this._manager.IsLoanAvailable(def);
				bool loanvalid = false;
				string cardtext = null;
				string buttontext = null;
				if (loanactive) {
					ActiveLoan active = this._manager.FindActiveLoan(def.id);
					// For an active loan, the button is usable only as a repay button when the
					// loan can be fully repaid; otherwise it reads as accepted and is disabled.
					loanvalid = active.CanBeFullyRepaid();
					cardtext = Loc.Get("loans.cardactive", "payment", Loc.Money(active.paymentamt), "days", active.daysleft);
					buttontext = !loanvalid ? Loc.Get("loans.button.accepted") : Loc.Get("loans.button.repay");
				} else {
					// For an inactive loan, the button is usable exactly when the economy reports
					// the loan as available, and unavailable loan text is greyed.
					loanvalid = loanavail;
					cardtext = Loc.Get("loans.cardinfo", "loan", Loc.Money(loanamt), "payment", Loc.Money(paymentamt), "days", days);
					cardtext = !loanavail ? TextUtil.ColorifyTextMesh(cardtext, TextUtil.TEXT_DISABLED_COLOR) : cardtext;
					buttontext = !loanavail ? Loc.Get("loans.button.invalid") : Loc.Get("loans.button.accept");
				}
				var titleComp = UIUtil.GetTextMesh(card, "Title");
				titleComp.text = Loc.Get(def.locname);
				var descComp = UIUtil.GetTextMesh(card, "Description");
				descComp.text = cardtext;
				buttontext = !loanvalid ? TextUtil.ColorifyTextMesh(buttontext, TextUtil.TEXT_DISABLED_COLOR) : buttontext;
				var accButton = UIUtil.GetButton(card, "Accept Button");
				accButton.interactable = loanvalid;
				var accComp = UIUtil.GetTextMesh(card, "Accept Button/Text");
				accComp.text = buttontext;
				var iconComp = UIUtil.GetTextMesh(card, "Icon");
				// The icon shows a check for an active loan, a lock for an unavailable one, and
				// nothing for an available one.
				iconComp.text = !loanactive ? (loanavail ? string.Empty : Loc.Get("ui.icon.lock")) : Loc.Get("ui.icon.check");
				var bannarr = UIUtil.GetChild(card, "Banners");
				UIUtil.WalkChildren(bannarr,
					(btr) => {
						btr.gameObject.SetActive(false);
					}, false);
				// Every banner is hidden first, then one is shown with the image index clamped to
				// the banners that exist. For example, index 7 with 3 banners shows banner 2, and
				// a negative index shows banner 0.
				int bannindex = MathUtil.Clamp(def.imageindex, 0, bannarr.transform.childCount-1);
				var banner = bannarr.transform.GetChild(bannindex).gameObject;
				banner.SetActive(true);
			}
		}


		//====================
		// Events
		//====================

		private void OnCardClick (GameObject card) {
			LoanCardContext ctx = card.GetComponent<LoanCardContext>();
			ActiveLoan active = this._manager.FindActiveLoan(ctx.loandef.id);
			// Repayment happens only in the confirm callback, so cancelling leaves the loan
			// untouched. The popup text shows the total owed at the time of the click.
			if (active != null) {
				Money owed = active.TotalAmountOwed();
				OkCancelPopup.Show(Loc.Get("loans.repaypopup", "amt", Loc.Money(owed)), () => {
					this._manager.FullyRepayLoan(ctx.loandef.id);
					this.RefreshContents();
				});
			} else {
				Game.ctx.sim.economy.AcceptLoan(ctx.loandef.id);
				// The open tooltip was built before acceptance, so it is dismissed rather than
				// left showing the terms of a loan that is now active.
				Game.serv.mouseovers.OnMouseOut(MouseOverType.LoansCard);
				this.RefreshContents();
			}
		}


		//====================
		// Data
		//====================

		private EconomyManager _manager;



		//====================
		// Detail
		//====================

		public class LoanCardContext : MonoBehaviour {
			/// <summary>
			/// Position of the definition in the manager's full list, not the card's child
			/// position.
			/// </summary>
			public int index;
			public LoanDefinition loandef;
		}
	}
}
