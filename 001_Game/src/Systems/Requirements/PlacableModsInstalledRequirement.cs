/*
 * Passes when the mods service reports any deco mods loaded, whatever the caller; Explain returns
 * empty, hidden text, so no hint is shown.
 */
using Game.Services;
using Game.Session.Entities;

namespace Game.Systems.Requirements {
	public class PlacableModsInstalledRequirement : BaseGameStateRequirement {
		public PlacableModsInstalledRequirement() {
			// nothing
		}

		public override bool IsSatisfied(Entity caller) {
			return ModsService.AreAnyDecoModsLoaded();
		}

		public override RequirementExplanation Explain() {
			return new RequirementExplanation(string.Empty, false);
		}
	}
}
