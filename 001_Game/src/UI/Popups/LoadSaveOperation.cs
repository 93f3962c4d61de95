/*
 * Whether the load/save popup loads or saves.
 */
namespace Game.UI.Popups {
    public enum LoadSaveOperation
    {
        Load,
        Save
    }
}
