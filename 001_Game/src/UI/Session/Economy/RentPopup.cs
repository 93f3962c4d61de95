/*
 * Popup with four sliders that edit the rent multipliers for offices, restaurants, retail and
 * apartments, plus a line naming the current economy state. Each slider is found by its child
 * position under Panel/Sliders. Its value maps half the multiplier onto the slider's range, and
 * every change is written back through the multipliers value returned by the economy.
 * ReleaseGameObject removes the value listeners from every slider child before clearing the cached
 * transform.
 */
namespace Game.UI.Session.Economy {
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	using global::Game.Session;
	using global::Game.Session.Board;
	using global::Game.Services;
	using global::Game.Services.Settings;
	using global::Game.Session.Sim;
	using global::Game.Systems;
	using global::Game.UI.MouseOvers;
	using global::Game.UI.Popups;
	using global::Game.Util;


	public class RentPopup : BasePopup {

		/// <summary>
		/// Set in InitializeGameObject before any slider is set up, and cleared in
		/// ReleaseGameObject.
		/// </summary>
		private Transform _sliders;


		public RentPopup () {

		}


		protected override UnityEngine.GameObject CreateAndAttachGameObject () {
			return UIUtil.MakeUIPrefab(UIPrefab.RentPopup,
				UIUtil.FindCanvas(), 0, 0);
		}

		protected override void InitializeGameObject () {
			var closeButton = UIUtil.GetButton(this._go, "Panel/Close Button");
			closeButton.onClick.AddListener(Close);

			this._sliders = UIUtil.GetChild(this._go, "Panel/Sliders").transform;

			var titleComp = UIUtil.GetTextMesh(this._go, "Panel/Title");
			titleComp.text = Loc.Get("budget.rent.title");
			var descComp = UIUtil.GetTextMesh(this._go, "Panel/Description");
			descComp.text = Loc.Get("budget.rent.description");

			// Each slider listener captures this value and calls Set on it, so slider moves change
			// the multipliers directly, with no separate apply step.
			RentMultipliers multipliers = Game.ctx.sim.economy.GetRentMultipliersUnsafe();

			// The first argument is the child index under Panel/Sliders, so the prefab's slider
			// order must match these four types.
			this.InitSlider(0, multipliers, RentMultipliers.Type.Offices, "budget.rent.offices");
			this.InitSlider(1, multipliers, RentMultipliers.Type.Restaurants, "budget.rent.rest");
			this.InitSlider(2, multipliers, RentMultipliers.Type.Retail, "budget.rent.retail");
			this.InitSlider(3, multipliers, RentMultipliers.Type.Apartments, "budget.rent.apts");
			
			this.RefreshContents();
		}

		protected override void ReleaseGameObject () {
			// Listeners are removed from every child, including any beyond the four set up above.
			foreach (Transform tr in this._sliders) {
				this.ReleaseSlider(tr.gameObject);
			}
			this._sliders = null;
			var closeButton = UIUtil.GetButton(this._go, "Panel/Close Button");
			closeButton.onClick.RemoveAllListeners();
		}

		public void RefreshContents () {
			this.UpdateBudgetDescription();
		}


		//====================
		// Methods
		//====================

		private void UpdateBudgetDescription () {
			string econame = Loc.Get("econ.name.header", "info", Game.ctx.sim.economy.GetEconStateName());
			var econComp = UIUtil.GetTextMesh(this._go, "Panel/Economy Text");
			econComp.text = econame;
		}

		private void InitSlider (int index, RentMultipliers multipliers, RentMultipliers.Type type, string lockey) {
			GameObject slider = this._sliders.GetChild(index).gameObject;
			Slider slidercomp = UIUtil.GetChild(slider, "Slider").GetComponent<Slider>();

			var textcomp1 = UIUtil.GetTextMesh(slider, "Text Left");
			textcomp1.text = Loc.Get(lockey);

			// The multiplier is halved before being placed between minValue and maxValue, and the
			// listener doubles the uninterpolated value, so the two mappings mirror each other and
			// the full slider spans multipliers from 0 to 2.
			slidercomp.value = MathUtil.Interpolate(multipliers.Get(type)/2, slidercomp.minValue, slidercomp.maxValue);
			var textcomp2 = UIUtil.GetTextMesh(slider, "Text Right");
			textcomp2.text = Loc.Percentage(multipliers.Get(type));
			slidercomp.onValueChanged.AddListener((float sliderval) => {
				float value = 2 * MathUtil.Uninterpolate(sliderval, slidercomp.minValue, slidercomp.maxValue);
				// Values within 0.02 of 1 snap to exactly 1, so 0.99 or 1.015 become 1; this makes
				// the neutral rate reachable by dragging.
				if (Math.Abs(value - 1f) < 0.02) {
					value = 1f;
				}
				textcomp2.text = Loc.Percentage(value);
				multipliers.Set(type, value);
			});
		}

		private void ReleaseSlider (GameObject slider) {
			UIUtil.GetChild(slider, "Slider").GetComponent<Slider>().onValueChanged.RemoveAllListeners();
		}
	}
}
