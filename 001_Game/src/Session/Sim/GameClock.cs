/*
 * The session clock. Sim time runs at the frame time times the speed multiplier and stops while
 * paused; one calendar minute is one sim second. Each frame it reports which second, minute, hour
 * and day boundaries the last step crossed, fires its listeners and the scheduled alarms, and it
 * saves the elapsed sim seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Music;
using Game.Services;
using Game.Util;
using MideTra.Util;
using UnityEngine;

namespace Game.Session.Sim {
    /// <summary>Handle of a scheduled alarm; the default value is null.</summary>
    public struct AlarmId {
        public int id;
        public bool isNull { get { return id == 0; } }
    }

    public class GameClock : BaseManager, ISaveLoadProvider {
        public const float SIM_SECONDS_PER_CALENDAR_MINUTE = 1f;
        public const float SIM_SECONDS_PER_CALENDAR_HOUR = 60f * SIM_SECONDS_PER_CALENDAR_MINUTE;
        public const float SIM_SECONDS_PER_CALENDAR_DAY = 24f * SIM_SECONDS_PER_CALENDAR_HOUR;

        public const float SPEED_NORMAL = 1f;
        public const float SPEED_FAST = 3f;
        public const float SPEED_DEBUG = 20f;

        private class Alarm {
            public int id;
            public float period, offset;    // sim seconds
            public bool ranged;             // fires only inside the daily hours [from, to)
            public float from, to;
            public Action callback;
        }

        private GameClockState _state;
        private float _previous;
        private Dictionary<int, Alarm> _alarms = new Dictionary<int, Alarm>();
        private List<Alarm> _firing = new List<Alarm>();
        private int _nextAlarmId;
        private HashSet<object> _pausers = new HashSet<object>();

        /// <summary>Previous and current elapsed sim seconds, on frames where sim time moved.</summary>
        public Listeners<float, float> onClockTick;
        /// <summary>Every frame, paused or not.</summary>
        public Listeners onRealTick;
        public Listeners onHourChange;
        public Listeners onDayChange;
        public Listeners<bool> onPaused;

        public float speedMultiplier { get; private set; }
        public bool isPausedByUI { get; private set; }
        public bool paused { get; private set; }
        public float deltaTimeSim { get; private set; }

        public float elapsedSimSeconds { get { return _state.seconds; } }
        public float elapsedCalMinutes { get { return _state.seconds / SIM_SECONDS_PER_CALENDAR_MINUTE; } }
        public float elapsedCalHours { get { return _state.seconds / SIM_SECONDS_PER_CALENDAR_HOUR; } }
        public float elapsedCalDays { get { return _state.seconds / SIM_SECONDS_PER_CALENDAR_DAY; } }
        public float currentHourOfDayF { get { return FindHourOfDayF(_state.seconds); } }
        public int currentHourOfDay { get { return (int)Math.Floor(currentHourOfDayF); } }

        public static float FindHourOfDayF(float simseconds) {
            return MathUtil.Modulus(simseconds / SIM_SECONDS_PER_CALENDAR_HOUR, 24f);
        }

        public override List<Type> GetManagerDependencies() {
            return new List<Type>();
        }

        public override void Initialize(SessionContext ctx) {
            base.Initialize(ctx);
            onClockTick = new Listeners<float, float>();
            onRealTick = new Listeners();
            onHourChange = new Listeners();
            onDayChange = new Listeners();
            onPaused = new Listeners<bool>();
            speedMultiplier = SPEED_NORMAL;
            // A new game starts at the economy's starting hour; a load replaces this.
            _state.seconds = Game.serv.globals.settings.economy.startingHour * SIM_SECONDS_PER_CALENDAR_HOUR;
            _previous = _state.seconds;
        }

        public override void Release() {
            onPaused.Clear();
            onDayChange.Clear();
            onHourChange.Clear();
            onRealTick.Clear();
            onClockTick.Clear();
            _alarms.Clear();
            _pausers.Clear();
            base.Release();
        }

        public override void Update() {
            base.Update();
            _previous = _state.seconds;
            deltaTimeSim = paused ? 0f : Time.deltaTime * speedMultiplier;
            _state.seconds += deltaTimeSim;

            onRealTick.Invoke();
            if (deltaTimeSim <= 0f) {
                return;
            }
            onClockTick.Invoke(_previous, _state.seconds);
            if (DidHourChangeOnLastFrame()) {
                onHourChange.Invoke();
            }
            if (DidDayChangeOnLastFrame()) {
                onDayChange.Invoke();
            }
            RunAlarms();
        }

        //
        // Boundaries crossed by the last step
        //

        private bool Crossed(float period, float offset) {
            return MathUtil.CountIntervals(_previous - offset, _state.seconds - offset, period) != 0;
        }

        /// <summary>The offset is in sim seconds.</summary>
        public bool DidSimSecondChangeOnLastFrame(float offset = 0f) {
            return Crossed(1f, offset);
        }

        /// <summary>The offset is in calendar minutes.</summary>
        public bool DidMinuteChangeOnLastFrame(float offset = 0f) {
            return Crossed(SIM_SECONDS_PER_CALENDAR_MINUTE, offset * SIM_SECONDS_PER_CALENDAR_MINUTE);
        }

        /// <summary>The offset is in calendar hours, e.g. 0.5 for half past.</summary>
        public bool DidHourChangeOnLastFrame(float offset = 0f) {
            return Crossed(SIM_SECONDS_PER_CALENDAR_HOUR, offset * SIM_SECONDS_PER_CALENDAR_HOUR);
        }

        /// <summary>The offset is in calendar days.</summary>
        public bool DidDayChangeOnLastFrame(float offset = 0f) {
            return Crossed(SIM_SECONDS_PER_CALENDAR_DAY, offset * SIM_SECONDS_PER_CALENDAR_DAY);
        }

        /// <summary>True when the last step passed the given hour of the day (0 to 24).</summary>
        public bool DidLastFrameCrossHourOfDay(float hour) {
            return Crossed(SIM_SECONDS_PER_CALENDAR_DAY, hour * SIM_SECONDS_PER_CALENDAR_HOUR);
        }

        //
        // Speed and pause
        //

        /// <summary>Pauses for as long as any owner holds a pause.</summary>
        public void Pause(object owner) {
            _pausers.Add(owner);
            RefreshPaused();
        }

        public void Unpause(object owner) {
            _pausers.Remove(owner);
            RefreshPaused();
        }

        /// <summary>The player's pause toggle.</summary>
        public void ToggleSpeedPaused() {
            ToggleSpeedPaused(false);
        }

        public void ToggleSpeedPaused(bool silent) {
            isPausedByUI = !isPausedByUI;
            if (!silent) {
                Game.serv.audio.PlayUISFX(isPausedByUI ? UIEffectType.SpeedPause : UIEffectType.SpeedUnpause);
            }
            RefreshPaused();
        }

        public void SetSpeedNormal() {
            SetSpeed(SPEED_NORMAL, UIEffectType.SpeedNormal);
        }

        public void SetSpeedFast() {
            SetSpeed(SPEED_FAST, UIEffectType.SpeedHigh);
        }

        public void SetSpeedDebug() {
            SetSpeed(SPEED_DEBUG, UIEffectType.SpeedHigh);
        }

        /// <summary>Choosing a speed also lifts the player's pause.</summary>
        private void SetSpeed(float multiplier, UIEffectType fx) {
            speedMultiplier = multiplier;
            isPausedByUI = false;
            Game.serv.audio.PlayUISFX(fx);
            RefreshPaused();
        }

        private void RefreshPaused() {
            bool now = isPausedByUI || _pausers.Count > 0;
            if (now != paused) {
                paused = now;
                onPaused.Invoke(paused);
            }
        }

        //
        // Alarms
        //

        /// <summary>Every period days, at offset days into the period.</summary>
        public AlarmId ScheduleAlarmRepeating(float perioddays, float offsetdays, Action callback) {
            return AddAlarm(perioddays * SIM_SECONDS_PER_CALENDAR_DAY, offsetdays * SIM_SECONDS_PER_CALENDAR_DAY, callback);
        }

        /// <summary>Once a day at the given hour of the day.</summary>
        public AlarmId ScheduleDailyAlarm(float hour, Action callback) {
            return AddAlarm(SIM_SECONDS_PER_CALENDAR_DAY, hour * SIM_SECONDS_PER_CALENDAR_HOUR, callback);
        }

        /// <summary>Every hour, offset hours past the full hour.</summary>
        public AlarmId ScheduleHourlyAlarm(float offsethours, Action callback) {
            return AddAlarm(SIM_SECONDS_PER_CALENDAR_HOUR, offsethours * SIM_SECONDS_PER_CALENDAR_HOUR, callback);
        }

        /// <summary>
        /// Every hour at from, from + 1, ... while the hour of day is inside [from, to), which may
        /// wrap past midnight.
        /// </summary>
        public AlarmId ScheduleHourlyAlarmRange(float from, float to, Action callback) {
            AlarmId id = AddAlarm(SIM_SECONDS_PER_CALENDAR_HOUR, from * SIM_SECONDS_PER_CALENDAR_HOUR, callback);
            Alarm alarm = _alarms[id.id];
            alarm.ranged = true;
            alarm.from = from;
            alarm.to = to;
            return id;
        }

        /// <summary>Removes any kind of alarm and nulls the handle.</summary>
        public void UnscheduleDailyAlarm(ref AlarmId alarmid) {
            _alarms.Remove(alarmid.id);
            alarmid = new AlarmId();
        }

        private AlarmId AddAlarm(float period, float offset, Action callback) {
            var alarm = new Alarm { id = ++_nextAlarmId, period = period, offset = offset, callback = callback };
            _alarms.Add(alarm.id, alarm);
            return new AlarmId { id = alarm.id };
        }

        /// <summary>Works on a copy, since callbacks may schedule or remove alarms.</summary>
        private void RunAlarms() {
            _firing.AddRange(_alarms.Values);
            float hour = currentHourOfDayF;
            for (int i = 0; i < _firing.Count; i++) {
                Alarm alarm = _firing[i];
                if (alarm.period > 0f && Crossed(alarm.period, alarm.offset) && _alarms.ContainsKey(alarm.id) &&
                    (!alarm.ranged || MathUtil.InsideDailyInterval(hour, alarm.from, alarm.to))) {
                    alarm.callback();
                }
            }
            _firing.Clear();
        }

        //
        // Save and load
        //

        public Hashtable Save() {
            Hashtable d = new Hashtable();
            d.Add("data", Game.serv.serializer.Serialize(_state));
            return d;
        }

        public void Load(Hashtable data) {
            SaveLoadUtils.DeserializeSingleKey<GameClockState>(data, "data", (GameClockState state) => { _state = state; });
            _previous = _state.seconds;
        }
    }
}
