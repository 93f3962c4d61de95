/*
 * Decides whether an entity's sound emitter should play. Without an emitter it never plays. A
 * workplace plays only during business hours, unless the always-play cheat was on when the entity
 * was added.
 */
using Game.Session.Assets;
using Game.Session.Entities.Config;

namespace Game.Session.Entities.Components
{
	/// <summary>
	/// Represents the attachment of a spatialized sound effect to an entity.
	/// </summary>
	public class SfxComponent : BaseComponent
	{
		public bool _playAtAllTimesDebug;

		public SfxComponent() { }

		public SfxConfig config { get { return _baseConfig as SfxConfig; } }

		public override void OnAfterEntityAdded(bool loaded)
		{
			base.OnAfterEntityAdded(loaded);

			if (Game.serv.globals.settings.cheats.alwaysplaysfx)
			{
				_playAtAllTimesDebug = true;
			}
		}

		public override void OnBeforeEntityRemoved(bool shutdown)
		{
			_playAtAllTimesDebug = false;

			base.OnBeforeEntityRemoved(shutdown);
		}

		public bool ShouldPlaySfx()
		{
			if (config.emitter == null) { return false; }
			// Entities without a workplace component play whenever they have an emitter.
			if (_entity.components.workplace != null && !_entity.components.workplace.IsDuringBusinessHoursNow() && !_playAtAllTimesDebug) { return false; }
			return true;
		}
	}
}
