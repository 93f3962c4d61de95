/*
 * Base for entity components: OnAfterCreated stores the owning entity and its config, the later
 * hooks do nothing until a subclass overrides them, and OnBeforeDestroyed drops both references.
 */
using Game.Session.Entities;
using Game.Session.Entities.Config;
using UnityEngine;

namespace Game.Session.Entities.Components {

public class BaseComponent : MonoBehaviour
{
	protected Entity _entity;
	[SerializeField] protected BaseConfig _baseConfig;

	public Entity entity {
		get { return _entity; }
	}
	
	public virtual void OnAfterCreated(Entity entity, BaseConfig config)
	{
		_entity = entity;
		_baseConfig = config;
	}
	
	public virtual void OnAfterEntityAdded(bool loaded) { }

	public virtual void OnBeforeEntityRemoved(bool shutdown) { }
	
	public virtual void OnBeforeDestroyed()
	{
		_baseConfig = null;
		_entity = null;
	}
}

}
