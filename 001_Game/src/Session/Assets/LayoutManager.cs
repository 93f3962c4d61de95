using System.Collections.Generic;
using Game.Entities.Config;
using Game.Services.Settings;
using Game.Session.Entities.Config;
using Game.Util;

namespace Game.Session.Assets {
	/// <summary>
	/// Holds the named layouts sprites draw their pieces from: the game's, read from the
	/// LAYOUTS_RESOURCE file (LayoutSettings), and each enabled mod's. A mod template looks in its
	/// own mod's layouts first, then in the game's.
	/// </summary>
	public class LayoutManager : BaseManager {
		public const string LAYOUTS_RESOURCE = "Layouts";

		private Dictionary<string, LayoutDefinition> _layouts;
		private Dictionary<string, Dictionary<string, LayoutDefinition>> _modlayouts;

		public override List<System.Type> GetManagerDependencies() {
			return new List<System.Type>();
		}

		public override void Initialize(SessionContext ctx) {
			base.Initialize(ctx);
			var settings = ResourceUtil.LoadParseAndDeserialize<LayoutSettings>(LAYOUTS_RESOURCE, ResourceType.SIONFile);
			if (settings == null) {
				Logger.Error("Failed to load layouts: " + LAYOUTS_RESOURCE);
			}
			_layouts = (settings == null || settings.layouts == null) ? new Dictionary<string, LayoutDefinition>() : settings.layouts;

			_modlayouts = new Dictionary<string, Dictionary<string, LayoutDefinition>>();
			foreach (var mod in Game.serv.mods.GetEnabledMods()) {
				var modsettings = Game.serv.mods.FindModSettingsOrNull(mod);
				if (modsettings != null && modsettings.layouts != null) {
					_modlayouts[mod.id] = modsettings.layouts;
				}
			}
		}

		public override void Release() {
			_layouts = null;
			_modlayouts = null;
			base.Release();
		}

		/// <summary>
		/// Null when no layout has this name for the template.
		/// </summary>
		public LayoutDefinition GetLayoutsUnsafeOrNull(string name, EntityTemplate config) {
			LayoutDefinition def = null;
			Dictionary<string, LayoutDefinition> modlayouts;
			if (config.ident.IsModTemplate && _modlayouts.TryGetValue(config.ident.modid, out modlayouts)) {
				modlayouts.TryGetValue(name, out def);
			}
			if (def == null) {
				_layouts.TryGetValue(name, out def);
			}
			return def;
		}

		/// <summary>
		/// The pieces the named layout shows in the given state; null when the layout or state
		/// has none.
		/// </summary>
		public List<AnimationEntry> GetLayoutPieces(string name, LayoutType type, EntityTemplate config) {
			var def = GetLayoutsUnsafeOrNull(name, config);
			if (def == null) {
				Logger.Warning("Missing layout " + name + " for " + config);
				return null;
			}
			switch (type) {
				case LayoutType.Open: return def.open;
				case LayoutType.Closed: return def.closed;
				case LayoutType.Construction: return def.construction;
				case LayoutType.Broken: return def.broken;
				case LayoutType.Movein: return def.movein;
				default: return null;
			}
		}
	}
}
