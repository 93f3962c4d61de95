/*
 * Closet behavior for an entity: a utilities cost evaluated from the config against the entity, a
 * sprite layer override toggle, and meter description text.
 */
using Game.Session.Entities.Config;
using Game.Entities.Config;
using Game.Session.Sim;
using Game.Services;

namespace Game.Session.Entities.Components {
public class ClosetComponent : BaseComponent
{
	public ClosetConfig config {
		get { return _baseConfig as ClosetConfig; }
	}

	public Money GetUtilitiesOpx()
	{
		return (Money)config.opx.Evaluate(_entity);
	}

	public void PushToFront(bool enable)
	{
		if (enable)
			entity.components.sprite.SetLayerOverride(AnimationLayer.FrontCloset);
		else
			entity.components.sprite.ClearLayerOverride();
	}

	public static string GetMeterDescription(EntityTemplate config)
	{
		UnitConfig unit = config.unit;
		if (unit == null)
		{
			Logger.Error("Missing unit component on: " + config.template);
			return null;
		}
		
		// A meter shows the first provided entry's evaluated amount as "num"; other closets use
		// the plain description. The method returns null when there is no unit config.
		if (config.closet.IsMeter()) {
			float num = 0f;
			num = config.closet.provides[0].provides.Evaluate();
			return Loc.Get(unit.locdesc, "num", num);
		}
		return Loc.Get(unit.locdesc);
	}
}

}
