/*
 * Runs the tower's daily business simulation on clock ticks: at one hour of each day it posts
 * rent, operating expenses, loan payments and utilities to the player, and at another it
 * recomputes tower score goals and every unit's satisfaction. Player build and destroy events also
 * rescore the tower and, when the entity has a dock config, set a dirty flag so the next tick
 * reassigns loading-dock bays from providers to consumers. Initialize must run before any tick
 * because it creates the score, dock and listener objects and subscribes the handlers, and Release
 * undoes that. Save and Load persist only the score and dock allocation.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using MideTra.Util;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Util;
using Game.Session.Entities;
using Game.Session.Entities.Components;

namespace Game.Session.Sim
{
    public class BusinessManager : ISaveLoadProvider, SubManager<SimManager>
    {
        // Internal score state.
        private const float MONEY_UPDATE_HOUR = 0.01f;
        /// <summary>
        /// Hour of day at which satisfaction and tower score goals are refreshed; it comes later in
        /// the day than the money update, so rent and expenses are posted before satisfaction
        /// changes that day.
        /// </summary>
        private const float SATISFACTION_UPDATE_HOUR = 1;

        // Our numeric score goal for movein.
        public TowerScore score;

        // Loading dock data.
        public LoadingDockAllocation docks;

        /// <summary>
        /// Scratch lists reused by RefreshLoadingDocks so each refresh does not allocate; they must
        /// be empty on entry because the refresh appends to them with AddRange.
        /// </summary>
        List<Entity> tmp_dockproviders = new List<Entity>(16);
        List<Entity> tmp_dockconsumers = new List<Entity>(128);

        /// <summary>
        /// Raised right before and right after the daily money update, so other systems can act
        /// around the rent and expense postings.
        /// </summary>
        public Listeners BeforeDailyRevUpdate;
        public Listeners AfterDailyRevUpdate;
        /// <summary>
        /// Raised every time UpdateTowerScoreGoals has rewritten score.scores.
        /// </summary>
        public Listeners OnTowerScoresUpdated;

        /// <summary>
        /// Result of GetDailyUnitStats: whole days of the oldest unit and the counts of units at or
        /// above the two happiness thresholds.
        /// </summary>
        public struct DailyUnitStats
        {
            public int oldestUnitAge;
            public int countHappy;
            public int countVeryHappy;
        }

        /// <summary>
        /// Set by any event that may change dock coverage; OnClockTick clears it and runs one full
        /// dock refresh, so several events within one frame cost a single refresh.
        /// </summary>
        bool _docksDirty = false;

        public void Initialize(SimManager sim)
        {
            score = new TowerScore();
            docks = new LoadingDockAllocation();

            BeforeDailyRevUpdate = new Listeners();
            AfterDailyRevUpdate = new Listeners();
            OnTowerScoresUpdated = new Listeners();

            Game.ctx.clock.onHourChange.Add(OnHourChange);
            Game.ctx.clock.onClockTick.Add(OnClockTick);
            Game.ctx.events.AddListener(Systems.Events.GameEventType.EntityAfterCreatedByPlayer, OnAfterCreated);
            Game.ctx.events.AddListener(Systems.Events.GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeDestroyed);
            Game.ctx.events.AddListener(Systems.Events.GameEventType.EntityAfterDestroyedByPlayer, OnAfterDestroyed);
            Game.ctx.events.AddListener(Systems.Events.GameEventType.EntityConstructionFinish, OnConstructionFinish);
            Game.ctx.events.AddListener(Systems.Events.GameEventType.GameStartedFinishedLoading, OnFinishedLoading);
            Game.ctx.events.AddListener(Systems.Events.GameEventType.GoldenAgeChanged, OnGoldenAgeChanged);

            // Forces a dock refresh on the first tick after setup.
            _docksDirty = true;
        }

        public void Release()
        {
            // Clearing the flag stops a pending refresh from running against the docks object,
            // which is nulled below.
            _docksDirty = false;

            Game.ctx.events.RemoveListener(Systems.Events.GameEventType.GoldenAgeChanged, OnGoldenAgeChanged);
            Game.ctx.events.RemoveListener(Systems.Events.GameEventType.GameStartedFinishedLoading, OnFinishedLoading);
            Game.ctx.events.RemoveListener(Systems.Events.GameEventType.EntityConstructionFinish, OnConstructionFinish);
            Game.ctx.events.RemoveListener(Systems.Events.GameEventType.EntityAfterCreatedByPlayer, OnAfterCreated);
            Game.ctx.events.RemoveListener(Systems.Events.GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeDestroyed);
            Game.ctx.events.RemoveListener(Systems.Events.GameEventType.EntityAfterDestroyedByPlayer, OnAfterDestroyed);
            Game.ctx.clock.onClockTick.Remove(OnClockTick);
            Game.ctx.clock.onHourChange.Remove(OnHourChange);

            OnTowerScoresUpdated.Clear();
            AfterDailyRevUpdate.Clear();
            BeforeDailyRevUpdate.Clear();

            docks = null;
            score = null;
        }

        void OnFinishedLoading(Systems.Events.GameEvent gev)
        {
            RandomizeNamesInTutorial();
            // Dock state is recomputed after a load rather than trusted from the saved allocation
            // alone.
            _docksDirty = true;
        }

        void OnGoldenAgeChanged(Systems.Events.GameEvent gev)
        {
            UpdateAllUnitsSatisfaction();
        }

        void RandomizeNamesInTutorial()
        {
            // Note: when I wrote this there was no way to name all of a certain tenant so I wrote this special-case.
            // Generate names usings the scenario seed. This prevents tutorial instructions from going out of sync with
            // the player being able to see peeps on the screen.
            bool tutrunning = (Game.serv.tutorial.IsAnyRunning);
            // Names are seeded for both tutorials and scenarios started from a file, so the same
            // scenario seed always yields the same names in the same visiting order.
            bool scenariobegun = Game.serv.scenarios.sessionType == ScenarioService.Type.StartedFromFile;
            if (tutrunning || scenariobegun)
            {
                var namingseed = IdentityComponent.Hash(Game.ctx.scenario.rngseed ^ 0xFFFF);
                var rng = new MideTra.Math.Xorshift();
                rng.Init(namingseed);
                foreach (Entity unitet in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values)
                {
                    // Units lacking unit data or an instance are skipped and keep their current
                    // names.
                    if (unitet.data.unit != null && unitet.data.unit.instance != null)
                    {
                        unitet.data.unit.instance.ForceRandomizeName(unitet.config.unit, rng);
                    }
                }
            }
        }

        void OnHourChange()
        {
        }

        void OnClockTick(float previous, float current)
        {
            GameClock clock = Game.ctx.clock;

            // The dock refresh runs first, so any dirty flag set since the last tick is settled
            // before this tick's daily updates.
            if(_docksDirty)
            {
                _docksDirty = false;
                RefreshLoadingDocks();
            }

            // True on the tick where the clock passed this hour of the day, so the money block
            // runs once per game day.
            if(clock.DidLastFrameCrossHourOfDay(MONEY_UPDATE_HOUR))
            {
                // Invoke pre-update event.
                BeforeDailyRevUpdate.Invoke();

                // Do our daily updates.
                CalculateAllUnitRevsAndOpx();
                // Rent and expenses come first, then loan payments and utilities, all between the
                // two listener calls so AfterDailyRevUpdate sees every posting for the day.
                CalculateAllLoans();
                CalculateUtilitiesOpx();

                // Invoke post-update event.
                AfterDailyRevUpdate.Invoke();
                Game.serv.achievements.OnAfterDailyMoneyUpdate();
            }

            // Tower scores are rebuilt before satisfaction is updated, so units see the current
            // day's scores.
            if(Game.ctx.clock.DidLastFrameCrossHourOfDay(SATISFACTION_UPDATE_HOUR))
            {
                UpdateTowerScoreGoals();
                UpdateAllUnitsSatisfaction();
            }
        }

        void OnAfterCreated(Systems.Events.GameEvent gev)
        {
            // Passing true with the entity id lets achievements see which tags the new entity
            // added.
            UpdateTowerScoreGoals(true, gev.eid);
            MaybeRefreshIfThisWasADock(gev);
        }

        void OnBeforeDestroyed(Systems.Events.GameEvent gev)
        {
            MaybeRefreshIfThisWasADock(gev);
        }

        /// <summary>
        /// The rescore runs after destruction, so the removed entity's tags no longer count.
        /// </summary>
        void OnAfterDestroyed(Systems.Events.GameEvent gev)
        {
            UpdateTowerScoreGoals();
        }

        void OnConstructionFinish(Systems.Events.GameEvent gev)
        {
            MaybeRefreshIfThisWasADock(gev);
        }

        void MaybeRefreshIfThisWasADock(Systems.Events.GameEvent gev)
        {
            // The following is a careful balancing act.
            // Problem: Because loading docks need to be considered AFTER unit satisfaction, it's hard to incrementa-
            // lly add/remove docks. So we always RefreshLoadingDocks on all of these events.
            // Solution: because we have to re-set the _docksDirty flag anyway, ask the Entity whether or not it's a
            // dock to just skip this all together if it's not a dock.
            Entity e = Game.ctx.entityman.Find(gev.eid);
            // Entities without a dock config leave the flag alone, and an id that no longer
            // resolves is ignored.
            if (e != null && e.config.dock != null)
            {
                _docksDirty = true;
            }
        }

        /// <summary>
        /// Sums, over the given tags, the configured tag weight times one plus the natural log of
        /// the number of units carrying that tag. Example: weight 2 with 1 unit gives 2 × (0 + 1) =
        /// 2; with 10 units it gives 2 × (2.303 + 1) ≈ 6.6, so extra units raise the score with
        /// diminishing returns.
        /// </summary>
        float ScoreEntitiesWithTags(Systems.TagList tags)
        {
            Dictionary<string, float> scoreconfig = Game.serv.globals.settings.tags.all;
            EntityManager entman = Game.ctx.entityman;

            float score = 0;
            for (int i = 0, c = tags.Count; i < c; i++)
            {
                string tag = tags[i];
                // Tags absent from the settings count as 0 and are skipped, as are tags with a
                // negative weight.
                float amount = scoreconfig.FindOrDefault(tag, 0);
                if (amount > 0)
                {
                    // We do not require an Entity to have all required tags. This is to prevent
                    // weird stuff with ANY/ALL lists if other entities don't put required tags.
                    // i.e. we only score tags for which there are Entities. This lets us
                    // ignore requirements without a score.
                    HashSet<Entity> ents = entman.GetCachedUnitsByTagUnsafe(tags[i]);

                    if(ents != null)
                    {
                        float count = ents.Count;
                        score += amount * (Mathf.Log(count) + 1);
                    }
                }
            }

            return score;
        }

        /// <summary>
        /// Recomputes every configured rating from its tags and overwrites score.scores under the
        /// rating id. The onmovein flag and eid are used only for the achievement hook.
        /// </summary>
        void UpdateTowerScoreGoals(bool onmovein=false, int eid=0)
        {
            List<RatingsDefinition>.Enumerator iterator = Game.serv.globals.settings.economy.ratings.GetEnumerator();
            while(iterator.MoveNext())
            {
                RatingsDefinition def = iterator.Current;
                float score = ScoreEntitiesWithTags(def.tags);
                this.score.scores[def.id] = score;
            }

            OnTowerScoresUpdated.Invoke();

            // This is a convenient hook to figure out which tags were awarded by an entity.
            if (onmovein)
            {
                Game.serv.achievements.OnAfterMoveInScoresUpdate(eid);
            }
        }

        void UpdateAllUnitsSatisfaction()
        {
            foreach(Entity unitet in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values)
            {
                // Runs for every cached unit, including ones still under construction.
                unitet.components.unit.UpdateSatisfaction(false);
            } 
        }

        void CalculateAllUnitRevsAndOpx()
        {
            Player play = Game.ctx.sim.player;

            foreach(Entity unitet in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values)
            {
                // Units still waiting to be built post no rent or expenses, but their service
                // income logs still rotate below.
                bool calcrevandopx = !unitet.components.placement.NeedsToBeBuilt();
                if(calcrevandopx)
                {
                    Money tenantpaidamt = unitet.components.unit.GetRentContractualActuallyPaid();
                    Money opxamt = unitet.components.unit.GetOperatingExpenses();
                    // Zero amounts are not posted, so the ledger gets no empty entries; each
                    // posting is tagged with the unit id.
                    if (tenantpaidamt != 0)
                    {
                        play.DoAddBatch(tenantpaidamt, Reason.RentIncome, unitet.id);
                    }

                    if (opxamt != 0)
                    {
                        play.DoAddBatch(opxamt, Reason.OtherOpx, unitet.id);
                    }
                }

                // Everything that is a service should rotate its income daily object for tracking purposes not sim funct.
                if (unitet.components.service != null)
                {
                    unitet.components.service.RotateIncomeLogs();
                }
            }
        }

        void CalculateAllLoans()
        {
            // The economy applies every loan's daily payment and returns the sum, which is posted
            // once as a single loan entry.
            Money totalpayment = Game.ctx.sim.economy.PerformAllLoanPayments();
            if(totalpayment != 0)
            {
                Game.ctx.sim.player.DoAdd(totalpayment, Reason.LoanPayments);
            }
        }

        void CalculateUtilitiesOpx()
        {
            Money totalutilitiesopx = 0;

            // Only units with a closet component contribute to utilities.
            foreach (var kvp in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe())
            {
                if (kvp.Value.components.closet != null)
                {
                    totalutilitiesopx += kvp.Value.components.closet.GetUtilitiesOpx();
                }
            }
            // Unlike rent and loans, this posting happens even when the total is zero.
            Game.ctx.sim.player.DoAdd(totalutilitiesopx, Reason.Utilities);
        }

        void RefreshLoadingDocks()
        {
            // Rank providers from largest to smallest.
            // Rank consumesr arbitrarily.
            // This algorithm doesn't make any guarantees per se about maximizing coverage,
            // but it should work for the predominant use cases.
            // I'm putting this production-grade, but if I end up coming back to rewrite this,
            // I'd like to simplify it through a simple linear algebra implementation.

            HashSet<Entity> docks = Game.ctx.entityman.GetCachedDockEntitiesUnsafe();
            // Each dock entity is sorted into providers, consumers, or both, by the DockConfig
            // predicates.
            tmp_dockproviders.AddRange(docks.Where(DockConfig.IsProvider));
            tmp_dockconsumers.AddRange(docks.Where(DockConfig.IsConsumer));
            // The helper pops from the end of the list, so after this reversal providers are
            // served in the order the filter produced them.
            tmp_dockproviders.ReverseInPlace();

            RefreshLoadingDocksHelper(tmp_dockproviders, tmp_dockconsumers);

            // The helper drains both lists; clearing again keeps them empty for the next refresh.
            tmp_dockconsumers.Clear();
            tmp_dockproviders.Clear();
        }

        /// <summary>
        /// Greedy bay assignment: each provider, in turn, gives one bay to each consumer popped
        /// from the end of the list until its bay count is used up; consumers left once providers
        /// run out fail. Example: one provider with 2 bays and 3 consumers gives totalBays 2,
        /// totalClaimed 2, totalFailed 1, with two consumers told true, one told false, and the
        /// provider told 2.
        /// </summary>
        void RefreshLoadingDocksHelper(List<Entity> providers, List<Entity> consumers)
        {
            // Totals are rebuilt from zero on every refresh, so they never carry over from an
            // earlier allocation.
            docks.Reset();

            while(providers.Count > 0)
            {
                Entity e = providers.RemoveLastOrNull();
                int numbays = e.config.dock.amount;
                int numclaimed = 0;
                docks.totalBays += numbays;

                while(consumers.Count > 0 && numclaimed < numbays)
                {
                    Entity next = consumers.RemoveLastOrNull();
                    docks.totalClaimed += 1;
                    numclaimed += 1;
                    next.components.dock.OnConsumerUpdate(true);
                }

                // Reports how many bays this provider actually handed out, which is below its
                // amount when consumers ran out first.
                e.components.dock.OnProviderUpdate(numclaimed);
            }

            while(consumers.Count > 0)
            {
                Entity next = consumers.RemoveLastOrNull();
                next.components.dock.OnConsumerUpdate(false);
                docks.totalFailed += 1;
            }
        }

        public DailyUnitStats GetDailyUnitStats()
        {
            DailyUnitStats stats = new DailyUnitStats();
            Dictionary<int, Entity>.ValueCollection units = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values;
            foreach(Entity unitet in units)
            {
                float score = unitet.data.unit.satvalue.current;
                // The two thresholds are checked separately, so a unit that meets both counts in
                // both totals.
                if(score >= PeepConstants.HappinessOk)
                {
                    stats.countHappy += 1;
                }
                if (score >= PeepConstants.HappinessGood)
                {
                    stats.countVeryHappy += 1;
                }

                // Age is floored to whole days, so 3.7 days counts as 3; with no units every field
                // stays 0.
                var age = (int)System.Math.Floor(unitet.data.unit.GetUnitAgeInDays());
                if(age > stats.oldestUnitAge)
                {
                    stats.oldestUnitAge = age;
                }
            }

            return stats;
        }

        public int GetProfitableServiceCount(ScoringType type)
        {
            return Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.Where((Entity e) => {
                // A profitability fraction of exactly zero still counts as profitable.
                return e != null && e.config.service != null && e.config.service.servicetype == type && e.components.service.CalculateProfitabilityFraction() >= 0;
            }).Count();
        }

        public Hashtable Save()
        {
            Hashtable table = new Hashtable();
            // These keys must match the ones Load reads.
            table.Add("score", Game.serv.serializer.Serialize(score, false));
            table.Add("docks", Game.serv.serializer.Serialize(docks, false));
            return table;
        }

        public void Load(Hashtable data)
        {
            // Each field is replaced only through its callback, so a key that is not deserialized
            // leaves the current object in place.
            SaveLoadUtils.DeserializeSingleKey<TowerScore>(data, "score", (TowerScore score) =>
            {
                this.score = score;
            });
            SaveLoadUtils.DeserializeSingleKey<LoadingDockAllocation>(data, "docks", (LoadingDockAllocation docks)=>
            {
                this.docks = docks;
            });
        }
    }
}
