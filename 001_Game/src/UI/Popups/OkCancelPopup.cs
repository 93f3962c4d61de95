/*
 * Shows a two-button confirmation popup. Show creates it with a message and optional callbacks and
 * registers it with the dialog service. Each button runs its callback, if there is one, and then
 * removes the popup through Hide, so the callback runs while the popup is still registered.
 * ReleaseGameObject strips the button listeners that InitializeGameObject added.
 */
using System;
using UnityEngine;
using Game.Services.Settings;
using Game.Services.Input;
using Game.Screens;
using Game.Util;

namespace Game.UI.Popups
{
    public class OkCancelPopup : BasePopup
    {
        protected string _message;
        protected Action _onok;
        protected Action _oncancel;

        public OkCancelPopup(string message, Action okCallback, Action cancelCallback) : base()
        {
            _message = message;
            _onok = okCallback;
            _oncancel = cancelCallback;
        }

        /// <summary>
        /// Both callbacks default to null; in that case the matching button only closes the popup.
        /// </summary>
        public static OkCancelPopup Show(string message, Action okCallback = null, Action cancelCallback = null)
        {
            var popup = new OkCancelPopup(message, okCallback, cancelCallback);
            Game.serv.dialogs.AddPopup(popup);
            return popup;
        }

        public static void Hide(BasePopup popup)
        {
            Game.serv.dialogs.RemovePopup(popup);
        }

        protected override GameObject CreateAndAttachGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.OKCancelPopup, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetButton(_go, "Panel/Ok Button").onClick.AddListener(OnOk);
            UIUtil.GetButton(_go, "Panel/Cancel Button").onClick.AddListener(OnCancel);
            UIUtil.GetTextMesh(_go, "Panel/Ok Button/Text").text = Services.Loc.Get("button.ok");
            UIUtil.GetTextMesh(_go, "Panel/Cancel Button/Text").text = Services.Loc.Get("button.cancel");
            UIUtil.GetTextMesh(_go, "Panel/Body").text = _message;
            UIUtil.ForceRectSizeHack(UIUtil.GetChild(_go, "Panel/Body"), 200, 10);
        }

        protected override void ReleaseGameObject()
        {
            UIUtil.GetButton(_go, "Panel/Cancel Button").onClick.RemoveAllListeners();
            UIUtil.GetButton(_go, "Panel/Ok Button").onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Drops the ok callback and the message before the base handling runs.
        /// </summary>
        public override void OnPopped()
        {
            _onok = null;
            _message = null;
            base.OnPopped();
        }

        protected void OnOk()
        {
            if (_onok != null)
                _onok();
            Hide(this);
        }

        /// <summary>
        /// The cancel callback runs before Hide, mirroring OnOk.
        /// </summary>
        protected void OnCancel()
        {
            if (_oncancel != null)
                _oncancel();
            Hide(this);
        }
    }
}
