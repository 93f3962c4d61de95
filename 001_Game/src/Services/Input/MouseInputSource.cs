/*
 * Turns mouse state into game input at the cursor position. The left button becomes touch-style
 * begin, move and end events; Ctrl+left and right-click become cancel; pointer motion becomes
 * hover; and the scroll wheel becomes zoom. _mouseDown carries the pressed state between frames,
 * so each press yields one begin, moves while held and one end.
 */
using UnityEngine;

namespace Game.Services.Input
{
    class MouseInputSource : InputSource
    {
        public string MouseScrollWheelName = "Mouse ScrollWheel";
        
        private bool _mouseDown;
        
        
        public override bool Update()
        {
            if (!UnityEngine.Input.mousePresent)
                return false;
            
            bool didEvent = false;

            Vector2 mousePosition = UnityEngine.Input.mousePosition;

            bool fakeDown = UnityEngine.Input.GetMouseButton(0);
            bool fakeDownBegin = UnityEngine.Input.GetMouseButtonDown(0);
            bool fakeUp = UnityEngine.Input.GetMouseButtonUp(0);
            bool nextfake = UnityEngine.Input.GetMouseButtonDown(1);
            
            // Ctrl + left mouse button => behaves like right mouse button
            bool emulateNext = UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl);
            
            // With Ctrl held, the left button reads as up, and cancel fires only on the frame
            // the button is pressed.
            if (fakeDown)
            {
                if (emulateNext)
                {
                    // "right mouse" equivalent - nullify "left mouse"
                    fakeDown = false;
                    nextfake = nextfake || fakeDownBegin;
                    fakeDownBegin = false;
                }
            }
            
            // This also ends a press when Ctrl is pressed mid-drag, because fakeDown was just
            // cleared. For example, press, hold and release gives TouchBegan, then TouchMoved,
            // then TouchEnded plus HoverMoved on the release frame.
            if ((fakeUp && _mouseDown) || (!fakeDown && _mouseDown))
            {
                _service.OnInput(mousePosition, InputPhase.TouchEnded);
                _mouseDown = false;
                didEvent = true;
            }
            if (fakeDown && _mouseDown)
            {
                _service.OnInput(mousePosition, InputPhase.TouchMoved);
                didEvent = true;
            }
            // Checked after the move test, so the press frame sends only TouchBegan and moves
            // start on the next frame.
            if (fakeDownBegin && !_mouseDown)
            {
                _service.OnInput(mousePosition, InputPhase.TouchBegan);
                _mouseDown = true;
                didEvent = true;
            }
            if (!fakeDown)
            {
                // Hover is sent on every frame the button is up, but it does not set didEvent.
                _service.OnInput(mousePosition, InputPhase.HoverMoved);
            }
            if (nextfake)
            {
                _service.OnCancel();
                didEvent = true;
            }

            // Unhandled Scroll wheel event
            float scrollWheel = UnityEngine.Input.GetAxis(MouseScrollWheelName);
            if (scrollWheel != 0)
            {
                _service.OnZoom(mousePosition, scrollWheel, true);
                didEvent = true;
            }

            return didEvent;
        }
    }
}
