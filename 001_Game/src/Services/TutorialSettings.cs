/*
 * Finds a tutorial by id with LINQ First, which throws InvalidOperationException rather than
 * returning null when no id matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.AI;

namespace Game.Services
{
	public class TutorialSettings {
		public List<TutorialDefinition> tutorials;
		
		public TutorialDefinition Find(String id) {
			return tutorials.First(def => def.id == id);
		}
	}
}
