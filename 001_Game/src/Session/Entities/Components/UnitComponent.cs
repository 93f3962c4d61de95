using System;
using System.Collections.Generic;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems.Requirements;
using Game.Systems.Values;
using Game.UI.Popups;
using Game.UI.Session;
using Game.Session;
using Game.Util;
using MideTra.Math;
using UnityEngine;

namespace Game.Session.Entities.Components
{
	/// <summary>
	/// Per-entity component for a rentable unit: rent and costs, satisfaction, service requests,
	/// utilities, grime, visitors, trash and move-out. Timers hang off alarms set in
	/// OnAfterEntityAdded and released in OnBeforeEntityRemoved.
	/// </summary>
	public class UnitComponent : BaseComponent
	{
		public UnitConfig config { get { return (UnitConfig) _baseConfig; } }

		private float moveOutHour;
		private float grimeCheckHour;
		private float trashGenHour;
		private float updateOffset;
		private AlarmId grimeAlarm;
		private AlarmId updateAlarm;
		private AlarmId trashGenAlarm;
		private AlarmId moveOutAlarm;
		private List<AlarmId> visitorAlarms;
		private bool _needToRefreshUtilityNotifs = false;
		private bool _needToRefreshSatisfaction = false;

		public UnitData data { get { return _entity.data.unit; } }

		public UnitComponent()
		{
			// Starts as a no-op so the delegate is never null when passed to Evaluate;
			// OnSatisfactionChange is added once the entity is live.
			_satCallback = (_1, _2) => {};
		}
		
		public Money GetRentFairMarketRate()
		{
			var gridPos = _entity.components.placement.GetGridPosition();
			
			//HANDLE GET RENT FOR INVALID INSTANCE DATA
			if (data.instance == null)
			{
				return UnitConfig.GetRentMarketRate(gridPos, entity.config, null);
			}

			return UnitConfig.GetRentMarketRate(gridPos, data.instance);
		}
		
		public Money GetRentContractualBase()
		{
			return _entity.data.unit.rent;
		}

		public Money GetRentContractualActuallyPaid()
		{
			Money rent = _entity.data.unit.rent;
			float rentWithMod = rent * _entity.data.unit.rentmod;
			float stewardMult = Game.ctx.sim.economy.FindRentMultiplierForEntity(entity);
			return new Money(rentWithMod * stewardMult);
		}

		public Money GetBuildCost()
		{
			if (Game.serv.globals.settings.cheats.ignoreallrequirements)
			{
				return 0;
			}
			var gridPos = _entity.components.placement.GetGridPosition();
			return UnitConfig.GetBuildCost(gridPos, _entity.config);
		}

		public Money GetOperatingExpenses()
		{
			return (Money) config.opx.Evaluate(_entity);
		}

		public void SetRentMultiplier(float rentmod)
		{
			_entity.data.unit.rentmod = rentmod;
		}

		public void SetGrime(float grime)
		{
			grime = UnityEngine.Mathf.Clamp01(grime);
			_entity.data.unit.grime = grime;
			_entity.components.sprite.SetGrimeAlphaFromGrime(grime, UnitConfig.GRIME_REPAIR_THRESHOLD);
		}

		public override void OnAfterEntityAdded(bool loaded)
		{
			base.OnAfterEntityAdded(loaded);

			// Hours come from fixed salts hashed against the entity id, so each unit keeps the
			// same stable hour every session and units spread out instead of firing together. A
			// hash of 0.5 gives hour 12.
			moveOutHour = entity.components.ident.ConvertIdToHashFloat(456u) * 24;
			grimeCheckHour = entity.components.ident.ConvertIdToHashFloat(465u) * 24;
			updateOffset = entity.components.ident.ConvertIdToHashFloat(654u);
			
			// updateOffset staggers the hourly and per-second updates across units; the visitor
			// windows and trash hour are shifted by the same offset.
			updateAlarm = Game.ctx.clock.ScheduleHourlyAlarm(updateOffset, DoHourlyUpdate);
			if (config.visitors != null)
			{
				visitorAlarms = new List<AlarmId>();
				for (int i = 0; i < config.visitors.Count; i++)
				{
					var visitor = config.visitors[i];
					// The visitor variable is declared inside the loop, so each lambda captures
					// its own config entry, not the last one.
					AlarmId v = Game.ctx.clock.ScheduleHourlyAlarmRange(visitor.time.from+updateOffset, visitor.time.to+updateOffset, () => this.MakeSpawnRequests(visitor));
					visitorAlarms.Add(v);
				}
			}

			if (config.grimeenabled)
			{
				grimeAlarm = Game.ctx.clock.ScheduleDailyAlarm(grimeCheckHour, DoGrimeUpdate);
			}

			if (config.trashproduced != null)
			{
				// A trash hour of 0 stays at midnight without the offset; any other hour is
				// shifted by updateOffset, so hour 8 with offset 0.3 fires at 8.3.
				trashGenHour = config.trashhour != 0 ? config.trashhour+updateOffset : 0;
				trashGenAlarm = Game.ctx.clock.ScheduleDailyAlarm(trashGenHour, DoDailyTrashGeneration);
			}
			_satCallback += OnSatisfactionChange;

			// Need to do this the next frame to ensure all populates calls before this go out
			// Otherwise, the notification count does not update the frame of construction
			_needToRefreshUtilityNotifs = !loaded;

			_entity.components.sprite.SetGrimeAlphaFromGrime(_entity.data.unit.grime, UnitConfig.GRIME_REPAIR_THRESHOLD);
		}

		public override void OnBeforeEntityRemoved(bool shutdown)
		{
			base.OnBeforeEntityRemoved(shutdown);
			
			_satCallback -= OnSatisfactionChange;
			// Every alarm, including the hourly and range ones, is released through
			// UnscheduleDailyAlarm.
			Game.ctx.clock.UnscheduleDailyAlarm(ref updateAlarm);
			if (config.visitors != null)
			{
				// visitorAlarms is only created when config.visitors is non-null, so the same
				// check guards this loop.
				for (int i = 0; i < visitorAlarms.Count; i++)
				{
					var v2 = visitorAlarms[i];
					Game.ctx.clock.UnscheduleDailyAlarm(ref v2);
				}
				visitorAlarms.Clear();
			}
			if (config.grimeenabled)
			{
				Game.ctx.clock.UnscheduleDailyAlarm(ref grimeAlarm);
			}
			if (config.trashproduced != null)
			{
				Game.ctx.clock.UnscheduleDailyAlarm(ref trashGenAlarm);
			}
			// moveOutAlarm only exists while the unit is in danger, so it may be null here.
			if (!moveOutAlarm.isNull)
			{
				Game.ctx.clock.UnscheduleDailyAlarm(ref moveOutAlarm);
			}
		}
		
        private System.Action<ISmartValueModifier, float> _satCallback = (_1, _2) => {};

		public void UpdateSatisfaction(bool immediate)
		{
			if (immediate)
			{
				UpdateSatisfactionNow();
			}
			else
			{
				_needToRefreshSatisfaction = true;
			}
		}

		// NOTE: You likely want to call UpdateSatisfaction(false) to have a 
		// simpler call graph.
		//
		// This method is separate so that in the Entity Load case, we 
		// can forcibly recalc the value immediately (otherwise, there would
		// be a one frame delay, which would cause some problems, such as
		// coming back to a game and not immediately having things not light up)
		private void UpdateSatisfactionNow()
		{
			// Reasons are cleared first; the Evaluate callback and ComputeFailedRequirements then
			// fill them again for this pass.
			_entity.data.unit.ClearSatReasons();
			float sat = config.satisfaction.Evaluate(_entity, _satCallback);

			// Check for failed reqs
			var failedReqs = ComputeFailedRequirements(_entity);
			
			// Reduce satisfaction due to daily/hourly service tasks  not being fulfilled
			// All these are ADDS, the scale for the happiness is from like -3 to 3
			float servicereqs = ComputeServiceRequestPenalty();
			
			// Total happiness value
			float val = sat + failedReqs + servicereqs;

			if (Game.serv.globals.settings.cheats.forcehappy)
			{
				val = 1;
			}

			// Only the goal is set here; satvalue.current moves toward it in the hourly
			// satvalue.Update, and IsInDangerOfMovingOut reads current, not the goal.
			_entity.data.unit.satvalue.SetGoal(val);

			if (_entity.components.notif != null)
			{
				var hasNotif = _entity.components.notif.IsAdded(NotifType.UnitUpset);
				var inDangerOfMovingOut = IsInDangerOfMovingOut();

				if (!hasNotif && inDangerOfMovingOut)
				{
					_entity.components.notif.Add(NotifType.UnitUpset);
					OneTimeHintUtil.ShowHint("hints.unit.upset", _entity);
				}
				if (hasNotif && !inDangerOfMovingOut)
				{
					_entity.components.notif.Remove(NotifType.UnitUpset);
				}
			}
		}

		public void PopulateFromRecipe(UnitInstanceData data)
		{
			_entity.data.unit.instance = data;
		}

        // Do updates which need to happen faster than once a sim second
        public void Update()
        {
            // Only runs on frames where the sim second ticked, shifted per unit by updateOffset.
            if (Game.ctx.clock.DidSimSecondChangeOnLastFrame(updateOffset))
            {
                DoSecondUpdate();
            }
        }

        private void DoSecondUpdate()
        {
			// A utility refresh also forces a satisfaction refresh, since requirement checks feed
			// utility state. The satisfaction pass runs before the notif pass.
			_needToRefreshSatisfaction = _needToRefreshSatisfaction || _needToRefreshUtilityNotifs;
            if (_needToRefreshSatisfaction)
            {
                _needToRefreshSatisfaction = false;
				// NOTE: This will handle updating utility notifs due to the chain
				// Of calls UpdateSatisfactionNow -> ComputeFailedRequirements
                UpdateSatisfactionNow();
            }

            if (_needToRefreshUtilityNotifs)
            {
                _needToRefreshUtilityNotifs = false;
                UpdateUtilityNotifs();
            }
        }

		private void DoHourlyUpdate()
		{	
			//only apply satisfaction status if node is enabled
			if (!_entity.enabled) { return; }

			//apply service reqs satisfactions only for nodes which need said service
			if (_entity.config.unit.needservices != null) {
				TryAddNewServiceRequests();
				UpdateExpiredServiceRequests(); // Need to call even when no requirements for the entity to be able to remove from the group correctly
			}

			_entity.data.unit.satvalue.Update();

			bool inDangerOfMovingOut = IsInDangerOfMovingOut();
			// The move-out alarm is armed only while in danger and removed as soon as the unit
			// recovers, so MoveOut only rolls on days the unit is still upset.
			if (inDangerOfMovingOut && moveOutAlarm.isNull)
			{
                moveOutAlarm = Game.ctx.clock.ScheduleDailyAlarm(moveOutHour, MoveOut);
            }
            if (!inDangerOfMovingOut && !moveOutAlarm.isNull)
			{
				Game.ctx.clock.UnscheduleDailyAlarm(ref moveOutAlarm);
            }
		}

		private void DoGrimeUpdate()
		{
			if (!_entity.enabled) { return; }
			var trafficHeatmap = Game.ctx.board.heatmaps.GetHeatmap(HeatmapType.trafficHeatmap);
			float maxTraffic = 0.0f;
			
			// Wear uses the busiest footprint cell, not the average.
			_entity.components.placement.ForEachFootprintPosition((GridPos gridPos) =>
			{
				float traffic = trafficHeatmap.GetValue(gridPos);
				if (traffic>maxTraffic) maxTraffic = traffic;
			}, false);

			float multiplier = Game.serv.globals.settings.cheats.grimemultiplier;
			
			// With age wear 0.01, traffic wear 0.05, max traffic 2 and multiplier 1, grime rises
			// by 0.11 a day, and SetGrime clamps it to 0..1.
			float grimeIncr = (config.dailyagewear + config.dailytrafficwear*maxTraffic) * multiplier;
			float grime = _entity.data.unit.grime + grimeIncr;
			SetGrime(grime);
		}

		
		public string GetInstanceOrCategoryName()
		{
			var instanceData = _entity.data.unit.instance;
			return instanceData == null ? config.GetLocalizedCategoryOrName() : instanceData.name;
		}

		private void OnSatisfactionChange(ISmartValueModifier mod, float delta)
		{
			if (delta != 0)
			{
				var resasonAwareModifier = mod as ISatisfactionModifier;
				if (null != resasonAwareModifier)
				{
					SatisfactionReason reason = resasonAwareModifier.GetReason();
					// Only the last nonzero delta per reason is kept; a later modifier with the
					// same reason overwrites an earlier one.
					_entity.data.unit.satreasons[(int) reason] = delta;
				}
			}
		}

		public float ComputeFailedRequirements(Entity caller)
		{
			if (null == _entity.config.placement.reqs)
			{
				return 0;
			}
			
			float satDelta = 0;
			var reqs = _entity.config.placement.reqs;
			// Only IGameStateRequirement entries count; other requirement types are skipped. Each
			// failure adds its own offset.
			for (int i = 0, n = reqs.Count; i < n; i++)
			{
				var reqObj = reqs[i];
				var gameReq = reqObj as IGameStateRequirement;
				if (null != gameReq && !gameReq.IsSatisfied(caller))
				{
					float colGroupSatOffset = gameReq.SatisfactionOffsetOnFailure();
					satDelta += colGroupSatOffset;
				}
			}
			
			// If we set this reason, it doesn't count against us 
			if (0 != satDelta)
			{
				_entity.data.unit.satreasons[(int) SatisfactionReason.ReasonPlacementReq] = satDelta;
			}
			return satDelta;
		}

		public void GetFailedRequirementsStrings(Entity caller, IList<string> list, string prefix)
		{
			if (null == _entity.config.placement.reqs)
			{
				return;
			}
			
			var reqs = _entity.config.placement.reqs;
			for (int i = 0, n = reqs.Count; i < n; i++)
			{
				var reqObj = reqs[i];
				var gameReq = reqObj as IGameStateRequirement;
				if (null != gameReq && !gameReq.IsSatisfied(caller))
				{
					var explanation = gameReq.Explain();
					if (explanation.visible)
					{
						list.Add(prefix+explanation.text);
					}
				}
			}
		}

		public Money GetEvictionCost()
		{
			var baseFee = config.evict.basefee;
			// The paid rent includes rentmod and the economy multiplier, so eviction cost follows
			// what the tenant actually pays.
			float rent = GetRentContractualActuallyPaid();
			// With base fee 100, rent 50 and rentpercent 20, the cost is 110. It is returned
			// negated as a player balance change.
			Money cost = (Money)(baseFee + rent * (config.evict.rentpercent / 100f));
			return -cost;
		}

		public bool CanEvict()
		{
			return Game.ctx.sim.player.CanSpend(GetEvictionCost());
		}

		public void StartEviction()
		{
			bool canAffordEvict = CanEvict();
			Money cost = GetEvictionCost();

			if (cost != 0)
			{
				if (canAffordEvict)
				{
					float prestigePenalty = !_entity.components.prestige 
						? 0 : _entity.components.prestige.FindMoveOutPenalty(true);
					string locKey = (prestigePenalty < 0 ? "ui.info.eviction.costplus" : "ui.info.eviction.cost");
					string message = global::Game.Services.Loc.Get(locKey, "cost", global::Game.Services.Loc.Money(cost), "prestige", prestigePenalty);
					OkCancelPopup.Show(message, OnEvictConfirm);
				}
				else
				{
					string message = global::Game.Services.Loc.Get("ui.info.eviction.fail", "cost", global::Game.Services.Loc.Money(cost)); ;
					OkPopup.Show(message);
				}
			}
			else
			{
				string message = global::Game.Services.Loc.Get("ui.info.destroy");
				OkCancelPopup.Show(message, OnEvictConfirm);
			}
		}

		private void OnEvictConfirm()
		{
			// Affordability is checked again on confirm, because money can change while the popup
			// is open.
			bool canAffordEvict = CanEvict();

			if (canAffordEvict)
			{
				PayAndEvict();
			}
		}

		private void PayAndEvict()
		{
			Money cost = GetEvictionCost();
			
			if (cost != 0)
			{
				Game.ctx.sim.player.DoAdd(cost, Reason.OtherOneTimeExpense, _entity);
			}

			VfxUtil.MaybeSpawnBuildFx(entity.config, entity.components.placement.GetGridPosition());

			entity.components.placement.MoveOutAndReplaceWithTrash(true, PlacementComponent.MoveOutType.Evicted);
		}
		
		public void SaveStatsOnMoveIn()
		{
			// Rent is locked at the market rate when the tenant moves in; later market changes
			// leave the contract unchanged.
			_entity.data.unit.rent = GetRentFairMarketRate();
			_entity.data.unit.moveintimestamp = Game.ctx.clock.elapsedSimSeconds;
		}

		public bool IsInDangerOfMovingOut()
		{
			// With no threshold configured, the threshold is 0, so danger means current
			// satisfaction below zero.
			float threshold = _entity.config.unit.moveout.threshold?.Evaluate(_entity) ?? 0;
			return _entity.data.unit.satvalue.current < threshold;
		}
		
		public void MoveOut()
		{
			// If the tutorial state isn't running, this means that they are temporarily idle; basically force a wait
			// Hack to ensure units don't move out because the player is doing the tutorial; we don't want to pause simulation forever
			if (Game.serv.tutorial.IsAnyRunning)
			{
				return;
			}
			if (Game.serv.globals.settings.cheats.ignoremodifiers)
			{
				return;
			}
			
			float prob = entity.config.unit.moveout.dailyprob?.Evaluate(_entity) ?? 0;
			// The roll uses the entity's own RNG, so a given unit's outcomes follow its own
			// sequence.
			bool shouldMoveOut = (entity.data.ident.rng.GenerateFloat() < prob);
			if (shouldMoveOut)
			{
				entity.components.placement.MoveOutAndReplaceWithTrash(true, PlacementComponent.MoveOutType.LeftUnhappy);
			}
		}

		public bool DoesNeedService(SupportTaskType type)
		{
			if (config.needservices == null)
			{
				return false;
			}
			foreach (var service in config.needservices)
			{
				if (service.tasktype == type)
				{
					return true;
				}
			}
			return false;
		}
		
		// The workplace must be open, and we also don't count towards businesses as
		// open when we are being built - this causes annoying flyouts!
		public bool IsUnitBusinessOpen()
		{
			return _entity.components.workplace.IsDuringBusinessHoursNow() && !_entity.components.placement.NeedsToBeBuilt();
		}
		
		// Support service tasks

		// Try to add new support requests. This is called on hour update.
		public void TryAddNewServiceRequests()
		{
			if (config.needservices == null)
			{
				return;
			}
			
			foreach (var service in config.needservices)
			{

				// Don't bother, we are not even built yet
				if (_entity.components.placement.NeedsToBeBuilt())
				{
					continue;
				}

				// Did we somehow misconfigure? Would cause a crash when checking if open
				if (service.businesshoursonly && !_entity.components.workplace)
				{
					Logger.Warning(service.tasktype + " is set to businesshoursonly, so it must be targeting a business, failed for " + _entity.GetUniqueName());
					continue;
				}

				// Should we stop this time (because we can only get requests during work)
				if (service.businesshoursonly && ! _entity.components.workplace.IsDuringBusinessHoursNow())
				{
					continue;
				}

				// Should we request this task, per the probability again by RNG
				float rng = _entity.data.ident.rng.GenerateFloat();
				// A request is made when the roll is at or below the probability. A probability of
				// 1 always passes, and 0 passes only on an exact zero roll.
				if (rng > service.probability)
				{
					continue;
				}

				// Check if already waiting for this service
				if (AlreadyWaitingForService(service.tasktype))
				{
					continue;
				}

				// Add the request
				AddServiceRequest(service.tasktype, service.workhours, service.timeouthours, service.timeouteffect);
			}
		}

		public bool AlreadyWaitingForService(SupportTaskType type)
		{
			List<ServiceRequestData> servicereqs = data.servicereqs;
			for (int i = 0, n = servicereqs.Count; i < n; i++)
			{
				if (servicereqs[i].type == type)
				{
					return true;
				}
			}
			return false;
		}

		public void AddServiceRequest(SupportTaskType type, float workhours, float timeoutHours, float failureHappyDelta)
		{
			float now = Game.ctx.clock.elapsedSimSeconds;
			float timeout = now + timeoutHours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			// A request stays for 48 sim hours after its timeout before it is cancelled and
			// removed, and it keeps its penalty during that time.
			float killtime = timeout + (GameClock.SIM_SECONDS_PER_CALENDAR_HOUR * 48);
			ServiceRequestData req = ServiceRequestData.pool.Allocate();
			req.Set(type, now, timeout, killtime, failureHappyDelta);
			data.servicereqs.Add(req);
			
			Game.ctx.sim.support.AddNewTask(type, _entity.id, workhours);
		}

		public void ProcessServiceRequestCompletion(SupportTaskType type)
		{
			for (int i = 0, n = data.servicereqs.Count; i < n; i++)
			{
				var req = data.servicereqs[i];
				if (req.type == type)
				{
					// Only the first request of that type is removed. TryAddNewServiceRequests
					// allows one request per type at a time.
					data.servicereqs.RemoveAt(i);
					ServiceRequestData.pool.Free(req);
					return;
				}
			}
		}

		public void UpdateExpiredServiceRequests()
		{
			bool changed = false;
			float now = Game.ctx.clock.elapsedSimSeconds;
			// The loop walks backward so RemoveAt does not skip entries.
			for (int i = data.servicereqs.Count - 1; i >= 0; i--)
			{
				var req = data.servicereqs[i];
				bool longexpired = now > req.killtime;
				bool expired = now > req.timeout;
				// lastcheck starts before the timeout, so the timeout effect fires only on the
				// first hourly check after expiry.
				bool newlyExpired = expired && req.lastcheck < req.timeout;
				req.lastcheck = now; // kind of a hack..
				if (expired)
				{
					if (expired && !longexpired)
					{
						changed = changed ? true : newlyExpired;
					}
					// Do effect once
					if (newlyExpired)
					{
						Game.ctx.sim.support.OnTaskTimeout(req.type, _entity.id);
						Game.ctx.hud.flyouts.MakeSimpleTextFlyout(_entity, global::Game.Services.Loc.Get("ui.icon.unitsad"), Color.white, 1, 30);
					}
					if (longexpired)
					{
						Game.ctx.sim.support.CancelNewTask(req.type, _entity.id);
						data.servicereqs.RemoveAt(i);
						ServiceRequestData.pool.Free(req);
						changed = true;
					}
				}
			}
			if (changed)
			{
				UpdateSatisfaction(false);
			}
		}

		public float ComputeServiceRequestPenalty()
		{
			float now = Game.ctx.clock.elapsedSimSeconds;
			float penalty = 0;
			for (int i = 0, n = data.servicereqs.Count; i < n; i++)
			{
				var req = data.servicereqs[i];
				// Every timed-out request still in the list adds its penalty, including those past
				// timeout but not yet removed.
				if (now > req.timeout)
				{
					penalty += req.failurepenalty;
				}
			}
			return penalty;
		}

		public void FindTimedOutRequests(ref HashSet<SupportTaskType> hashset)
		{
			float now = Game.ctx.clock.elapsedSimSeconds;
			for (int i = 0, n = data.servicereqs.Count; i < n; i++)
			{
				var req = data.servicereqs[i];
				if (now > req.timeout)
				{
					hashset.Add(req.type);
				}
			}
		}

		// Utility services

		private void UpdateUtilityNotifs()
		{
			if (!entity.enabled || null == entity.config.unit.needutilities || entity.components.placement.NeedsToBeBuilt())
			{
				return;
			}

			if (Game.serv.globals.settings.cheats.ignoremodifiers)
			{
				return;
			}
			
			if (null == entity.components.notif)
			{
				Logger.Error("Entity missing a notif component! " + entity.GetUniqueName());
				return;
			}

			var claims = entity.config.unit.needutilities;
			var actual = data.utilities;
			
			for (int i = 0, n = claims.Count; i < n; i++)
			{
				var claim = claims[i];
				var actualIndex = actual.IndexOfUtilityValuePair(claim.type);
				var current = new UtilityValuePair { type = claim.type, value = 0 };
				if (actualIndex >= 0)
				{
					current = actual[actualIndex];
				}
				
				// A missing entry counts as value 0, so any positive claim without one shows the
				// low-value notif.
				bool lowvalue = current.value < claim.value;
				bool noconn = claim.value > 0 && !IsConnectedToUtilities(claim.type);

				ShowOrHideNotif(lowvalue, claim.type, InfrastructureManager.UTIL_MISSING_NOTIFS);
				ShowOrHideNotif(noconn, claim.type, InfrastructureManager.CONN_MISSING_NOTIFS);
			}
		}

		private void ShowOrHideNotif(bool shouldShow, RangeType rangeType, Dictionary<RangeType, NotifType> dict)
		{
			var notif = dict.FindOrDefault(rangeType, NotifType.None);
			var isShowing = _entity.components.notif.IsAdded(notif);
			if (shouldShow != isShowing)
			{
				_entity.components.notif.Toggle(notif, shouldShow);
			}
		}

		// Check if any utility is not connected. 
		public bool AreAllUtilityNeedsSatisfied()
		{
			List<UtilityValuePair> claims = config.needutilities;
			
			if (null == claims)
			{
				return true;
			}
			
			for (int i = 0, n = claims.Count; i < n; i++)
			{
				var type = claims[i].type;
				if (!HasNeededUtility(type) || !IsConnectedToUtilities(type))
				{
					return false;
				}
			}
			
			return true;
		}

		public bool HasNeededUtility(RangeType type)
		{
			float needed = GetUtilityNeeded(type);
			float claimed = GetUtilityClaimed(type);
			return claimed >= needed;
		}

		// Do I have an active pipe adjacent to me
		public bool IsConnectedToUtilities(RangeType type)
		{
			if (!_entity.enabled)
			{
				return false;
			}

			return IsConnectedToUtilitiesImpl(type);
		}

		private bool IsConnectedToUtilitiesImpl(RangeType type)
		{
			var infra = Game.ctx.sim.infra;
			var topleft = _entity.components.placement.GetGridPosition();
			var size = _entity.config.placement.size;
			var tmp = topleft;
			// Scans the full placement rectangle from the top-left corner and stops at the first
			// cell with an active pipe.
			for (int y = topleft.y, ye = topleft.y+size.y; y < ye; ++y)
			{
				tmp.y = y;
				for (int x = topleft.x, xe = topleft.x+size.x; x < xe; ++x)
				{
					tmp.x = x;
					if (infra.DoesHaveActivePipe(type, tmp))
					{
						return true;
					}
				}
			}
			return false;
		}

		public void ResetClaimedUtilities()
		{
			data.utilities.Clear();
		}

		public float GetUtilityNeeded(RangeType type)
		{
			var claims = config.needutilities;
			if (null != claims)
			{
				for (int i = 0, n = claims.Count; i < n; i++)
				{
					var v = claims[i];
					if (v.type == type)
					{
						return claims[i].value;
					}
				}
			}
			return 0;
		}

		// Forcibly set the amount of the connected but we can't have
		// an explicit set because maybe it is missing
		public float GetUtilityClaimed(RangeType type)
		{
			var claimed = data.utilities;
			for (int i = 0, n = claimed.Count; i < n; i++)
			{
				var v = claimed[i];
				if (v.type == type)
				{
					return claimed[i].value;
				}
			}
			return 0;
		}
		
		public void SetUtilityClaimed(RangeType type, float value)
		{
			bool found = false;
			var claimed = data.utilities;
			// The !found test stops the loop right after a RemoveAt, so the shifted list is not
			// walked with a stale count.
			for (int i = 0, n = claimed.Count; !found && i < n; i++)
			{
				if (claimed[i].type == type)
				{
					// A zero value removes the entry, so data.utilities never stores zeros.
					if (value == 0)
					{
						claimed.RemoveAt(i);
					}
					else
					{
						claimed[i] = new UtilityValuePair { type = type, value = value };
					}
					found = true;
				}
			}
			if (!found && value != 0)
			{
				claimed.Add(new UtilityValuePair { type = type, value = value });
				found = true;
			}

			_needToRefreshUtilityNotifs = true;
		}

		// Visitors
		private void MakeSpawnRequests(VisitorRequestConfig visitor)
		{
			var rng = _entity.data.ident.rng;
			// The range alarm is checked against the raw interval without updateOffset, so a unit
			// with a large offset can lose calls near the window end.
			if (! visitor.time.InsideInterval(Game.ctx.clock.currentHourOfDayF))
			{
				return;
			}

			// Don't bother, we are not even built yet
			if (_entity.components.placement.NeedsToBeBuilt())
			{
				return;
			}
			
			// Each of hourlycount slots rolls on its own, so the spawns per hour can be anywhere
			// from 0 to hourlycount.
			for (int i = 0; i < visitor.hourlycount; i++)
			{
				// Must be by chance too
				float rng1 = rng.GenerateFloat();
				if (rng1 < visitor.probability)
				{
					Game.ctx.sim.spawners.RequestVisitor(new VisitorSpawnRequest(entity.id, visitor.template));
				}
			}
		}

		public TrashTransferResult GetTrashResult(TrashType type)
		{
			return ListUtil.GetWithAutofill(data.trashdelivery, (int)type, TrashTransferResult.Ok);
		}

		public void SetTrashResult(TrashType type, TrashTransferResult result)
		{
			ListUtil.SetWithAutofill(data.trashdelivery, (int)type, result, TrashTransferResult.Ok);
		}

		public bool DidTrashResultFail(TrashType type)
		{
			return TrashTransferResult.Ok != GetTrashResult(type);
		}

		private void DoDailyTrashGeneration()
		{
			if (false == entity.enabled)
			{
				return;
			}
			
			// Residential also need to check they have a resident to make trash..
			// This is a good definition of occupancy for residential - have at least
			// one resident - for a leased building, the ownership of the building changes, but
			// not the residents.
			if (entity.components.residence && !entity.components.residence.HasResidents)
			{
				return;
			}

			// NOTE: Currently only 1 trash generation is setup but we still loop through for future extension in case we need to
			for (int i = 0, n = config.trashproduced.Count; i < n; i++)
			{
				var amount = config.trashproduced[i];
				float rng = entity.data.ident.rng.GenerateFloat();
				if (rng < amount.probability)
				{
					TryProduceTrash(amount.item, amount.amount);
				}
			}
			
			UpdateSatisfaction(false);
		}

		/// <summary>
		/// The static scratch list and RNG are shared by all units; the list is cleared after each
		/// use.
		/// </summary>
		private static List<Entity> tmp_bins = new List<Entity>();
		private static IRandom tmp_rand = new Xorshift();
		
		private void TryProduceTrash(TrashType type, int amount)
		{
			CollectorComponent.PopulateWithAvailableBins(_entity, type, tmp_bins);

			if (tmp_bins.Count > 1)
			{
				// Seeding with the entity id gives the same bin order every time for a given unit,
				// while different units start from different bins.
				tmp_rand.Init((uint) _entity.id);
				tmp_rand.Shuffle(tmp_bins);
			}

			var result = DidAnyBinConsumeTrash(type, amount, tmp_bins);
			tmp_bins.Clear();
			
			SetTrashResult(type, result);
			if (TrashTransferResult.Ok != result)
			{
				Game.ctx.hud.flyouts.MakeSimpleTextFlyout(_entity, global::Game.Services.Loc.Get("ui.icon.unitsad"), Color.white, 1, 30);
			}
		}
		
		private TrashTransferResult DidAnyBinConsumeTrash(TrashType type, int amount, List<Entity> bins)
		{
			for (int i = 0, n = bins.Count; i < n; i++)
			{
				var bin = bins[i];
				if (bin.components.collector.TryConsumeTrash(type, amount))
				{
					return TrashTransferResult.Ok;
				}
			}

			// No bins at all reports NoUnitsAvailable; bins that exist but all refused report AllUnitsFull.
			return bins.Count == 0 ? TrashTransferResult.NoUnitsAvailable : TrashTransferResult.AllUnitsFull;
		}
	}
}
