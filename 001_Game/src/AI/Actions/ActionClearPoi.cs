using Game.Session.Board;
using Game.Session.Entities.Data;
using MideTra.AI;
using UnityEngine;

namespace Game.AI.Actions {
    /// Action that sets the point of interest to not set
    public class ActionClearPoi : GameAction {
        public override GameAction Clone() {
            return new ActionClearPoi();
        }

        /// <summary>
        /// Zero means no point of interest is set; later steps test for it before using the id.
        /// </summary>
        internal override void OnStarted() {
            base.OnStarted();

            // Clear the point of interest
            gamescript.ctx.poi = 0;
            Stop(true);
        }
    }
}
