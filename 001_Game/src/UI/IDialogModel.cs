/*
 * Marks the model that a dialog controller or view is built around.
 */
namespace Game.UI {
    public interface IDialogModel {
    }
}
