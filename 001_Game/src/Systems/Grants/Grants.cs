/*
 * List of grants that are performed or described in list order; Describe writes one line per grant
 * to the caller's builder, and an empty list does nothing.
 */
using System.Collections.Generic;
using System.Text;

namespace Game.Systems.Grants {
	public class Grants : List<IGrant> {
		public Grants() {
			// nothing
		}

		public void Perform() {
			foreach (var grant in this) {
				grant.Perform();
			}
		}

		public void Describe(StringBuilder sb) {
			foreach (var grant in this) {
				sb.AppendLine(grant.Describe());
			}
		}
	}
}
