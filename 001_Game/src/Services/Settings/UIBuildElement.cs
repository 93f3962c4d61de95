/*
 * Kinds of build-ribbon elements and their click actions; each enum defaults to its first member.
 */
namespace Game.Services.Settings {
    public enum UIBuildElementAction
    {
        Subribbon, Callback, PlaceTemplate
    }

    public enum UIBuildElementType
    {
        Separator, Button, ButtonPreview, Text
    }
}
