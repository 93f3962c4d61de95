/*
 * Lets an object expose the KeyboardHandler for its keys.
 */
namespace Game.Services.Input {
    public interface IKeyboardHandler
    {
        KeyboardHandler GetKeyHandler();
    }
}
