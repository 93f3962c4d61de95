/*
 * The dialogs on screen. Popups form a stack: the top one is active and the others wait hidden
 * below it. Dialogs (menus, HUD panels) are shown and hidden independently of the stack.
 */
using System.Collections.Generic;
using Game.UI;
using Game.UI.Popups;
using MideTra.Collections;
using MideTra.Services;

namespace Game.Services
{
    public class DialogService : IService
    {
        private readonly SmartStack<BasePopup> _popups = new SmartStack<BasePopup>();
        private readonly List<BaseDialog> _dialogs = new List<BaseDialog>();

        /// <summary>The active popup, or null; it may be removed at any time.</summary>
        public BasePopup TopPopupUnsafe { get { return _popups.Peek(); } }

        public void Initialize()
        {
        }

        public void Release()
        {
            _popups.Clear();
            while (_dialogs.Count > 0) {
                HideDialog(_dialogs[_dialogs.Count - 1]);
            }
        }

        public void AddPopup(BasePopup popup)
        {
            _popups.Push(popup);
        }

        public T AddPopup<T>() where T : BasePopup, new()
        {
            T popup = new T();
            AddPopup(popup);
            return popup;
        }

        /// <summary>Removes the popup wherever it is in the stack; one not on it is ignored.</summary>
        public void RemovePopup(BasePopup popup)
        {
            _popups.Remove(popup);
        }

        public void RemoveTopPopup()
        {
            _popups.Pop();
        }

        public void ShowDialog(BaseDialog dialog)
        {
            dialog.OnShow();
            _dialogs.Add(dialog);
        }

        public void HideDialog(BaseDialog dialog)
        {
            _dialogs.Remove(dialog);
            dialog.OnHide();
        }
    }
}
