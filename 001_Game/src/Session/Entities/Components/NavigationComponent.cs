/*
 * Exposes the entity's base config as a NavigationConfig, with no other behaviour.
 */
using UnityEngine;
using Game.Session.Entities.Config;

namespace Game.Session.Entities.Components
{
	public class NavigationComponent : BaseComponent
	{
		public NavigationConfig config { get { return _baseConfig as NavigationConfig; } }
	}
}
