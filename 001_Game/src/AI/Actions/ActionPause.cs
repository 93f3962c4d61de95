/*
 * Waits for a set span of sim time and then stops with success. The span is fixed when the action
 * starts, from whichever duration field is set, and each update compares the clock with the end
 * time.
 */
using Game.Session;
using Game.Session.Sim;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using MideTra.Math;

namespace Game.AI.Actions
{
    public class ActionPause : GameAction
    {
        public float gamehours;
        public float gameminutes;
        public float simseconds;
        public RandomRangeF gamehoursrange;
        public RandomRangeF gameminutesrange;
        float _startTime;
        float _endTime;

        public ActionPause() {}

        public ActionPause(float simseconds)
        {
            this.simseconds = simseconds;
        }

        public override GameAction Clone()
        {
            ActionPause c = new ActionPause();
            c.gamehours = this.gamehours;
            c.gameminutes = this.gameminutes;
            c.simseconds = this.simseconds;
            c.gamehoursrange = this.gamehoursrange;
            c.gameminutesrange = this.gameminutesrange;
            return c;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            // Precedence is hours range, then minutes range, then fixed hours, then fixed minutes,
            // then simseconds. The ranges are drawn with the agent's own rng. Example: gameminutes
            // 30 with no ranges and no hours gives 30 times SIM_SECONDS_PER_CALENDAR_MINUTE.
            float durationsimsec = gamehoursrange != null
                ? context.agent.data.ident.rng.Generate(gamehoursrange) * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR
                : gameminutesrange != null
                    ? context.agent.data.ident.rng.Generate(gameminutesrange) * GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE
                    : gamehours != 0
                        ? gamehours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR
                        : gameminutes != 0
                            ? gameminutes * GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE
                            : simseconds;

            _startTime = Game.ctx.clock.elapsedSimSeconds;
            _endTime = _startTime + durationsimsec;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            float now = Game.ctx.clock.elapsedSimSeconds;
            // Uses >=, so a zero duration ends on the first update.
            if (now >= _endTime)
            {
                Stop(true);
            }
        }
    }
}
