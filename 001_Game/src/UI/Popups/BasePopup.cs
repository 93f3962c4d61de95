/*
 * Base for popups on the dialog stack. OnPushed builds, initializes and hides the GameObject once;
 * OnActivated and OnDeactivated show and hide it; OnPopped releases and destroys it. Subclasses
 * supply the creation, setup and release steps. A popup built to pause stops the game clock while
 * active, but only when the game context exists and is initialized.
 */
using Game.Services;
using Game.Util;
using MideTra.Collections;
using Steamworks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.UI.Popups
{
	// Handles pushpop logic so can easily create new childs. For most full UIs, stick them on the base popup stack
	public abstract class BasePopup : ISmartStackElement
	{
		protected bool _pauses;
		bool _pushed;
		bool _popped;

		protected GameObject _go;
		internal GameObject go { get { return _go; } }
		protected abstract GameObject CreateAndAttachGameObject();
		protected abstract void InitializeGameObject();
		protected abstract void ReleaseGameObject();

		public BasePopup() : this(true) {
		}

		public BasePopup(bool pauses) {
			_pauses = pauses;
		}

		protected virtual GameObject DestroyGameObject() {
			// Detaching first removes the object from the hierarchy at once, because
			// Object.Destroy takes effect only at the end of the frame. Returning null lets
			// OnPopped clear _go.
			_go.transform.SetParent(null);
			Object.Destroy(_go);
			return null;
		}

		public bool showing {
			// True only between push and pop; activation and deactivation do not change it.
			get { return _pushed && !_popped; }
		}

		public virtual void OnPushed(object stack) {
			_pushed = true;
			_go = CreateAndAttachGameObject();

			UIUtil.AttachSFXToAllButtons(_go);
			InitializeGameObject();

			_go.SetActive(false);
		}

		public virtual void OnActivated() {
			if (_pauses && Game.ctx != null && Game.ctx.Initialized) {
				Game.ctx.clock.Pause(this);
			}

			_go.SetActive(true);

			// Enabling the canvas so that the text doesn't blur while moving
			UIUtil.FindCanvas().GetComponent<Canvas>().pixelPerfect = true;
		}

		public virtual void OnDeactivated() {
			UIUtil.ForceHideAllDropdowns(_go);
			UIUtil.FindCanvas().GetComponent<Canvas>().pixelPerfect = false;
			_go.SetActive(false);

			if (_pauses && Game.ctx != null && Game.ctx.Initialized) {
				Game.ctx.clock.Unpause(this);
			}
		}

		public virtual void OnPopped() {
			_popped = true;
			ReleaseGameObject();
			_go = DestroyGameObject();
		}

		public virtual void Close() {
			Game.serv.dialogs.RemovePopup(this);
		}
	}
}
