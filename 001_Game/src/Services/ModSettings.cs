/*
 * Holds what one mod supplies: layouts by name, entities, per-language text tables and move-in
 * definitions.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Services.Settings;

namespace Game.Services
{
	public class ModSettings
	{
		public Dictionary<string, LayoutDefinition> layouts = new Dictionary<string, LayoutDefinition>();
		
		public ArrayList entities;
		public Hashtable text;
		public MoveInsDefinition movein;
	}
}
