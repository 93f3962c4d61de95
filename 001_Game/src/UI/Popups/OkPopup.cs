/*
 * Shows a single-button notice popup. Show creates it with a message and an optional callback and
 * registers it with the dialog service. Pressing Ok runs the callback, if there is one, and then
 * removes the popup through Hide. ReleaseGameObject removes the listener that InitializeGameObject
 * added.
 */
using System;
using UnityEngine;
using Game.Services.Settings;
using Game.Services.Input;
using Game.Screens;
using Game.Util;

namespace Game.UI.Popups
{
	public class OkPopup : BasePopup
	{
		protected string _message;
		protected Action _onok;

		public OkPopup(string message, Action okCallback) : base()
		{
			_message = message;
			_onok = okCallback;
		}

		public static OkPopup Show(string message, Action okCallback = null)
		{
			var popup = new OkPopup(message, okCallback);
			Game.serv.dialogs.AddPopup(popup);
			return popup;
		}

		public static void Hide(BasePopup popup)
		{
			Game.serv.dialogs.RemovePopup(popup);
		}

		protected override GameObject CreateAndAttachGameObject()
		{
			return UIUtil.MakeUIPrefab(UIPrefab.OKPopup, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject()
		{
			UIUtil.GetButton(_go, "Panel/Ok Button").onClick.AddListener(OnOk);
			UIUtil.GetTextMesh(_go, "Panel/Ok Button/Text").text = Services.Loc.Get("button.ok");
			UIUtil.GetTextMesh(_go, "Panel/Body").text = _message;
			UIUtil.ForceRectSizeHack(UIUtil.GetChild(_go, "Panel/Body"), 200, 10);
		}

		protected override void ReleaseGameObject()
		{
			UIUtil.GetButton(_go, "Panel/Ok Button").onClick.RemoveAllListeners();
		}

		public override void OnPopped()
		{
			_onok = null;
			_message = null;
			base.OnPopped();
		}

		/// <summary>
		/// Reads the button from _go, so it needs the popup's game object to exist. A null label
		/// keeps the current text, e.g. (false, "Wait") disables the button and shows "Wait".
		/// </summary>
		public void SetOkButtonInteractable(bool interactable, string newlabel = null)
		{
			UIUtil.GetButton(_go, "Panel/Ok Button").interactable = interactable;
			if(newlabel != null)
				UIUtil.GetTextMesh(_go, "Panel/Ok Button/Text").text = newlabel;
		}

		protected void OnOk()
		{
			if(_onok != null)
				_onok();
			Hide(this);
		}
	}
}
