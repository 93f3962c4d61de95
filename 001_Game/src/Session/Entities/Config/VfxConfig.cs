/*
 * Config holding offsets dx and dy, mapped to VfxComponent.
 */
using System;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config
{
	public class VfxConfig : BaseConfig
	{
		public float dx;
		public float dy;

		public override Type GetComponentType()
		{
			return typeof(VfxComponent);
		}
	}
}
