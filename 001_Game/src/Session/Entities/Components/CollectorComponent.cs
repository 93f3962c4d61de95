/*
 * Tracks how much trash a bin or destroyer entity holds and starts support tasks for it. A bin
 * accepts its configured trash type only if the amount fits, and at half capacity or more it
 * queues a collect task. When a collect task finishes, the whole load goes to the first destroyer
 * that can take it, and the worker gets a go-to script for that destroyer. A destroyer checks when
 * the clock crosses its set hour and queues a destroy task if at least half full; finishing that
 * task empties it. Each change refreshes the closed layout and the full notification.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Assets;
using Game.Session.Sim;
using Game.AI;

namespace Game.Session.Entities.Components {

public class CollectorComponent : BaseComponent
{
	private float _destroysHour;

	public CollectorConfig config {
		get { return _baseConfig as CollectorConfig; }
	}

	public CollectorData data {
		get { return _entity.data.collector; }
	}

	public override void OnAfterEntityAdded(bool loaded)
	{
		base.OnAfterEntityAdded(loaded);
		// Non-destroyers keep 0, and Update never checks them. A destroyer's hour is the
		// configured time plus an offset from its ident component.
		if (config.isDestroyer)
			_destroysHour = config.destroytime + _entity.components.ident.ConvertIdToHashFloat(0U);
		else
			_destroysHour = 0f;
		RefreshVisuals();
	}

	void Update()
	{
		if (config.isDestroyer && Game.ctx.clock.DidLastFrameCrossHourOfDay(_destroysHour)) {
			MaybeDestroy();
		}
	}

	internal void RefreshVisuals()
	{
		_entity.components.sprite.ToggleLayout(LayoutType.Closed, isAtLeastHalfFull);
		_entity.components.notif.Toggle(NotifType.TrashProblem, isFull);
	}

	internal int spaceLeft {
		get { return config.capacity - data.stored; }
	}

	internal bool isFull {
		get { return data.stored >= config.capacity; }
	}

	/// <summary>
	/// Integer division: with capacity 5 the limit is 2, so 2 stored already counts.
	/// </summary>
	internal bool isAtLeastHalfFull {
		get { return data.stored >= config.capacity / 2; }
	}
	
	public float fractionOccupied {
		// A capacity of 0 reads as fully occupied.
		get { return config.capacity != 0 ? (float)data.stored / (float)config.capacity : 1f; }
	}

	private bool CanConsumeTrash(TrashType item, int amount)
	{
		// With capacity 10 and 7 stored, 3 fits and 4 does not; the item type must also match.
		return config.item == item && !(amount > spaceLeft);
	}

	public bool TryConsumeTrash(TrashType type, int amount)
	{
		bool canConsume = CanConsumeTrash(type, amount);
		if (canConsume)
			data.stored += amount;

		// Runs even when nothing was accepted, so a bin at half or more that refuses trash still
		// asks for collection.
		if (isAtLeastHalfFull && config.type == CollectorConfig.UnitType.Bin)
			StartTaskIfNotStarted(SupportTaskType.TaskTrashCollect, _entity.id, config.npcworkhours);
		
		RefreshVisuals();
		return canConsume;
	}

	public void FinishTrashDeliverTask(Entity worker)
	{
		// The destroyer was chosen because it can take the whole load, so the consume call below
		// succeeds. data.stored is read before it is zeroed. With no destroyer, the load stays
		// here and the worker gets no new script.
		Entity deliveryTarget = FindNextAvailableDestroyer();
		if (deliveryTarget != null)
		{
			// Need to pass the liability to the next worker and tell this one what to go to.
			deliveryTarget.components.collector.TryConsumeTrash(config.item, data.stored);
			data.stored = 0;
			MakeDeliveryActions(worker, deliveryTarget);
		}

		RefreshVisuals();
	}

	public Entity FindNextAvailableDestroyer()
	{
		// The first match follows the unit cache's enumeration order.
		return Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.
				Where(e => { return IsAvailableDestroyerForMe(e); }).FirstOrDefault();
	}

	private bool IsAvailableDestroyerForMe(Entity e)
	{
		var collectorConfig = e.config.collector;
		return collectorConfig != null &&
			collectorConfig.type == CollectorConfig.UnitType.Destroyer &&
			e.components.collector.CanConsumeTrash(config.item, data.stored);
	}

	private void MaybeDestroy()
	{
		if (!isAtLeastHalfFull)
		{
			return;
		}
		StartTaskIfNotStarted(SupportTaskType.TaskTrashDestroy, _entity.id, config.npcworkhours);
	}

	public void FinishTrashDestroyTask(Entity worker)
	{
		data.stored = 0;
		RefreshVisuals();
	}

	/// <summary>
	/// Skips the add when the same task for this entity already exists, so repeated triggers queue
	/// it once.
	/// </summary>
	private static void StartTaskIfNotStarted(SupportTaskType task, int eid, float hours)
	{
		var support = Game.ctx.sim.support;
		if (!support.DoesTaskExist(task, eid))
		{
			support.AddNewTask(task, eid, hours);
		}
	}

	public static void PopulateWithAvailableBins(Entity generator, TrashType type, List<Entity> results)
	{
		Predicate<Entity> pred =
				e =>
				{
					CollectorConfig conf = e.config.collector;
					return conf != null && conf.item == type && conf.isBin;
				};
		// Only bins on the generator's grid row are collected.
		int floor = generator.data.placement.gridpos.y;
		Game.ctx.board.grid.CollectFloorEntities(floor, pred, results);
	}

	public static void MakeDeliveryActions(Entity worker, Entity target)
	{
		// The new script keeps the task name of the worker's current head script, or null if that
		// is not a GameScript.
		GameScript gs = (worker.components.script.queue.Head as GameScript);
		string task = gs == null ? null : gs.task;
		GameScript script = ScheduleManager.MakeScriptInstance("script-go-to-poi-and-wait", task, target.id);
		worker.components.script.AddScript(script);
	}
	
	public static bool DoesFullRoomExist(List<string> templates)
	{
		// Null or empty input logs a warning and returns false.
		if (templates == null || templates.Count < 1)
		{
			Logger.Warning("Missing template for trash test");
			return false;
		}

		for (int num = 0, count = templates.Count; num < count; num++)
			if (DoesFullRoomExist(templates[num]))
				return true;

		return false;
	}

	public static bool DoesFullRoomExist(string template)
	{
		// A template with no cached entities returns false.
		HashSet<Entity> entities = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
		if (entities == null)
		{
			return false;
		}
		return entities.Any(e => { return e.config.collector != null && e.config.collector.isDestroyer && e.components.collector.isFull; });
	}
}

}
