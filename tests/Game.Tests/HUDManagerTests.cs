/*
 * The session HUD's escape: Escape closes the top popup first; with none, the input mode cancels,
 * which in the default mode closes the topmost HUD dialog, one a press, hints before the lot
 * display.
 */
using Game.Session.Input;
using Game.UI.Popups;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class HUDManagerTests
    {
        static void Escape() {
            Program.Run("key Escape");
            Program.Frames(1);
        }

        [Fact]
        public void EscapeClosesTheTopPopupThenTheTopHudDialog() {
            TestSession.Start();
            try {
                var hud = G.ctx.hud;
                var dialogs = G.serv.dialogs;
                // A start that stopped part way (missing data) leaves its loading popup and no
                // input mode: this starts from where a finished start leaves the session.
                while (dialogs.TopPopupUnsafe != null) dialogs.RemoveTopPopup();
                DefaultInputMode.Start(false);

                hud.lots.ShowLotDisplay(true);
                Assert.True(hud.onetimehints.MaybeShowHint("hint.escape", "Escape hint"));
                OkPopup.Show("escape popup");

                Escape();
                Assert.Null(dialogs.TopPopupUnsafe);
                Assert.True(hud.onetimehints.showing);
                Escape();
                Assert.False(hud.onetimehints.showing);
                Assert.True(hud.lots.showing);
                Escape();
                Assert.False(hud.lots.showing);
            } finally {
                TestSession.End();
            }
        }
    }
}
