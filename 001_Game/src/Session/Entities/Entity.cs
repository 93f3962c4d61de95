/*
 * Entity bundles a GameObject, its template, components and data, and reports its life state from
 * which references are set. It is initialized when data exists, attached when go exists, and
 * destroyed once events is null. EntityWithConfigCache is a set that adds or removes an entity
 * only when the config passed in is non-null.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using MideTra.Util;

namespace Game.Session.Entities
{
	public class Entity
	{
		public Listeners<EntityEventType> events;
		public GameObject go;

		public EntityTemplate config;
		public EntityComponents components;
		public EntityData data;

		public bool initialized { get { return data != null; } }
		public bool attached { get { return go != null; } }

		public bool enabled
		{
			get { return data != null && data.ident.enabled; }
			// Setting requires data and events to be present; it raises EntityEnabled or
			// EntityDisabled even when the value is unchanged.
			set { data.ident.enabled = value; events.Invoke(value ? EntityEventType.EntityEnabled : EntityEventType.EntityDisabled); }
		}

		public bool destroyed { get { return events == null; } }

		public int id { get { return data == null ? 0 : data.ident.id; } }

		public string GetUniqueName()
		{
			// The discriminator is the entity id, so entities of the same template get distinct
			// names.
			string discriminator = id.ToString();
			return config.template + ":" + discriminator;
		}

		public override string ToString()
		{
			return "[Entity name=" + GetUniqueName() + "]";
		}
	}

	// For caching entities that have a certain config type.
	public class EntityWithConfigCache<C> : HashSet<Entity> where C : BaseConfig
	{
		public bool AddIfConfigPresent(Entity e, C config)
		{
			return config != null && Add(e);
		}
		public bool RemoveIfConfigPresent(Entity e, C config)
		{
			return config != null && Remove(e);
		}
	}
}
