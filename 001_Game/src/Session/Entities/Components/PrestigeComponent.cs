/*
 * Computes an entity's current prestige by blending the config's start and end values by its unit
 * age, and on move-out hands a penalty, picked by whether the move-out was an eviction, to the
 * session prestige system.
 */
using Game.Services;
using Game.Session.Entities.Config;
using Game.Util;
using Game.UI;
using Game.Session;

namespace Game.Session.Entities.Components
{
	public class PrestigeComponent : BaseComponent {

		public PrestigeConfig config { get { return _baseConfig as PrestigeConfig; } }

		public PrestigeComponent() {
		}

		public float FindCurrentPrestige() {
			float alpha = 0;

			//Sanity checks
			if(config.start != config.end && config.days == 0) {
				Logger.Warning("Prestige config for " + _entity.GetUniqueName() + " has start and end values, it also needs to specify days");
			}
			// Check for unit component so we don't crash on fake entities used for checking placement
			if (config.days != 0 && entity.data.unit != null) {
				float days = entity.data.unit.GetUnitAgeInDays();
				// Age over the configured span, clamped to 0..1: 2 days of a 5-day span gives 0.4,
				// and 8 days or more gives 1.
				alpha = MathUtil.Clamp(days / config.days, 0, 1);
			}
			
			return MathUtil.Interpolate(alpha, config.start, config.end);
		}

		public float FindMoveOutPenalty(bool wasEvicted) {
			return wasEvicted ? config.penaltyeviction : config.penaltymoveout;
		}

		public void ApplyMoveOutPenalty(bool wasEvicted) {
			float amount = FindMoveOutPenalty(wasEvicted);
			if(amount != 0) {
				Game.ctx.sim.prestige.ApplyPrestigePenalty(amount);
			}
		}
	}
}
