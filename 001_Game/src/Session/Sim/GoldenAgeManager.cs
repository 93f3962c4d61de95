/*
 * Golden ages: timed bonus periods bought with buzz tokens. One runs at a time, for lengthindays
 * game days. The first costs firstcost; each later one costs the last base price times
 * costmultiplier, times the option's own multiplier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using Game.Systems.Events;
using Game.UI.Session.GoldenAge;

namespace Game.Session.Sim
{
    /// <summary>Saved state of golden ages.</summary>
    public class GoldenAgeManagerData
    {
        // Option id of the running age, or null.
        public string activeid;
        // Elapsed sim seconds at which the running age ends.
        public float endtime;
        // Base price of the last age, before the option multiplier.
        public int lastcost;
        // Times each option id was started.
        public Dictionary<string, int> activations = new Dictionary<string, int>();
    }

    public class GoldenAgeManager : ISaveLoadProvider, SubManager<SimManager>
    {
        private GoldenAgeManagerData _data = new GoldenAgeManagerData();
        private SimManager _manager;

        public void Initialize(SimManager manager)
        {
            _manager = manager;
        }

        public void Release()
        {
            _manager = null;
        }

        private GoldenAgeSettings settings { get { return Game.serv.globals.settings.currencies.buzz; } }

        public string GetActiveAgeIdOrNull()
        {
            return _data.activeid;
        }

        public GoldenAgeOption GetActiveAgeOrNull()
        {
            return _data.activeid == null ? null : settings.FindOptionById(_data.activeid);
        }

        public GoldenAgeStatus GetStatus()
        {
            if (_data.activeid != null)
            {
                return GoldenAgeStatus.Active;
            }
            foreach (var list in settings.options)
            {
                foreach (var option in list.list)
                {
                    if ((option.reqs == null || option.reqs.AllSatisfied()) && CanPay(option))
                    {
                        return GoldenAgeStatus.Available;
                    }
                }
            }
            return GoldenAgeStatus.None;
        }

        private int GetNextBaseCost()
        {
            float cost = _data.lastcost > 0 ? _data.lastcost * settings.costmultiplier.Evaluate() : settings.firstcost.Evaluate();
            return settings.RoundCost(cost);
        }

        public int GetAgeCost(GoldenAgeOption option)
        {
            float mult = option.costmultiplier != null ? option.costmultiplier.Evaluate() : 1f;
            return settings.RoundCost(GetNextBaseCost() * mult);
        }

        public bool CanPay(GoldenAgeOption option)
        {
            return _manager.player.CanSpendTokens(TokenType.Buzz, -GetAgeCost(option));
        }

        public int GetNextAgeDurationInGameHours()
        {
            return (int)Math.Round(settings.lengthindays.Evaluate() * 24f);
        }

        public float SimSecondsLeftUntilEndOfAge()
        {
            return _data.activeid == null ? 0f : Math.Max(0f, _data.endtime - Game.ctx.clock.elapsedSimSeconds);
        }

        public int GetTotalActivations(string id)
        {
            int count;
            return id != null && _data.activations.TryGetValue(id, out count) ? count : 0;
        }

        public void TryShowPopup()
        {
            if (_data.activeid == null && !(Game.serv.dialogs.TopPopupUnsafe is GoldenAgePopup))
            {
                Game.serv.dialogs.AddPopup(new GoldenAgePopup());
            }
        }

        public void StartGoldenAge(GoldenAgeOption option)
        {
            if (_data.activeid != null || !CanPay(option))
            {
                return;
            }
            int cost = GetAgeCost(option);
            _data.lastcost = GetNextBaseCost();
            _manager.player.IncrementTokens(TokenType.Buzz, -cost);
            _data.activeid = option.id;
            _data.endtime = Game.ctx.clock.elapsedSimSeconds + settings.lengthindays.Evaluate() * GameClock.SIM_SECONDS_PER_CALENDAR_DAY;
            _data.activations[option.id] = GetTotalActivations(option.id) + 1;
            Game.ctx.events.Send(GameEventType.GoldenAgeChanged);

            // Achievements get the option's list (by locname), whether all its options have run,
            // and the total of ages started.
            GoldenAgeOptionList category = settings.FindOptionListByOptionId(option.id);
            bool allrun = category.list.TrueForAll(o => GetTotalActivations(o.id) > 0);
            int total = 0;
            foreach (var count in _data.activations.Values) total += count;
            Game.serv.achievements.OnAfterGoldenAgeStarted(option.id, category.locname, allrun, total);
        }

        /// <summary>Ends the running age once its time is up.</summary>
        public void DoMinuteUpdate()
        {
            if (_data.activeid != null && Game.ctx.clock.elapsedSimSeconds >= _data.endtime)
            {
                _data.activeid = null;
                Game.ctx.events.Send(GameEventType.GoldenAgeChanged);
            }
        }

        public Hashtable Save()
        {
            Hashtable table = new Hashtable();
            table.Add("data", Game.serv.serializer.Serialize(_data, false));
            return table;
        }

        public void Load(Hashtable data)
        {
            SaveLoadUtils.DeserializeSingleKey<GoldenAgeManagerData>(data, "data", (result) => { _data = result; });
        }
    }
}
