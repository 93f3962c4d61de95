/*
 * Hint text plus a visibility flag for a requirement; a plain string converts implicitly to a
 * visible explanation.
 */
namespace Game.Systems.Requirements {
	public struct RequirementExplanation {
		public string text;
		public bool visible;

		public RequirementExplanation(string text, bool visible = true) {
			this.text = text;
			this.visible = visible;
		}

		public static implicit operator RequirementExplanation(string s) {
			return new RequirementExplanation(s);
		}
	}
}
