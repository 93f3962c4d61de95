/*
 * Info-dialog setup: each definition ties a set of selection modes to a list of modules. Each
 * module writes itself into its own slot of an InfoConfig, so a slot stays null when no module of
 * that type is applied.
 */
using System.Collections.Generic;
using Game.Session.Entities.Config;

namespace Game.Services.Settings
{
	public class InfoDialogSettings {
		public List<InfoDialogDefinition> definitions;
	}
	
	public class InfoDialogDefinition {
		public List<SelectionMode> units;
		public List<InfoModule> modules;
	}
	
	// Requests by a building to appear in the office info
	public abstract class InfoModule {
		public abstract void ApplyToInfoConfig(InfoConfig config);
	}
	
	// InfoConfig containing all info requests from buildings
	public class InfoConfig {
		public ModuleNameAndInfo nameAndInfo;
		public ModuleWorkplaceInfo workplaceInfo;
		public ModuleVariableRent variableRent;
		public ModuleEpilogue epilogue;
	}
	
	public class ModuleWorkplaceInfo : InfoModule {
		public bool numpeople;
		public bool rent;
		public bool rentdetails;
		public bool workhours;
		public bool cycleworkers;
		public bool cycleresidents;
		
		public override void ApplyToInfoConfig(InfoConfig config) {
			// Each module type owns one slot, so applying two modules of the same type keeps only
			// the one applied last.
			config.workplaceInfo = this;
		}
	}
	
	public class ModuleVariableRent : InfoModule {
		/// <summary>
		/// Has no fields; setting the slot to non-null is all it contributes.
		/// </summary>
		public override void ApplyToInfoConfig(InfoConfig config) {
			config.variableRent = this;
		}
	}
	
	public class ModuleEpilogue : InfoModule {
		public bool utilityprovided;
		public bool breakagetext;
		public bool mayberenovate;
		public bool adabutton;
		public bool evictbutton;
		
		public override void ApplyToInfoConfig(InfoConfig config) {
			config.epilogue = this;
		}
	}
}
