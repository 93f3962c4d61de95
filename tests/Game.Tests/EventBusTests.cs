/*
 * The session's event bus: a listener may remove itself and add another listener for the event
 * it is handling; the event still reaches every listener it was sent to, and later events reach
 * the new set.
 */
using System;
using Game.Systems.Events;
using Xunit;

namespace Game.Tests
{
    public class EventBusTests
    {
        [Fact]
        public void AListenerMayChangeTheListenersOfTheEventItHandles() {
            var bus = new EventBus();
            bus.Initialize(null);
            int once = 0, other = 0, added = 0;
            Action<GameEvent> later = gev => added++;
            Action<GameEvent> self = null;
            self = gev => {
                once++;
                bus.RemoveListener(GameEventType.TrashAdded, self);
                bus.AddListener(GameEventType.TrashAdded, later);
            };
            bus.AddListener(GameEventType.TrashAdded, self);
            bus.AddListener(GameEventType.TrashAdded, gev => other++);

            bus.SendImmediate(GameEventType.TrashAdded);
            bus.SendImmediate(GameEventType.TrashAdded);
            Assert.Equal(1, once);
            Assert.Equal(2, other);
            Assert.Equal(1, added);
        }
    }
}
