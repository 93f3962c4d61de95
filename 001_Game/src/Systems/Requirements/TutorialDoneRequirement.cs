/*
 * Passes when no tutorial is running, or when any tutorial named in except is running; with a null
 * except list, only the no-tutorial case passes. Explain's text is shown only while some tutorial
 * is running.
 */
using Game.Session;
using Game.Services;
using System.Collections.Generic;
using Game.Session.Entities; 

namespace Game.Systems.Requirements {
	public class TutorialDoneRequirement : BaseGameStateRequirement {
		public List<string> except;

		public TutorialDoneRequirement() {
			// nothing
		}

		public override bool IsSatisfied(Entity caller) {
			TutorialService ts = Game.serv.tutorial;
			if ( !ts.IsAnyRunning ) {
				return true;
			}
			if ( except != null ) {
				for ( int i = 0, ic = except.Count; i < ic; ++i ) {
					if ( Game.serv.tutorial.IsRunning(except[i]) ) {
						return true;
					}
				}
			}
			return false;
		}

		public override RequirementExplanation Explain() {
			// note: we don't distinguish which tutorial is running.
			bool visible = Game.serv.tutorial.IsAnyRunning;
			return new RequirementExplanation(Loc.Get("reqs.tutorialdone"), visible);
		}
	}
}
