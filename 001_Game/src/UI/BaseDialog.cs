using UnityEngine;

using Assets.Code.Music;
using Game.Util;

namespace Game.UI {
public abstract class BaseDialog {
    /// <summary>
    /// Color32 channels run 0 to 255 and are converted into a Color.
    /// </summary>
    public static readonly Color NewButtonColor = new Color32(255, 180, 40, 255);

    public bool showing { get; protected set; }
    protected GameObject _go;
    protected bool _silent;

    public BaseDialog(bool silent = false) {
        _silent = silent;
    }

    /// Called by Show(), onwards towards rendering ownage.
    public virtual void OnShow() {
        // The GameObject must exist before button sounds are attached, so this order matters.
        _go = CreateGameObject();
        UIUtil.AttachSFXToAllButtons(_go);
        Game.serv.audio.PlayUISFX(GetDialogSound(open:true));
        InitializeGameObject();
        // showing is set last, so it stays false if any earlier step throws.
        showing = true;
    }

    /// Called by Hide(), just before destruction.
    public virtual void OnHide() {
        // Cleared first, so a Hide that arrives during teardown is ignored.
        showing = false;
        Game.serv.audio.PlayUISFX(GetDialogSound(open: false));
        // Release runs while _go is still alive; DestroyGameObject then detaches it, destroys it
        // and returns null.
        ReleaseGameObject();
        _go = DestroyGameObject();
    }

    protected virtual GameObject DestroyGameObject() {
        // Detaching first takes the object out of the parent's hierarchy at once, since Destroy
        // only takes effect later in the frame.
        _go.transform.SetParent(null);
        GameObject.Destroy(_go);
        return null;
    }

    /// Called when added to the system, before ANY game objects are created/destroyed.
    internal virtual void Initialize() {}
    /// Called when removed from the system, after ALL game objects are destroyed/created.
    internal virtual void Release() {}

    /// Subclasses must implement these methods to handle game objects.
    protected abstract GameObject CreateGameObject();
    protected abstract void InitializeGameObject();
    protected abstract void ReleaseGameObject();

    protected virtual UIEffectType GetDialogSound(bool open) {
        // A silent dialog plays the Nothing effect for both open and close.
        return _silent ? UIEffectType.None : (open ? UIEffectType.DialogOpen : UIEffectType.DialogClose);
    }

    /// Main point of entry, invokes this dialog show via the DialogsSystem.
    public void Show() {
        // Showing twice is ignored; the dialog system is expected to call OnShow.
        if (!this.showing) {
            Game.serv.dialogs.ShowDialog(this);
        }
    }

    /// Main point of exit, invokes this dialog hide via the DialogsSystem.
    public void Hide() {
        // Hiding a dialog that is not shown does nothing.
        if (this.showing) {
            Game.serv.dialogs.HideDialog(this);
        }
    }

    /// Main point of entry/exit, invokes this dialog show/hide via the DialogsSystem.
    public void Toggle() {
        if (this.showing) {
            this.Hide();
        } else {
            this.Show();
        }
    }
}

}
