/*
 * A HUD dialog that reports whether it can be canceled and carries out the cancel.
 */
namespace Game.UI {
    public interface ICancelableHudDialog
    {
        bool CanCancel();
        void OnCancel();
    }
}
