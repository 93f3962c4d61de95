/*
 * Says which pointer button is involved and which phase of a pointer interaction is reported;
 * hovering is kept apart from the three touch phases.
 */
using Game.Services.Input;

namespace Game.Services.Input {
    public enum InputButton
    {
        None,
        Left,
        Right,
        Middle,
        Wheel
    }
    
    public enum InputPhase
    {
        None,
        HoverMoved,
        TouchBegan,
        TouchMoved,
        TouchEnded,
    }
}
