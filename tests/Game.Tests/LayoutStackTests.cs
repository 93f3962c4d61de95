/*
 * A sprite's layout stack: the top layout is the active one with the highest type (Movein over
 * Broken over Construction over Closed over Open), None when none is on; only a real change
 * reports true, so the sprite rebuilds its pieces only then.
 */
using Game.Components;
using Game.Session.Assets;
using Xunit;

namespace Game.Tests
{
    public class LayoutStackTests
    {
        [Fact]
        public void TopIsTheHighestActiveLayoutAndOnlyChangesReportTrue() {
            var stack = new LayoutStack();
            Assert.Equal(LayoutType.None, stack.top);
            Assert.False(stack.Activate(LayoutType.None));

            Assert.True(stack.Activate(LayoutType.Construction));
            Assert.True(stack.Activate(LayoutType.Open));
            Assert.False(stack.Activate(LayoutType.Open));
            Assert.Equal(LayoutType.Construction, stack.top);
            Assert.True(stack.Activate(LayoutType.Movein));
            Assert.Equal(LayoutType.Movein, stack.top);

            Assert.True(stack.Deactivate(LayoutType.Movein));
            Assert.False(stack.Deactivate(LayoutType.Broken));
            Assert.Equal(LayoutType.Construction, stack.top);

            Assert.True(stack.DeactivateAll());
            Assert.Equal(LayoutType.None, stack.top);
            Assert.False(stack.DeactivateAll());
        }
    }
}
