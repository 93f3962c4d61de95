/*
 * Single loading popup that shows one quote, chosen with a generator seeded from the current time,
 * and a title line with the load progress. Callers open it with MakeAndShow, send updates through
 * UpdateProgress on the static instance, and close it with HideAndDestroy. A repeated open or
 * close is logged and ignored.
 */
using System;
using Game.Services;
using Game.Util;
using MideTra.Math;
using UnityEngine;

namespace Game.UI.Popups
{
	public class LoadingPopup : BasePopup
	{
		/// <summary>
		/// Passing false means this popup never pauses the game clock while it is active.
		/// </summary>
		public LoadingPopup() : base(false) {
		}

		public static LoadingPopup instance { get; private set; }
		/// <summary>
		/// Tracks only whether the static instance exists, not the popup's state on the stack.
		/// </summary>
		public static bool showing { get { return instance != null; } }

		public float progress { get; private set; }

		public static void MakeAndShow() {
			if (instance != null) {
				// This is safe to ignore
				Logger.Warning("Failed to show loading popup, it already exists");
				return;
			}

			instance = new LoadingPopup();
			Game.serv.dialogs.AddPopup(instance);
		}

		public static void HideAndDestroy() {
			if (instance == null) {
				// This is safe to ignore
				Logger.Warning("Failed to hide loading popup, it already exists");
				return;
			}

			Game.serv.dialogs.RemovePopup(instance);
			instance = null;
		}

		protected override GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.LoadingPopup, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject() {
			IRandom rand = new NonRandomMock();
			rand.Init(DateTime.Now);
			UIUtil.GetTextMesh(_go, "Panel/Body").text = Loc.Get("hud.loadingquotes", rand);
			// Sets progress to zero so the title has a percentage from the first frame.
			UpdateProgress(0, null);

			MenuBackgroundUtil.ShowBackgroundImage(UIUtil.GetChild(_go, "BG Panel"), true);
			UIUtil.ForceRebuildTextLayoutImmediate(UIUtil.GetChild(_go, "Panel"));
		}

		protected override void ReleaseGameObject() {
			// pass
		}

		public void UpdateProgress(float progress, string message = null) {
			this.progress = progress;
			// With no message, the title falls back to the localized loading text built from
			// Loc.Percentage of the stored progress.
			if (message == null) {
				message = Loc.Get("hud.loading", "percent", Loc.Percentage(progress));
			}
			UIUtil.GetTextMesh(_go, "Panel/Title").text = message;
		}
	}
}
