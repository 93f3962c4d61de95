/*
 * Flyouts: a floating text flyout lives for its time, then goes back to its pool hidden; the
 * next flyout of that kind reuses its object, and a new object is made only while every pooled
 * one is in use.
 */
using Game.Session.Board;
using UnityEngine;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class FlyoutPoolTests
    {
        [Fact]
        public void AnExpiredFlyoutIsReusedByTheNext() {
            TestSession.Start();
            try {
                var flyouts = G.ctx.hud.flyouts;
                var container = flyouts.container;
                int before = container.childCount;
                flyouts.MakeSimpleTextFlyout(new WorldPos(0, 0), "+1", Color.white, 0.5f);
                Assert.Equal(before + 1, container.childCount);
                var first = container.GetChild(container.childCount - 1).gameObject;
                Assert.True(first.activeSelf);

                // The HUD steps its flyouts each frame.
                for (int i = 0; i < 20; i++) {
                    EngineHost.RunFrame(1f / 30);
                    flyouts.Update();
                }
                Assert.False(first.activeSelf);

                flyouts.MakeSimpleTextFlyout(new WorldPos(0, 0), "+2", Color.white, 0.5f);
                Assert.Equal(before + 1, container.childCount);
                Assert.True(first.activeSelf);
                Assert.Contains("+2", Program.Screen());

                flyouts.MakeSimpleTextFlyout(new WorldPos(0, 0), "+3", Color.white, 0.5f);
                Assert.Equal(before + 2, container.childCount);
            } finally {
                TestSession.End();
            }
        }
    }
}
