/*
 * The session clock: sim time follows the frame time, hour and day boundaries are reported on the
 * frame that crosses them, daily alarms fire at their hour, and a pause holds while any owner
 * holds one.
 */
using Game.Session;
using Game.Session.Sim;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameClockTests
    {
        static GameClock StartClock() {
            TestGame.Start();
            var clock = new GameClock();
            clock.Initialize(new SessionContext());
            return clock;
        }

        static void Step(GameClock clock, float seconds) {
            EngineHost.RunFrame(seconds);
            clock.Update();
        }

        [Fact]
        public void HourAndDayRollOverOnTheFrameThatCrossesThem() {
            var clock = StartClock();
            // The clock starts at the economy's starting hour.
            int start = clock.currentHourOfDay;
            int alarms = 0;
            clock.ScheduleDailyAlarm((start + 6) % 24, () => alarms++);

            Step(clock, GameClock.SIM_SECONDS_PER_CALENDAR_HOUR - 1f);
            Assert.False(clock.DidHourChangeOnLastFrame());
            Step(clock, 2f);
            Assert.True(clock.DidHourChangeOnLastFrame());
            Assert.False(clock.DidDayChangeOnLastFrame());
            Assert.Equal(start + 1, clock.currentHourOfDay);

            Step(clock, 5 * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR);
            Assert.Equal(1, alarms);
            Step(clock, 18 * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR);
            Assert.True(clock.DidDayChangeOnLastFrame());
            Assert.Equal(start, clock.currentHourOfDay);
            Assert.Equal(1, alarms);
        }

        [Fact]
        public void PauseHoldsWhileAnyOwnerHoldsIt() {
            var clock = StartClock();
            object a = new object(), b = new object();
            clock.Pause(a);
            clock.Pause(b);
            clock.Unpause(a);
            float start = clock.elapsedSimSeconds;
            Step(clock, 10f);
            Assert.Equal(start, clock.elapsedSimSeconds);
            clock.Unpause(b);
            Step(clock, 10f);
            Assert.Equal(start + 10f, clock.elapsedSimSeconds);
        }
    }
}
