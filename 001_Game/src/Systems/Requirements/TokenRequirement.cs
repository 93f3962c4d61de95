/*
 * Passes when the player holds at least value tokens of the given type; Explain embeds the
 * localized token-count string for that type and value in the requirement text.
 */
using Game.Session;
using Game.Session.Sim;
using Game.Services;
using Game.Session.Entities;

namespace Game.Systems.Requirements {
	public class TokenRequirement : BaseGameStateRequirement {
		public TokenType type;
		public int value;

		public TokenRequirement() {
			//no op
		}

		public override bool IsSatisfied(Entity caller) {
			int tokens = Game.ctx.sim.player.GetTokens(type);
			return tokens >= value;
		}

		public override RequirementExplanation Explain() {
			string label = TokenUtil.GetTokenNumLoc(type, value, false);
			return Loc.Get("reqs.tokens", "tokenstring", label);
		}
	}
}
