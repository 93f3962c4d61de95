/*
 * Attaches at most one tracked particle emitter to an entity and drives it from the game clock.
 * Show creates it under this object, Update advances it each frame, and Hide or entity removal
 * destroys it and clears the reference that IsShowing reads.
 */
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using UnityEngine;
using Game.Session.Sim;
using Game.Services;

namespace Game.Session.Entities.Components
{
	public class VfxComponent : BaseComponent
	{
		public VfxConfig config { get { return (VfxConfig) _baseConfig; } }

		public override void OnBeforeEntityRemoved(bool shutdown)
		{
			if (_emitter != null)
			{
				Object.DestroyObject(_emitter);
				_emitter = null;
			}
			base.OnBeforeEntityRemoved(shutdown);
		}
		
		// Does the Simulation of the particle system based on game time 
		public void Update()
		{
			if (_emitter != null)
			{
				// Passing restart false advances the existing particles by the sim delta, so
				// pausing or speeding the clock scales the effect.
				_emitter.Simulate(Game.ctx.clock.deltaTimeSim, true, false);
			}
		}

		public bool IsShowing { get { return _emitter != null; } }

		public void Show(VfxType type)
		{
			var emitter = VfxUtil.MakeVfxEmitter(type);
			emitter.transform.SetParent(this.gameObject.transform, false);
			// The config offset is local because the emitter was parented without keeping its
			// world position.
			emitter.transform.localPosition = new Vector3(config.dx, config.dy, 0.0f);
			_emitter = emitter.GetComponent<ParticleSystem>();
		}

		public void Hide()
		{
			VfxUtil.DisableEmitter(_emitter);
			Object.Destroy(_emitter.gameObject);
			_emitter = null;
		}
		
		private ParticleSystem _emitter;
	}
}
