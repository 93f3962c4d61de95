using Game.Systems.Events;
using Game.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MideTra.Util;
using Game.Services;
using MideTra.Serializer;

namespace Game.Session.Sim {

    /// <summary>Keeps track of the prestige stat.</summary>
    public class PrestigeManager : ISaveLoadProvider, ISaveLoadObserver, SubManager<SimManager> {

        /// <summary>Called when the prestige stat fluctuates.</summary>
        public Listeners OnPrestigeUpdated;
        /// <summary>The underlying tracked data.</summary>
        private PrestigeManagerData _data = new PrestigeManagerData();

        /// <summary>Initializes the manager.</summary>
        public void Initialize(SimManager manager) {
            // The listener list is created here, before any subscription below, because every
            // handler ends in ProcessPrestigeUpdated, which invokes it without a null check.
            OnPrestigeUpdated = new Listeners();
            Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, DoConstructionUpdate);
            Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, DoConstructionUpdate);
            Game.ctx.events.AddListener(GameEventType.EntityConstructionFinish, DoConstructionUpdate);
            Game.ctx.board.peeppos.OnPeepCountChange.Add(OnPeepUpdate);
        }

        /// <summary>Releases the manager.</summary>
        public void Release() {
            // Unsubscribes from the same events that Initialize subscribed to, so a released
            // manager no longer receives peep or entity callbacks.
            Game.ctx.board.peeppos.OnPeepCountChange.Remove(OnPeepUpdate);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, DoConstructionUpdate);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, DoConstructionUpdate);
            Game.ctx.events.RemoveListener(GameEventType.EntityConstructionFinish, DoConstructionUpdate);
            // Cleared last, after every subscription that could invoke it has been removed.
            OnPrestigeUpdated = null;
        }
        
        /// <summary>The tracked data</summary>
        public PrestigeManagerData data {
            get { return _data; }
        }
    
        /// <summary>Gets the actual current prestige score.</summary>
        public float GetPrestigeCurrent() {
            return _data.GetTotal();
        }

        /// <summary>Gets the highest prestige score ever.</summary>
        public float GetPrestigeWatermark() {
            return _data.highwatermark;
        }

        /// <summary>Processes the updated prestige value.</summary>
        private void ProcessPrestigeUpdated()
        {
            OnPrestigeUpdated.Invoke();

            // The hint needs both the current total and the all-time high to be exactly 1, so it
            // fires only while the score is at 1 and has never gone above it.
            if (1 == _data.GetTotal() && 1 == _data.highwatermark) {
                Game.ctx.hud.onetimehints.MaybeShowHintLoc("ui.prestigeone.hint");
            }
        }

        /// <summary>Applies a prestige grant, causes a hint if a threshold is crossed.</summary>
        public void ApplyPrestigeGrant(float value) {
            // The value is added as given, with no clamp; a negative grant lowers the total.
            _data.fromgrants += value;
            ProcessPrestigeUpdated();
        }

        /// <summary>Applies a prestige penalty, ie. removing a unit.</summary>
        public void ApplyPrestigePenalty(float value) {
            // Penalties are summed in as they are passed, so callers pass negative values; the
            // daily decay then moves the sum back up toward zero.
            _data.frompenalties += value;
            ProcessPrestigeUpdated();
        }

        /// <summary>Called when a construction finishes.</summary>
        internal void DoConstructionUpdate(GameEvent gev) {
            // The total is compared before and after recalculation so listeners fire only when the
            // score actually changes.
            float original = _data.GetTotal();
            RecalculateFromUnits();
            RecalculateFromPopulation();
            float update = _data.GetTotal();
            if (original != update) {
                ProcessPrestigeUpdated();
            }
        }

        /// <summary>Called when a peep count changes.</summary>
        internal void OnPeepUpdate( int pop ) {
            Refresh( false );
        }

        /// <summary>Called when daily ticks over.</summary>
        internal void DoDailyUpdate() {
            Refresh( true );
        }

        /// <summary>Refreshes the values.</summary>
        private void Refresh(bool performdecay) {
            float original = _data.GetTotal();
            RecalculateFromPopulation();
            RecalculateFromUnits();
            if (performdecay) {
                float decay = Game.serv.globals.settings.prestige.penaltydecay;
                // Each day the decay is added and the result is capped at 0. For example, with a
                // decay of 2, a penalty sum of -5 becomes -3 after one day, then -1, then 0, and
                // it stays at 0.
                _data.frompenalties = Math.Min(_data.frompenalties + decay, 0);
            }
            float update = _data.GetTotal();
            if (original != update) {
                ProcessPrestigeUpdated();
            }
        }

        /// <summary>Recalculates the from units value.</summary>
        private void RecalculateFromUnits() {
            float total = 0;
            // The sum is rebuilt from every entity on each call, so the old value is never reused
            // and a destroyed unit simply stops contributing.
            IEnumerable<Entities.Entity> entities = Game.ctx.entityman.GetAllEntities();
            foreach (Entities.Entity entity in entities) {
                if (entity.components.prestige != null) {
                    total += entity.components.prestige.FindCurrentPrestige();
                }
            }
            _data.fromunits = total;
        }

        /// <summary>Recalculates the from population value.</summary>
        private void RecalculateFromPopulation() {
            int pop = Game.ctx.board.peeppos.GetCountLocals();
            // The population contribution counts only locals, evaluated through the settings
            // curve.
            _data.frompopulation = Game.serv.globals.settings.prestige.populationcontrib.Eval(pop);
        }

        /// <summary>Gets the current boundary for the prestige contribution from population.</summary>
        public global::Game.Util.Tuple<int, int> GetCurrentPrestigeBucket() {
            int pop = Game.ctx.board.peeppos.GetCountLocals();
            var f = Game.serv.globals.settings.prestige.populationcontrib;
            float first = 0;
            float second = 0;
            // Finds the first curve x greater than the population. For example, with x = [10, 50,
            // 100] and a population of 30, the loop stops at 50 and returns (10, 50). The lower
            // bound is the previous curve x, or 0 below the first point.
            for (int i = 0; i < f.x.Count; i++) {
                if ( pop < f.x[i]) {
                    second = f.x[i];
                    break;
                }
                first = second = f.x[i];
            }
            // If the population reaches or passes the last x, nothing matches and both bounds are
            // the last x.
            return new global::Game.Util.Tuple<int, int>() { i1 = (int)first, i2 = (int)second };
        }

        /// <summary>Writes the data.</summary>
        public Hashtable Save() {
            Hashtable cd = new Hashtable();
            cd.Add("data", Game.serv.serializer.Serialize(_data, false));
            return cd;
        }

        /// <summary>Loads the data.</summary>
        public void Load(Hashtable data) {
            // A save without the key leaves the current data in place.
            if (data.ContainsKey("data")) {
                SaveLoadUtils.DeserializeSingleKey<PrestigeManagerData>(data, "data", (PrestigeManagerData result) => {
                    _data = result;
                });
            }
        }

        /// <summary>Called before a save.</summary>
        public void OnBeforeSave() {
            // no-op.
        }

        /// <summary>Called after the load logic completes.</summary>
        public void OnAfterLoad() {
            // Refresh everything after a load completes.
            Refresh(false);
        }
    }
}
