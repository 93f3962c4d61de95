/*
 * Grant that describes itself with the localized prestige text for its value and, when performed,
 * hands that value to the session's prestige grant handler.
 */
using Game.Services;
using Game.Session.Sim;
using Game.Util;

namespace Game.Systems.Grants {
	public class GrantPrestige : IGrant {
		public float value;

		public GrantPrestige() {

		}

		public string Describe() {
			return Loc.Get("grants.prestige", "value", value.ToString());
		}

		public void Perform() {
			Game.ctx.sim.prestige.ApplyPrestigeGrant(value);
		}
	}
}
