/*
 * Holds four prestige contributions. GetTotal sums them and raises highwatermark whenever the sum
 * exceeds it, so the mark only grows.
 */
namespace Game.Session.Sim {
	public class PrestigeManagerData {
		public float fromunits;
		public float frompopulation;
		public float fromgrants;
		public float frompenalties;

		public float highwatermark = 0;

		public float GetTotal() {
			float sum = (fromunits + frompopulation + fromgrants + frompenalties);
			if (sum > highwatermark) {
				highwatermark = sum;
			}
			return sum;
		}
	}
}
