/*
 * Adds up simulation time each frame and passes the total to UpdateThrottled once it reaches
 * _minUpdateDeltaSeconds (1 by default), then restarts from zero.
 */
namespace Game.Session.Entities.Components {
public abstract class ThrottledComponent : BaseComponent
{
	protected float _minUpdateDeltaSeconds = 1f;
	protected float _timeSinceLastThrottledUpdate;

	void Update()
	{
		_timeSinceLastThrottledUpdate += Game.ctx.clock.deltaTimeSim;
		if (_timeSinceLastThrottledUpdate >= _minUpdateDeltaSeconds)
		{
			UpdateThrottled(_timeSinceLastThrottledUpdate);
			_timeSinceLastThrottledUpdate = 0f;
		}
	}

	protected abstract void UpdateThrottled(float dt);
}
}
