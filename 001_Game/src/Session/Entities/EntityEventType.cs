/*
 * Entity event kinds: an entity becoming enabled or disabled.
 */
using Game.Session.Entities.Components;

namespace Game.Session.Entities {
	public enum EntityEventType
	{
		EntityEnabled,
		EntityDisabled,
	}
}
