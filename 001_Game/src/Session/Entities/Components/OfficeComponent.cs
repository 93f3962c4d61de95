/*
 * Subscribes to its entity's events after creation and unsubscribes before destruction. The
 * handler matches enabled and disabled events but takes no action on either.
 */
using Game.Session.Entities.Config;
using UnityEngine;

namespace Game.Session.Entities.Components
{
	public class OfficeComponent : BaseComponent
	{
		public OfficeConfig config { get { return _baseConfig as OfficeConfig; } }

		public override void OnAfterCreated(Entity entity, BaseConfig config) {
			base.OnAfterCreated(entity, config);
			entity.events.Add(OnEntityEvent);
		}

		public override void OnBeforeDestroyed() {
			entity.events.Remove(OnEntityEvent);
			base.OnBeforeDestroyed();
		}

		void OnEntityEvent(EntityEventType type) {
			switch (type) {
			case EntityEventType.EntityEnabled:
				break;
			case EntityEventType.EntityDisabled:
				break;
			}
		}
	}
}
