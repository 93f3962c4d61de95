/*
 * Pooled event record holding a type plus an optional entity id, grid position and context string;
 * Reset sets it back to None with every payload field cleared, so a reused instance carries
 * nothing over from its last use.
 */
using Game.Session.Board;
using MideTra.Utils;

namespace Game.Systems.Events {
	public class GameEvent : IObjectPoolElement {
		public GameEventType type;
		public int eid;
		public GridPos? pos;
		public string context;

		public GameEvent() {
			// nothing
		}

		public void Set(GameEventType type, int eid, GridPos? pos, string context = null) {
			this.type = type;
			this.eid = eid;
			this.pos = pos;
			this.context = context;
		}

		public void Set(GameEventType type, string context) {
			this.type = type;
			this.eid = 0;
			this.pos = null;
			this.context = context;
		}

		public void Reset() {
			Set(GameEventType.None, 0, null);
		}
	}
}
