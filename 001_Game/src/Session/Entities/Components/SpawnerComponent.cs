/*
 * Spawns visitor peeps from an entity in batches. Requests are accepted only while idle, below a
 * capacity, and after a probability roll that rain can shift. A repeating clock alarm opens the
 * spawner when requests are pending. Each clock tick then counts down a delay, spawns one visitor
 * from the end of the pending list and re-arms the delay with a random 0.5 to 1.5 sim seconds.
 * When the list empties, the spawner closes again. Spawned ids are tracked so those visitors leave
 * with the spawner, and visitors the player destroys are dropped from the list.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Util;
using MideTra.Math;
using UnityEngine;

namespace Game.Session.Entities.Components
{
	/// <summary>
	/// Interface for objects that spawn peeps (visitors).
	/// </summary>
	public class SpawnerComponent : BaseComponent
	{
		private static readonly RandomRangeF SPAWN_VARIANCE_SIM_SECONDS = new RandomRangeF(0.5f, 1.5f, (byte)1);

		private float updateOffset;
		private AlarmId spawnAlarm;
		
		public SpawnerComponent() { }

		public SpawnerConfig config { get { return _baseConfig as SpawnerConfig; } }

		public SpawnerData data { get { return _entity.data.spawner; } }

		public override void OnAfterEntityAdded(bool loaded)
		{
			base.OnAfterEntityAdded(loaded);

			_entity.components.sprite.ActivateLayout(Session.Assets.LayoutType.Closed);

			// Taking the hash modulo the period keeps the alarm phase within one period; with
			// period 60, a hash of 130 gives an offset of 10.
			updateOffset = entity.components.ident.ConvertIdToHashFloat(654) % config.period;
			spawnAlarm = Game.ctx.clock.ScheduleAlarmRepeating(config.period, updateOffset, OnSpawn);

			Game.ctx.clock.onClockTick.Add(SpawnRoutine);
			Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnVisitorDestroyed);
		}

		public override void OnBeforeEntityRemoved(bool shutdown)
		{
			base.OnBeforeEntityRemoved(shutdown);

			Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnVisitorDestroyed);
			
			// Every visitor this spawner still tracks is removed along with it before the list is
			// cleared.
			for (int i = 0; i < data.currentVisitors.Count; i++) { Game.ctx.sim.peeps.RemoveVisitor(data.currentVisitors[i]); }
			data.currentVisitors.Clear();

			Game.ctx.clock.UnscheduleDailyAlarm(ref spawnAlarm);
			
			Game.ctx.clock.onClockTick.Remove(SpawnRoutine);
		}

		public float ComputeSpawnProbability()
		{
			// base probability
			float baseProb = config.spawnprob.Evaluate();

			// compute weather delta
			float raindeltaconfig = config.raindelta.Evaluate();
			// With no rain effect configured the current rain level is not read at all.
			if (raindeltaconfig == 0.0f) { return baseProb; };

			// compute rain contribution
	        float currentrain = Game.ctx.backdrop.rain.currentRain;
			float raindeltascal = currentrain * raindeltaconfig;

			// With base 0.6, raindelta -0.5 and rain 0.8, the result is 0.6 - 0.4 = 0.2; sums
			// outside 0 to 1 are clamped.
			return MathUtil.Clamp(baseProb + raindeltascal, 0.0f, 1.0f);
		}

		public void OnSpawn()
		{
			if (data.pendingrequests.Count > 0)
			{
				_entity.components.sprite.DeactivateLayout(Session.Assets.LayoutType.Closed);
				data.isspawning = true;
				// A zero delay lets the first visitor spawn on the next clock tick.
				data.spawndelay = 0.0f;
			}
		}

		private MideTra.Math.IRandom GetRng()
		{
			return Game.ctx.sim.player.GetRng("spawners");
        }

		public SpawnRequestResult TryAddSpawnRequest(VisitorSpawnRequest request) {
			if (data.isspawning) { return SpawnRequestResult.CurrentlySpawning; }

			int capacity = (int)config.capacity.Evaluate();
			if (data.pendingrequests.Count >= capacity) { return SpawnRequestResult.NotEnoughCapacity; }

			float prob = ComputeSpawnProbability();
			// Rolls above the probability reject the request; with prob 0.3 only rolls up to 0.3
			// are accepted.
			if (GetRng().GenerateFloat() > prob) { return SpawnRequestResult.FailedProbabilityTest; }

			data.pendingrequests.Add(request);
			return SpawnRequestResult.Success;
		}

		public void SpawnRoutine(float lastTime, float curTime)
		{
			if (data.isspawning)
			{
				data.spawndelay -= (curTime - lastTime);
				// At most one visitor spawns per tick, however much time passed.
				if (data.spawndelay < 0)
				{
					var request = ListUtil.RemoveLastOrDefault(data.pendingrequests);
					var visitor = Game.ctx.sim.peeps.SpawnVisitor(request.template, _entity.id, request.targetid, config.offsetx / Grid.CELLSIZE.x);
					data.currentVisitors.Add(visitor.id);
					data.spawndelay = GetRng().Generate(SPAWN_VARIANCE_SIM_SECONDS);
					Game.ctx.sim.spawners.OnSpawnedVisitor(visitor);
				}

				// The spawner closes on the same tick that its last pending request spawns.
				if (data.pendingrequests.Count == 0)
				{
					_entity.components.sprite.ActivateLayout(Session.Assets.LayoutType.Closed);
					data.isspawning = false;
				}
			}
		}

		private void OnVisitorDestroyed(GameEvent gameEvent) { data.currentVisitors.Remove(gameEvent.eid); }

		public GridPosF GetSpawnPoint()
		{
			var grid = (GridPosF)_entity.components.placement.GetGridPosition();
			// offsetx is divided by the cell width to turn it into grid cells, the same conversion
			// used when spawning visitors.
			grid.x += config.offsetx / Grid.CELLSIZE.x;
			return grid;
		}
	}
}
