/*
 * Tutorial step that moves the camera to a grid position and zoom over a given number of seconds.
 * Only values that differ from the camera's current ones by more than 0.01 are animated, and a
 * combined tween is used when both change. A blocking step stays active until that many real
 * seconds have passed, measured with realtimeSinceStartup.
 */
using System;
using Game.Services;
using Game.Session.Board;
using MideTra.AI;
using UnityEngine;

namespace Game.AI.Actions.Tutorial {
    /// Pan and zoom the camera to a position
    public class TutPanCamera : GameAction {
        /// Target GridPos
        public GridPosF pos = new GridPosF();

        /// Target zoom
        public float zoom = CameraService.INITIAL_ZOOM;

        /// Animation seconds
        public float seconds = 1;

        public bool blocking = false;

        /// Used for blocking
        private float _startTimeReal;

        /// @copydoc
        /// MideTra::AI::Action::Clone
        public override GameAction Clone() {
            var clone = new TutPanCamera();
            clone.pos = this.pos;
            clone.zoom = this.zoom;
            clone.seconds = this.seconds;
            clone.blocking = this.blocking;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();
            _startTimeReal = Time.realtimeSinceStartup;
            Vector2 worldpos = (Vector2)pos.ToWorldPos();

            var currpos = Game.serv.camera.GetPosition();
            var pos_diff = Vector2.Distance(worldpos, currpos) > 0.01f;
            var zoom_diff = Math.Abs(zoom - Game.serv.camera.GetZoom()) > 0.01f;
            
            
            if (pos_diff && zoom_diff){
                Game.serv.camera.TutorialTweenPositionAndZoom(worldpos, zoom, seconds);
            }
            else if (pos_diff) {
                Game.serv.camera.SetPosition(worldpos, seconds > 0, seconds);
            }
            else if (zoom_diff) {
                Game.serv.camera.SetZoom(zoom, seconds > 0, seconds);
            }

            // A step with nothing to change ends at once even when blocking, since no animation
            // was started.
            if (!blocking || (!pos_diff && !zoom_diff))
                Stop(true);
        }

        internal override void OnUpdate() {
            base.OnUpdate();

            // For example, a start at 12.0 with seconds 1 ends on the first update at or after
            // 13.0.
            float endtime = _startTimeReal + seconds;
            if (blocking && Time.realtimeSinceStartup >= endtime)
                Stop(true);
        }
    }
}
