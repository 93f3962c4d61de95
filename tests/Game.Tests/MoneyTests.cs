/*
 * Money rounding, as Session/Sim/Player.cs's MoneyTest states it: a fraction always rounds away
 * from zero, while a whole amount stays as it is.
 */
using Game.Session.Sim;
using Xunit;

namespace Game.Tests
{
    public class MoneyTests
    {
        [Theory]
        [InlineData(0.5f, 1)]
        [InlineData(-200.7f, -201)]
        [InlineData(20f, 20)]
        [InlineData(0f, 0)]
        public void FractionsRoundAwayFromZero(float raw, int expected) {
            Assert.Equal((Money)expected, new Money(raw));
        }
    }
}
