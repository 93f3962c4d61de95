/*
 * The input-mode stack: only the top mode is active and gets the touches, zooms and cancels the
 * mouse reports; pushing over a mode deactivates it, popping reactivates the one below, replacing
 * swaps the top alone and flushing drops them all. On the main menu a right click closes the top
 * popup through the menu's own mode.
 */
using System.Collections.Generic;
using Game.Services.Input;
using Game.UI.Popups;
using UnityEngine;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class InputServiceTests
    {
        class Mode : IInputHandler
        {
            readonly string _name;
            readonly List<string> _log;
            public Mode(string name, List<string> log) { _name = name; _log = log; }
            public void OnHandlerActivated() { _log.Add(_name + "+"); }
            public void OnHandlerDeactivated() { _log.Add(_name + "-"); }
            public bool OnTouch(Vector2 pos, InputPhase phase) { _log.Add(_name + " " + phase); return true; }
            public bool OnZoom(Vector2? pos, float zoom, bool tween) { _log.Add(_name + " zoom"); return true; }
            public bool OnPan(Vector2 delta, bool tween) { return true; }
            public bool OnCancel() { _log.Add(_name + " cancel"); return true; }
        }

        [Fact]
        public void RightClickOnTheMainMenuClosesTheTopPopup() {
            TestGame.Start();
            var popup = OkPopup.Show("input");
            EngineHost.SetMouseButton(1, true);
            TestGame.Frames(1, 1f / 30);
            EngineHost.SetMouseButton(1, false);
            TestGame.Frames(1, 1f / 30);
            Assert.False(popup.showing);
            Assert.Null(G.serv.dialogs.TopPopupUnsafe);
        }

        [Fact]
        public void OnlyTheTopModeIsActiveAndGetsTheInput() {
            var input = new InputService();
            var log = new List<string>();
            Mode a = new Mode("a", log), b = new Mode("b", log), c = new Mode("c", log);

            Assert.False(input.OnCancel());
            Assert.Null(input.Pop());
            input.Push(a);
            input.Push(b);
            Assert.True(input.OnInput(new Vector2(1, 1), InputPhase.TouchBegan));
            input.OnZoom(null, 1f, false);
            input.OnCancel();
            input.Replace(c);
            Assert.Same(c, input.Pop());
            Assert.Same(a, input.Peek());
            Assert.Equal(new[] { "a+", "a-", "b+", "b TouchBegan", "b zoom", "b cancel", "b-", "c+", "c-", "a+" }, log);

            log.Clear();
            input.Push(b);
            input.Flush();
            Assert.Null(input.Peek());
            Assert.Equal(new[] { "a-", "b+", "b-" }, log);
        }
    }
}
