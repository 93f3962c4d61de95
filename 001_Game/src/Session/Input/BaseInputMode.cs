/*
 * Turns raw pointer phases into mouse-style hooks (down, move, up, drag start, drag move, drag
 * end) for the input modes derived from it. It also pans and zooms the camera and manages the
 * placement mouseover message. OnTouch tracks the press and drag state: a press becomes a drag
 * only once the pointer has moved past a threshold that OnHandlerActivated computes, so activation
 * must happen before touches arrive. _lastPos is updated after every handled touch and is the
 * reference point for move deltas and for the mouseover's position.
 */
using Game.Services.Input;
using Game.UI.Session;
using Game.Util;
using UnityEngine;

namespace Game.Session.Input {
    public class BaseInputMode : IInputHandler {
        protected bool _isDown = false;
        protected bool _isDragging = false;
        protected Vector2 _lastPos = default(Vector2);
        protected Vector2 _lastDown = default(Vector2);
        /// <summary>
        /// Distance in pixels a pressed pointer must travel from _lastDown before a drag starts. It
        /// is 0 until OnHandlerActivated runs, and with 0 any movement starts a drag.
        /// </summary>
        private float _dragThresholdPx;

        private readonly float MinMovementMouse = 3.0f;
        private readonly float MinMovementMobileInches = 0.05f;
        private readonly float ZoomMultiplier = 0.5f;

        /// <summary>
        /// World position a tweened pan is heading for, so quick successive tweened pans add up
        /// instead of each starting from the camera's current position; cleared by presses, drag
        /// starts and untweened pans.
        /// </summary>
        private Vector2? _panTarget;

        public BaseInputMode() {
        }

        public virtual void OnHandlerActivated() {
            // On mobile the threshold is physical: 0.05 inches at 320 dpi is 16 px. Mouse input
            // uses a fixed 3 px.
            _dragThresholdPx = Game.settings.isMobile ? (MinMovementMobileInches * Game.serv.input.dpi) : MinMovementMouse;
        }

        public virtual void OnHandlerDeactivated() {
        }

        protected virtual void DoMouseDown(Vector2 pos) {
            _panTarget = null;
        }

        protected virtual void DoMouseMove(Vector2 pos, Vector2 lastpos) {
        }

        protected virtual void DoMouseUp(Vector2 pos, bool wasDragging) {
        }

        protected virtual void DoDragStart(Vector2 pos) {
            _panTarget = null;
        }

        protected virtual void DoDragEnd(Vector2 pos) {
        }

        protected virtual void DoDragMove(Vector2 pos, Vector2 lastpos) {
        }
        
        #region IInputHandler

        public virtual bool OnPan(Vector2 delta, bool tween) {
            // Screen-pixel delta is converted to world units and subtracted below, so the camera
            // moves opposite to the pointer.
            var deltaWorld = delta * Game.serv.camera.ratioWorldUnitsPerPixel;
            var position = Game.serv.camera.GetPosition();
            if (tween) {
                if (!_panTarget.HasValue) {
                    _panTarget = position;
                }
                _panTarget = _panTarget.Value - deltaWorld;
                float distance = Vector2.Distance(position, (Vector2)_panTarget);
                // The tween lasts one second per 150 world units still to travel; for example, 300
                // units away takes 2 seconds.
                float duration = distance / 150.0f;
                Game.serv.camera.SetPosition(_panTarget.Value, true, duration);
            } else {
                _panTarget = null;
                Vector2 newpos = position - deltaWorld;
                Game.serv.camera.SetPosition(newpos, false, 1);
            }
            return true;
        }

        public virtual bool OnZoom(Vector2? pos, float zoomfactor, bool tween) {
            if (UIUtil.IsInputOverUI) {
                return false;
            }
            float zoom = Game.serv.camera.GetZoom();
            // The factor only sets the step size and its sign sets the direction: zoomfactor 0.2
            // or -0.2 gives a step of 1.1, which divides or multiplies the current zoom. For
            // example, zoom 2 becomes about 1.818 for 0.2 and 2.2 for -0.2.
            float zoomDelta = 1 + Mathf.Abs(zoomfactor * ZoomMultiplier);
            if (zoomfactor < 0) {
                zoom *= zoomDelta;
            } else {
                zoom /= zoomDelta;
            }
            // Clearing _isDown stops later TouchMoved events in the same gesture from turning into
            // a drag.
            _isDown = false;
            Game.serv.camera.SetZoom(zoom, tween);
            return true;
        }

        public virtual bool OnTouch(Vector2 pos, InputPhase phase) {
            // Input over UI returns false before any hook runs and before _lastPos is updated.
            if (UIUtil.IsInputOverUI) {
                return false;
            }
            switch (phase) {
                case InputPhase.HoverMoved:
                    DoMouseMove(pos, _lastPos);
                    break;

                case InputPhase.TouchBegan:
                    DoMouseDown(pos);
                    // The move hook runs before _isDown is set, so it still sees the state from
                    // before this press.
                    DoMouseMove(pos, _lastPos);
                    _isDown = true;
                    _isDragging = false;
                    _lastDown = pos;
                    break;

                case InputPhase.TouchMoved:
                    if (_isDown) {
                        if (!_isDragging) {
                            float distance = Vector2.Distance(pos, _lastDown);
                            // Strictly greater: moving exactly the threshold distance is still
                            // treated as a click.
                            if (distance > _dragThresholdPx) {
                                DoDragStart(pos);
                                _isDragging = true;
                            }
                        }
                        if (_isDragging) {
                            DoDragMove(pos, _lastPos);
                        }
                    }
                    break;

                case InputPhase.TouchEnded:
                    DoMouseMove(pos, _lastPos);
                    if (_isDragging) {
                        DoDragEnd(pos);
                    }
                    // wasDragging tells DoMouseUp whether this release ended a drag or a click,
                    // and it is passed before the flags are reset.
                    DoMouseUp(pos, _isDragging);
                    _isDragging = false;
                    _isDown = false;
                    _lastDown = new Vector2(0, 0);
                    break;
            }
            // Updated after every handled phase, so the next event's lastpos is this event's
            // position.
            _lastPos = pos;
            return true;
        }

        public virtual bool OnCancel() {
            // The base mode does not handle cancel; overrides return true when they do.
            return false;
        }

        #endregion


        #region Mouseover

        /// <summary>
        /// Set by TryShowMouseover; while it is true, further show requests are ignored until
        /// something clears it.
        /// </summary>
        protected bool _mouseoverStarted;
        protected Vector2 _mouseoverLastPos;

        protected void MaybeHideMouseover() {
            HUDPlacementMouseover mouseover = Game.ctx.hud.placementmo;
            if (mouseover == null || !mouseover.showing) {
                return;
            }
            // The message is hidden once the pointer has moved at least 5 px from where it was
            // shown.
            if (Vector2.Distance(_mouseoverLastPos, _lastPos) >= 5) {
                HideMouseover();
            }
        }

        protected void HideMouseover() {
            HUDPlacementMouseover mouseover = Game.ctx.hud.placementmo;
            if (mouseover == null || !mouseover.showing) {
                return;
            }
            mouseover.Hide();
        }

        protected void TryShowMouseover(string message, float yoffset = -20) {
            HUDPlacementMouseover mouseover = Game.ctx.hud.placementmo;
            // A message is shown only if none has been started yet, a HUD mouseover exists and it
            // is not already visible.
            if (_mouseoverStarted || mouseover == null || mouseover.showing) {
                return;
            }
            _mouseoverStarted = true;
            _mouseoverLastPos = _lastPos;
            var p = _lastPos;
            // The message is drawn at the last pointer position shifted by yoffset on y, which is
            // -20 px by default.
            p.y += yoffset;
            mouseover.ShowMessage(message, p);
        }

        #endregion
    }
}
