/*
 * Grant of a count of one token type: Describe fills the localized text with the token's name and
 * count, and Perform adds that count to the player's tokens.
 */
using Game.Services;
using Game.Session.Sim;
using Game.Util;

namespace Game.Systems.Grants {
	public class GrantTokens : IGrant {
		public TokenType type;
		public int value;

		public GrantTokens() {

		}

		public string Describe() {
			string name = TokenUtil.GetTokenLoc(type);
			return Loc.Get("grants.tokens", "name", name, "value", value.ToString());
		}

		public void Perform() {
			Game.ctx.sim.player.IncrementTokens(type, value);
		}
	}
}
