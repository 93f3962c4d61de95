/*
 * Receives input while it is the active handler. Activation and deactivation calls mark the start
 * and end of its use, and the touch, zoom, pan and cancel calls each return a bool.
 */
using UnityEngine;

namespace Game.Services.Input {
	/// <summary>
	/// Zoom takes a nullable position, so a zoom can come without a screen point. Pan takes a delta
	/// rather than a position.
	/// </summary>
	public interface IInputHandler
	{
        // Called when this handler is activated.
        void OnHandlerActivated();

        // Called to inform the handler that it is no longer invoked.
        void OnHandlerDeactivated();

        // Called when the touch phase has been applied.
        bool OnTouch(Vector2 pos, InputPhase phase);

        // Called when zoom input was detected and will be tweened if
        // tween is set to true.
        bool OnZoom(Vector2? pos, float zoom, bool tween);

        // Called when pan was detected and will be tweened if tween is
        // set to true.
        bool OnPan(Vector2 delta, bool tween);

        // Called when the user requested to cancel something. If true
        // then the event is considered handled.
        bool OnCancel();
    }
}
