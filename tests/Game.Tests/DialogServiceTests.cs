/*
 * The popup stack: only the top popup shows; a covered popup is hidden and shows again when the
 * one above it goes; a popup can be removed from under the top; pausing popups stop the session
 * clock while any of them is on top.
 */
using Game.UI.Popups;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class DialogServiceTests
    {
        static bool Shows(string message) => Program.Screen().Contains("Body \"" + message + "\"");

        [Fact]
        public void OnlyTheTopPopupShowsAndTheCoveredOneReturns() {
            TestGame.Start();
            var dialogs = G.serv.dialogs;
            var under = dialogs.TopPopupUnsafe;
            var a = OkPopup.Show("msg-a");
            var b = OkPopup.Show("msg-b");
            Assert.Same(b, dialogs.TopPopupUnsafe);
            Assert.False(Shows("msg-a"));
            Assert.True(Shows("msg-b"));

            dialogs.RemoveTopPopup();
            Assert.Same(a, dialogs.TopPopupUnsafe);
            Assert.True(Shows("msg-a"));
            Assert.False(Shows("msg-b"));
            Assert.False(b.showing);

            var c = OkPopup.Show("msg-c");
            dialogs.RemovePopup(a);
            dialogs.RemovePopup(a);
            Assert.False(a.showing);
            Assert.Same(c, dialogs.TopPopupUnsafe);
            Assert.True(Shows("msg-c"));

            dialogs.RemoveTopPopup();
            Assert.Same(under, dialogs.TopPopupUnsafe);
            Assert.False(Shows("msg-c"));
        }

        [Fact]
        public void PausingPopupsHoldTheClockWhileTheyAreOnTop() {
            TestSession.Start();
            try {
                var clock = G.ctx.clock;
                var dialogs = G.serv.dialogs;
                Assert.False(clock.paused);
                var a = OkPopup.Show("pause-a");
                Assert.True(clock.paused);
                var b = OkPopup.Show("pause-b");
                Assert.True(clock.paused);
                dialogs.RemovePopup(a);
                Assert.True(clock.paused);
                dialogs.RemovePopup(b);
                Assert.False(clock.paused);
            } finally {
                TestSession.End();
            }
        }
    }
}
