/*
 * Keeps pending support work (repair, build, remove, renovate, trash and service deliveries) in
 * one FIFO queue per task type until a worker claims a task, then tracks it by worker id until the
 * worker finishes, retries or disappears. Task objects come from an object pool, and completed or
 * pruned tasks are freed back to it. Clock hooks roll the daily history over at each day change,
 * prune tasks of vanished workers at hour 2 and run auto-renovation at hour 22. Template caches
 * built during Initialize link task types to the peep templates that perform them and to the
 * service buildings that employ those peeps. Initialize must run before any other member is used,
 * Release undoes it, and Save/Load persist the queues, the assigned tasks and the history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Board;
using Game.UI.Session.HUD;
using Game.Systems.Events;
using Game.Util;
using MideTra.Utils;

namespace Game.Session.Sim {

	public class SupportTaskManager : ISaveLoadProvider, SubManager<SimManager> {
		private const int SUPPORT_TASK_PRUNING_HOUR = 2;
		private const int AUTORENOVATE_NIGHT_HOUR = 22;
		/// <summary>
		/// Every task type is used as an index into _waiting by its int value; IsAnyTaskWaiting and
		/// IsTargetTaskWaiting skip values at or above this count, while the other methods index
		/// directly and need a smaller value.
		/// </summary>
		private const int TASK_TYPE_COUNT = 60;

		/// <summary>
		/// Holds today's and yesterday's per-status task counts plus the auto-renovate flag; Load
		/// replaces the whole object.
		/// </summary>
		public SupportTaskPersistedData data = new SupportTaskPersistedData();

		/// <summary>
		/// One queue per task type, so the oldest waiting task of a type is handed out first.
		/// </summary>
		private List<Queue<SupportTask>> _waiting;
		/// <summary>
		/// Keyed by worker id, so a worker holds at most one task; Dictionary.Add in
		/// TryAssignWaitingTask throws if that worker already has one.
		/// </summary>
		private Dictionary<int, SupportTask> _assigned;
		private ObjectPool<SupportTask> _pool;

		/// <summary>
		/// Task type to the peep template that performs it; if several peep templates list the same
		/// type, the last one enumerated wins.
		/// </summary>
		private Dictionary<SupportTaskType, string> _cacheTaskToPeepTemplate;
		/// <summary>
		/// Peep template name to the service template whose workplace lists it as a worker.
		/// </summary>
		private Dictionary<string, string> _cachePeepToSupportTemplate;
		/// <summary>
		/// Service template name to the distinct task types its worker templates can perform.
		/// </summary>
		private Dictionary<string, List<SupportTaskType>> _cacheTemplateToTaskList;

		/// <summary>
		/// Queues, pool and caches are created before the clock and event hooks are added, because
		/// those handlers read them; the caches also need the entity templates to be loaded
		/// already.
		/// </summary>
		public void Initialize(SimManager manager) {
			_waiting = new List<Queue<SupportTask>>(TASK_TYPE_COUNT);
			for (int i=0; i<TASK_TYPE_COUNT; i++) {
				_waiting.Add(new Queue<SupportTask>());
			}

			_assigned = new Dictionary<int, SupportTask>();

			_pool = new ObjectPool<SupportTask>();
			_pool.Initialize();

			InitializeSupportTaskCaches();

			Game.ctx.clock.onDayChange.Add(OnDayChange);
			Game.ctx.clock.onHourChange.Add(OnHourChange);

			Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityCreated);
		}

		/// <summary>
		/// Hooks are removed first so no handler runs on the nulled fields; after this, every
		/// member except Initialize would hit null collections.
		/// </summary>
		public void Release() {
			Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityCreated);

			Game.ctx.clock.onHourChange.Remove(OnHourChange);
			Game.ctx.clock.onDayChange.Remove(OnDayChange);

            // cleanup the caches
            _cacheTaskToPeepTemplate.Clear();
            _cachePeepToSupportTemplate.Clear();
            _cacheTemplateToTaskList.Clear();

            _pool.Release();
			_pool = null;

			_assigned.Clear();
			_assigned = null;

			ListUtil.Clear(_waiting);
			_waiting = null;
		}

		private void OnDayChange() {
			// Runs before the achievements hook, so that hook sees the history after the swap.
			data.SwapAndReset();

			Game.serv.achievements.OnAfterDailyServiceUpdate();
		}

		/// <summary>
		/// Hour cap that AddNewTask applies to every new task while any tutorial is running.
		/// </summary>
		readonly public float TUTORIAL_TASK_HOURS = 0.2f;

		/// <summary>
		/// Called once per hour change, so each action below runs at most once per in-game day.
		/// </summary>
		private void OnHourChange() {
			int hour = Game.ctx.clock.currentHourOfDay;

			if (hour == SUPPORT_TASK_PRUNING_HOUR) {
				PruneDeadAssignedTasksForMissingEntities();
			}

			if (hour == AUTORENOVATE_NIGHT_HOUR) {
				AutoRenovate();
			}
		}

		/// <summary>
		/// When the player builds an entity whose template is a service providing one task type,
		/// the timed-out record for that type is wiped, so IsServiceNeededAndTimedOut stops
		/// reporting it.
		/// </summary>
		public void OnEntityCreated(GameEvent gev) {
			var ent = Game.ctx.entityman.Find(gev.eid);
			if (ent != null) {
				var ttype = FindSingleSupportTaskProvidedByService(ent.config);

                // only service tasks
				if (ttype != SupportTaskType.None && SupportTask.IsTaskTypeService(ttype)) {
					EraseRecordOfTimedOutRequests(ttype);
				}
			}
		}

		/// <summary>
		/// Stops at the first type with a non-empty queue; a queue may still hold tasks whose
		/// target was removed, since pruning happens only during assignment.
		/// </summary>
		public bool IsAnyTaskWaiting(List<SupportTaskType> types) {
			foreach (var type in types) {
				int index = (int)type;
				if (index < TASK_TYPE_COUNT && _waiting[index].Count>0) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Linear scan of that type's queue and of every assigned task; here a targetid of 0 is not
		/// a wildcard and only matches a task whose target id is 0.
		/// </summary>
		public bool DoesTaskExist(SupportTaskType type, int targetid) {
			int index = (int)type;
			foreach (var task in _waiting[index]) {
				if (task.targetid == targetid) {
					return true;
				}
			}
			foreach (var task in _assigned.Values) {
				if (task.type == type && task.targetid == targetid) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// No duplicate check is made here; renovation callers use DoesTaskExist first. Example: a
		/// 3-hour request during a tutorial is cut to 0.2 hours before conversion to sim seconds.
		/// </summary>
		public void AddNewTask(SupportTaskType type, int targetid, float hours) {
            if (Game.serv.tutorial.IsAnyRunning) {
                hours = Math.Min(hours, TUTORIAL_TASK_HOURS);
            }
			var task = _pool.Allocate();
			task.type = type;
			task.targetid = targetid;
			task.durationsec = hours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			_waiting[(int)type].Enqueue(task);
			
			data.today.IncrementCount(SupportTaskHistory.TaskStatus.Added, type);
		}

		public bool IsTargetTaskWaiting(SupportTaskType type, int targetid) {
			// A targetid of 0 matches any task, so the call then just asks whether the queue for
			// that type is non-empty.
			return (int)type < _waiting.Count && _waiting[(int)type].Any(task => task.targetid == targetid || targetid == 0);
		}

		public bool IsTargetTaskAssigned(SupportTaskType type, int targetid) {
			// Only assigned tasks of this type count; a targetid of 0 matches every assigned task
			// of this type.
			return _assigned.Values.Any(task => task.type == type && (task.targetid == targetid || targetid == 0));
		}

		public bool IsTargetTaskAssignedOrWaiting(SupportTaskType type, int targetid) {
			return IsTargetTaskAssigned(type, targetid) || IsTargetTaskWaiting(type, targetid);
		}

		/// <summary>
		/// Only bumps today's TimedOut count; queues are untouched. These counts feed
		/// IsServiceNeededAndTimedOut.
		/// </summary>
		public void OnTaskTimeout(SupportTaskType type, int targetid) {
			data.today.IncrementCount(SupportTaskHistory.TaskStatus.TimedOut, type);
		}

		/// <summary>
		/// Queue has no removal by position, so the tasks are copied into tmp_tasks, the first
		/// match is dropped and the queue is rebuilt in the original order; only one matching task
		/// is removed and it is counted as Expired.
		/// </summary>
		public bool CancelNewTask(SupportTaskType type, int targetid) {
			var queue = _waiting[(int)type];
			tmp_tasks.AddRange(queue);
			bool matchFound = false;
			for (int i=0,iend=tmp_tasks.Count; i<iend; ++i) {
				if (tmp_tasks[i].type == type && tmp_tasks[i].targetid == targetid) {
					matchFound = true;
					tmp_tasks.RemoveAt(i);
					break;
				}
			}
			if (matchFound) {
				queue.Clear();
				for (int i = 0, iend = tmp_tasks.Count; i < iend; ++i) {
					queue.Enqueue(tmp_tasks[i]);
				}
				data.today.IncrementCount(SupportTaskHistory.TaskStatus.Expired, type);
			}
			tmp_tasks.Clear();
			return matchFound;
		}

		/// <summary>
		/// Worker existence and delivery ability are checked before any queue is touched; types are
		/// tried in list order, so earlier entries take priority.
		/// </summary>
		public bool AssignWaitingTask(List<SupportTaskType> types, int workerid) {
			// (!) This code is very defensive as it's referencing workerid which
			// very easily destroyed while trying to call it.
			var entity = Game.ctx.entityman.Find(workerid);
			if (entity == null || entity.components.peep == null || !entity.components.peep.CanPerformDeliveries()) {
				return false;
			}
			for (int i=0, iend=types.Count; i<iend; ++i) {
				if (TryAssignWaitingTask(types[i], workerid)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Pruning only drops leading tasks whose target is gone, so the task dequeued next always
		/// has a live target at this moment.
		/// </summary>
		private bool TryAssignWaitingTask(SupportTaskType type, int workerid) {
			var queue = _waiting[(int)type];
			PruneWaitingTasksForMissingEntities(queue);
			if (queue.Count == 0) {
				return false;
			}
			var task = queue.Dequeue();
			task.workerid = workerid;
			_assigned.Add(workerid, task);
			return true;
		}

		/// <summary>
		/// Returns null when the worker holds no task.
		/// </summary>
		public SupportTask GetAssignedTaskUnsafe(int workerid) {
			return _assigned.FindOrNull(workerid);
		}

		public bool HasAssignedTask(int workerid) {
			return _assigned.ContainsKey(workerid);
		}

		/// <summary>
		/// Success counts, applies the effect and frees the task; retry clears the worker and
		/// re-queues it at the back of its queue; with neither flag set the task only leaves the
		/// assigned set.
		/// </summary>
		public void FinishClaimedTask(Entity worker, bool success, bool retry) {
			var task = _assigned.FindOrNull(worker.id);
			if (task != null) {
				_assigned.Remove(worker.id);
				if (success) {
					data.today.IncrementCount(SupportTaskHistory.TaskStatus.Completed, task.type);
					ProcessSuccess(worker, task);
					DestroyTask(task);
				}
				else if (retry) {
					task.workerid = 0;
					_waiting[(int)task.type].Enqueue(task);
				}
			} else {
				Logger.Warning("Failed to find assigned task for "+worker.GetUniqueName());
			}
		}

		private void DestroyTask(SupportTask task) {
			_pool.Free(task);
		}

		//
		// task success processing
		//

		private void ProcessSuccess(Entity worker, SupportTask task) {
			var target = Game.ctx.entityman.Find(task.targetid);
			// If the target or worker is gone the effect is skipped, although the Completed count
			// was already incremented by the caller.
			if (target == null || worker == null) {
				return;
			}
			switch (task.type) {
				case SupportTaskType.TaskRepair:
                    target.components.path.Unbreak();
					break;
				case SupportTaskType.TaskBuild:
				case SupportTaskType.TaskBuildWall:
                    target.components.placement.FinishBuilding();
					break;
				case SupportTaskType.TaskRemove:
					target.components.placement.DeleteEntity(performedByWorker: true);
					break;
				case SupportTaskType.TaskRenovate:
					target.components.unit.SetGrime(0);
					break;
				case SupportTaskType.TaskTrashCollect:
					target.components.collector.FinishTrashDeliverTask(worker);
					break;
				case SupportTaskType.TaskTrashDestroy:
					target.components.collector.FinishTrashDestroyTask(worker);
					break;
				// Every task type not listed above is treated as a service delivery.
				default:
					ProcessServiceDeliverySuccess(worker, target, task);
					break;
			}
		}

		/// <summary>
		/// Needs the target to have a unit config and the worker to have a workplace; the unit
		/// records the completed request before the workplace's service component pays for the
		/// visit.
		/// </summary>
		private void ProcessServiceDeliverySuccess(Entity worker, Entity target, SupportTask task) {
			if (target == null || target.config.unit == null) {
				Logger.Error("Task target must be a unit: "+target);
				return;
			}

			var workplace = worker.components.peep.FindWorkplace();
			if (workplace == null) {
				Logger.Error("Can't find workplace for " + worker.GetUniqueName());
				return;
			}
			
			// target is where the history goes, return arms back to sender of delivery, give the cash
			target.components.unit.ProcessServiceRequestCompletion(task.type);
			if (workplace.components.service != null) {
				workplace.components.service.PayForVisit(worker);
			} else {
				Logger.Error("Walker peep has invalid workplace: " + workplace.GetUniqueName());
			}
		}

		//
		// UI counts
		//

		public bool IsServiceNeededAndTimedOut(SupportTaskType type, bool yesterday, bool today, int threshold=3) {
			int cy = data.yesterday.GetCount(SupportTaskHistory.TaskStatus.TimedOut, type);
			int ct = data.today.GetCount(SupportTaskHistory.TaskStatus.TimedOut, type);
			int count = (yesterday ? cy : 0) + (today ? ct : 0);
			return count > threshold;
		}

		/// <summary>
		/// True only when at least one entity exists of the service template that employs a peep
		/// performing this task type.
		/// </summary>
		public bool IsServiceUnitAvailable(SupportTaskType type) {
			var template = FindSupportTaskProvider(type);
			if (template == null) {
				return false;
			}
			var entities = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template.template);
			return entities != null && entities.Count > 0;
		}

		public void EraseRecordOfTimedOutRequests(SupportTaskType type) {
			data.yesterday.ClearCount(SupportTaskHistory.TaskStatus.TimedOut, type);
			data.today.ClearCount(SupportTaskHistory.TaskStatus.TimedOut, type);
		}

		//
		// cleanup
		//

		private void PruneWaitingTasksForMissingEntities(Queue<SupportTask> queue) {
			var em = Game.ctx.entityman;
			while (queue.Count > 0) {
				var task = queue.Peek();
				var entity = em.Find(task.targetid);
				if (entity != null) {
					break;
				}
				queue.Dequeue();
				DestroyTask(task);
			}
		}

		/// <summary>
		/// Scratch list; ids are collected first because removing from a Dictionary while
		/// enumerating its keys throws.
		/// </summary>
		private static List<int> s_missing = new List<int>();

		/// <summary>
		/// Removes and frees tasks whose assigned worker entity no longer exists.
		/// </summary>
		private void PruneDeadAssignedTasksForMissingEntities() {
			var em = Game.ctx.entityman;
			foreach (int workerid in _assigned.Keys) {
				var entity = em.Find(workerid);
				if (entity == null) {
					s_missing.Add(workerid);
				}
			}
			foreach (int workerid in s_missing) {
				var task = _assigned[workerid];
				_assigned.Remove(workerid);
				DestroyTask(task);
			}
			s_missing.Clear();
		}

		/// <summary>
		/// Scratch list used only by CancelNewTask and cleared after each use.
		/// </summary>
		private List<SupportTask> tmp_tasks = new List<SupportTask>(128);



		public void SetAutoRenovate (bool value) {
			data.autorenovate = value;
		}

		// cost function
		public Money GetRenovationCost(Entity entity) {
			var sz = entity.config.placement.size;
			var cost = (int)Game.serv.globals.settings.economy.renovatetilecost.Evaluate();
			return (Money)(cost * sz.x * sz.y);
		}

		/// <summary>
		/// SingleTenant and Auto have no case in CountNeedingRenovation, so they select nothing
		/// there; StartRenovate receives them as the requesting mode.
		/// </summary>
		public enum RenovationTargetType {
			SingleTenant=0,
			Offices,
			Restaurants,
			Retail,
			Apartments,
			All,
			Auto,
		}

		// here I'm finding continuing support for new renovation modes requires more
		// code updates than the single context (context const). Don't like it.
		public void CountNeedingRenovation (RenovationTargetType type, out Money cost, ref List<int> ids ) {
			ids.Clear();
			cost = (Money)0;
			foreach (var unit in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values) {
				if (!unit.data.unit.isGrimeEnoughToRenovate) continue;

				// do not double charge for renovation
				if (DoesTaskExist(SupportTaskType.TaskRenovate, unit.id)) continue;

				bool isValid = false;
				switch (type) {
					case RenovationTargetType.All:
						isValid = true;
						break;
					case RenovationTargetType.Apartments:
						isValid = unit.config.residence != null;
						break;
					case RenovationTargetType.Offices:
						isValid = unit.config.office != null;
						break;
					case RenovationTargetType.Restaurants:
						isValid = unit.config.service != null && unit.config.service.servicetype == ScoringType.Restaurant;
						break;
					case RenovationTargetType.Retail:
						isValid = unit.config.service != null && unit.config.service.servicetype == ScoringType.Retail;
						break;
				}

				if (!isValid) continue;

				cost += GetRenovationCost(unit);
				ids.Add(unit.id);
			}
		}

		/// <summary>
		/// Single-unit entry point; the entity is also the flyout target for the money display.
		/// </summary>
		public void StartRenovate (Entity entity) {
			var type = RenovationTargetType.SingleTenant;
			var eids = new List<int>();
			eids.Add(entity.id);
			StartRenovate(type, eids, entity);
		}

		/// <summary>
		/// Ids whose entity is gone get no task and add no cost; each live one gets a 3-hour
		/// renovate task, and the total goes to player.DoAdd with Reason.Renovations.
		/// </summary>
		public void StartRenovate(RenovationTargetType type, List<int> eids, Entity flyoutTarget = null) {
			// Add tasks, count total -- cash flyout target if singular, else abstract
			Money cost = (Money)0;

			for (int i = 0; i < eids.Count; i++) {
				// work out that cost
				var ent = Game.ctx.entityman.Find(eids[i]);
				if (ent != null) {
					Game.ctx.sim.support.AddNewTask(SupportTaskType.TaskRenovate, eids[i], 3);
					cost += GetRenovationCost(ent);
				}
			}

			if (flyoutTarget != null) {
				Game.ctx.sim.player.DoAdd(cost, Reason.Renovations, flyoutTarget);
			} else {
				Game.ctx.sim.player.DoAdd(cost, Reason.Renovations);
			}

			// Achievements are told whether the All mode was used, so Auto and single-unit
			// renovations both report false.
			Game.serv.achievements.OnAfterRenovateStarted(type == RenovationTargetType.All);
		}



		/// <summary>
		/// Scratch id list filled by AutoRenovate and passed straight to StartRenovate, then
		/// cleared.
		/// </summary>
		private static List<int> tmp_autoids = new List<int>();

		/// <summary>
		/// Runs only when the auto-renovate flag is on, and stops early if the player cannot spend
		/// the cost of a single tile.
		/// </summary>
		private void AutoRenovate () {
			if (!data.autorenovate) {
				return;
			}

			tmp_autoids.Clear();

			var perTile = (int)Game.serv.globals.settings.economy.renovatetilecost.Evaluate();
			if (!Game.ctx.sim.player.CanSpend((Money)perTile)) return;
			
			var cash = Game.ctx.sim.player.cash;
			var willSpend = (Money)0;

			// if it costs less than current cash, add each entity,
			// subtract the cost,
			var units = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe();
			foreach (var unit in units) {
				var entity = unit.Value;
				if (!entity.data.unit.isGrimeEnoughToRenovate) continue;
				
				// do not double charge for renovation
				if (DoesTaskExist(SupportTaskType.TaskRenovate, entity.id)) continue;
				
				var sz = entity.config.placement.size;
				int cost = perTile * sz.x * sz.y;
				// Keeps a unit only when cash plus the running total plus this unit's cost is not
				// below zero; a unit that fails is skipped and later units are still tested.
				if (cash + (willSpend + (Money)cost) >= (Money)0) {
					willSpend += (Money)cost;
					tmp_autoids.Add(entity.id);
				}
			}

			if (tmp_autoids.Count > 0) {
				// Ticker text is pluralized on the number of units and shows the summed amount.
				var msg = Loc.GetPluralized("ui.unitinfo.ren.ticker", tmp_autoids.Count, "num", tmp_autoids.Count, "amount", Loc.Money(willSpend));
				Game.ctx.hud.tickers.Add(new TickerEntryText(msg, 10f));
				StartRenovate(RenovationTargetType.Auto, tmp_autoids, null);
				tmp_autoids.Clear();
			}
		}

		//
		// Performance stats
		//

		public int GetServiceCountExceptBuilding() {
			int completed = data.yesterday.GetCountForAllTaskTypes(SupportTaskHistory.TaskStatus.Completed);
			int build = data.yesterday.GetCount(SupportTaskHistory.TaskStatus.Completed, SupportTaskType.TaskBuild);
			int wall = data.yesterday.GetCount(SupportTaskHistory.TaskStatus.Completed, SupportTaskType.TaskBuildWall);
			int remove = data.yesterday.GetCount(SupportTaskHistory.TaskStatus.Completed, SupportTaskType.TaskRemove);
			return completed - (build + wall + remove);
		}

		/// <summary>
		/// Two-step lookup from task type to peep template to service template name, then to the
		/// template object; null if any link is missing.
		/// </summary>
		public EntityTemplate FindSupportTaskProvider(SupportTaskType type) {
			var peepType = _cacheTaskToPeepTemplate.FindOrNull(type);
			if (peepType == null) {
				return null;
			}
			var typeName = _cachePeepToSupportTemplate.FindOrNull(peepType);
			if (typeName == null) {
				return null;
			}
			return Game.ctx.entityman.FindTemplate(typeName);
		}

		/// <summary>
		/// Only templates scored as Service with a workplace count; their worker template names are
		/// returned.
		/// </summary>
		private static List<string> GetServiceWorkerTemplatesOrNull(EntityTemplate tmpl) {
			if (tmpl.service != null && tmpl.service.servicetype == ScoringType.Service && tmpl.workplace != null) {
				return tmpl.workplace.workertemplates;
			}
			return null;
		}

		/// <summary>
		/// Returns the first cached type and warns when there are several; which one comes first
		/// follows the HashSet's enumeration order when the list was built.
		/// </summary>
		public SupportTaskType FindSingleSupportTaskProvidedByService(EntityTemplate tmpl) {
			var stt = _cacheTemplateToTaskList.FindOrNull(tmpl.template);
			if (stt == null || stt.Count == 0) {
				return SupportTaskType.None;
			}
			if (stt.Count != 1) {
				Logger.Warning("Got more than one service type for some npc attached to " + tmpl.template);
			}
			return stt[0];
		}

		/// <summary>
		/// Returns the cached list itself, or null for templates that are not service workplaces,
		/// so callers must not modify it.
		/// </summary>
		public List<SupportTaskType> FindAllProvidedSupportTasksUnsafe(EntityTemplate tmpl) {
			return _cacheTemplateToTaskList.FindOrNull(tmpl.template);
		}

		private void InitializeSupportTaskCaches() {
			_cacheTaskToPeepTemplate = new Dictionary<SupportTaskType, string>(new SupportTaskTypeEqualityComparer());
			_cachePeepToSupportTemplate = new Dictionary<string, string>();
			_cacheTemplateToTaskList = new Dictionary<string, List<SupportTaskType>>();

			var templates_peeps = Game.ctx.entityman.FindTemplatesWithConfig<PeepConfig>();
			foreach (var tmpl in templates_peeps.Where((tmpl) => tmpl.peep.tasktypes != null)) {
				foreach (var st in tmpl.peep.tasktypes) {
					_cacheTaskToPeepTemplate[st] = tmpl.template;
				}
			}

			var templates_services = Game.ctx.entityman.FindTemplatesWithConfig<ServiceConfig>();
			// Lazy query, enumerated by both loops below, so the filter runs twice.
			var templates_workplaces = templates_services.Where((tmpl) => GetServiceWorkerTemplatesOrNull(tmpl) != null);

			foreach (var tmpl in templates_workplaces) {
				foreach (var worktype in tmpl.workplace.workertemplates) {
					_cachePeepToSupportTemplate[worktype] = tmpl.template;
				}
			}
			foreach (var tmpl in templates_workplaces) {
				// A set collapses task types shared by several worker templates of the same
				// workplace.
				var hset = new HashSet<SupportTaskType>(new SupportTaskTypeEqualityComparer());
				foreach (var worktype in tmpl.workplace.workertemplates) {
					var tmpl_worker = Game.ctx.entityman.FindTemplate(worktype);
					if (tmpl_worker.peep != null && tmpl_worker.peep.tasktypes != null) {
						foreach (var tasktype in tmpl_worker.peep.tasktypes) {
							hset.Add(tasktype);
						}
					}
				}
				_cacheTemplateToTaskList[tmpl.template] = hset.ToList();
			}
		}

		//
		// Serialization
		//

		private ArrayList WaitQueueToList(SupportTaskType type, bool serializeWhenEmpty) {
			var queue = _waiting[(int)type];
			return (queue.Count > 0 || serializeWhenEmpty) ? new ArrayList(queue.ToList()) : null;
		}

		private ArrayList AssignedToList() {
			return new ArrayList(_assigned.Values.ToList());
		}

		/// <summary>
		/// Replaces the queue object for that type; entries that are not SupportTask are logged and
		/// skipped.
		/// </summary>
		private void FillQueueFromList(SupportTaskType type, ArrayList tasks) {
			var queue = new Queue<SupportTask>(tasks.Count);
			_waiting[(int)type] = queue;
			for (int i = 0; i < tasks.Count; i++) {
				var task = tasks[i] as SupportTask;
				if (task != null) {
					queue.Enqueue(task);
				} else {
					Logger.Warning("Unexpected queued task object: " + task);
				}
			}
		}

		/// <summary>
		/// Each task is keyed by its saved worker id; two tasks with the same worker id would make
		/// Add throw.
		/// </summary>
		private void FillAssignedFromList(ArrayList tasks) {
			_assigned.Clear();
			for (int i = 0; i < tasks.Count; i++) {
				var task = tasks[i] as SupportTask;
				if (task != null) {
					_assigned.Add(task.workerid, task);
				} else {
					Logger.Warning("Unexpected assigned task object: " + task);
				}
			}
		}

		/// <summary>
		/// Waiting queues are stored under the lowercase enum name of their type, assigned tasks
		/// under "_assigned" and history under "_data".
		/// </summary>
		public Hashtable Save() {
			var root = new Hashtable();
			for (int i = 0; i < TASK_TYPE_COUNT; i++) {
				var type = (SupportTaskType)i;
				var tasks = WaitQueueToList(type, false);
				if (tasks != null) {
					string key = type.ToString().ToLowerInvariant();
					root[key] = Game.serv.serializer.Serialize(tasks);
				}
			}
			root["_assigned"] = Game.serv.serializer.Serialize(AssignedToList());
			root["_data"] = Game.serv.serializer.Serialize(data);
			return root;
		}

		/// <summary>
		/// Each section is optional; a missing key leaves that part of the current state as it was.
		/// The parameter shadows the field, so the field is reached as this.data.
		/// </summary>
		public void Load(Hashtable data) {
			if (data.ContainsKey("_data")) {
				this.data = Game.serv.serializer.Deserialize<SupportTaskPersistedData>(data["_data"]);
			}
			if (data.ContainsKey("_assigned")) {
				FillAssignedFromList(Game.serv.serializer.Deserialize(data["_assigned"]) as ArrayList);
			}
			for (int i = 1; i < TASK_TYPE_COUNT; i++) {
				var type = (SupportTaskType)i;
				string key = type.ToString().ToLowerInvariant();
				if (data.ContainsKey(key)) {
					FillQueueFromList(type, Game.serv.serializer.Deserialize(data[key]) as ArrayList);
				}
			}
		}
	}
}
