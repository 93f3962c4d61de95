/*
 * Exposes the entity's base config as a HeatmapConfig and holds no other state.
 */
using UnityEngine;
using Game.Session.Entities.Config;

namespace Game.Session.Entities.Components
{
	public class HeatmapComponent : BaseComponent
	{
		public HeatmapConfig config { get { return _baseConfig as HeatmapConfig; } }
	}

}
