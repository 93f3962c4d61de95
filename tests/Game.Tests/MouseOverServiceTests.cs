/*
 * Mouse-overs: a registered mouse-over is made hidden; hovering an element with a trigger of its
 * type shows it, filled from that element, at the pointer (following it) or at the element; only
 * one shows at a time, leaving the element hides it, and unregistering destroys it. A type with
 * nothing registered shows nothing.
 */
using Game.UI.MouseOvers;
using Game.Util;
using UnityEngine;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class MouseOverServiceTests
    {
        /// <summary>
        /// Builds a bare object whose TextMouseOverContext key supplies the mouse-over's text, plus
        /// a trigger of the given type; unless the anchor is changed, the mouse-over follows the
        /// pointer, as the first hover shows.
        /// </summary>
        static MouseOverTrigger Element(string name, MouseOverType type, string lockey) {
            var go = new GameObject(name);
            go.AddComponent<TextMouseOverContext>().lockey = lockey;
            var trigger = go.AddComponent<MouseOverTrigger>();
            trigger.type = type;
            return trigger;
        }

        /// <summary>
        /// One frame of 1/30 s; mouse-overs are shown and placed during frame updates, so every
        /// hover is followed by a frame before it is checked.
        /// </summary>
        static void Frame() { TestGame.Frames(1, 1f / 30); }

        [Fact]
        public void HoveringShowsOneMouseOverFilledFromTheElementUntilThePointerLeaves() {
            TestGame.Start();
            var service = G.serv.mouseovers;
            TextMouseover options = new TextMouseover(), quest = new TextMouseover();
            service.Register(MouseOverType.OptionsMenu, options);
            service.Register(MouseOverType.QuestEntry, quest);
            var first = Element("First", MouseOverType.OptionsMenu, "modsdialog.notinstalled");
            var second = Element("Second", MouseOverType.QuestEntry, "modsdialog.workshop.delete");
            // Anchoring to the GameObject places this mouse-over at the element's position, 300 by
            // 240, whatever the pointer does.
            second.anchor = MouseOverAnchor.GameObject;
            second.transform.position = new Vector3(300, 240, 0);
            // AdaMouseover has nothing registered, so hovering this element must leave showingType
            // at None.
            var unregistered = Element("Third", MouseOverType.AdaMouseover, "modsdialog.notinstalled");
            try {
                Assert.True(options.created);
                Assert.False(options.showing);

                // The pointer is set before entering, and the anchored position is expected to
                // equal these pixel coordinates.
                EngineHost.SetMousePosition(100, 200);
                first.OnPointerEnter(null);
                Frame();
                Assert.True(options.showing);
                Assert.Equal(MouseOverType.OptionsMenu, service.showingType);
                Assert.Equal("No mods are installed.", UIUtil.GetTextMesh(options.go, "Text").text);
                Assert.Equal(new Vector2(100, 200), options.go.GetComponent<RectTransform>().anchoredPosition);
                EngineHost.SetMousePosition(150, 220);
                Frame();
                Assert.Equal(new Vector2(150, 220), options.go.GetComponent<RectTransform>().anchoredPosition);

                // Entering the second element without leaving the first hides the first, since
                // only one shows at a time.
                second.OnPointerEnter(null);
                Frame();
                Assert.False(options.showing);
                Assert.True(quest.showing);
                Assert.Equal("Delete this mod permanently?", UIUtil.GetTextMesh(quest.go, "Text").text);
                Assert.Equal(new Vector2(300, 240), quest.go.GetComponent<RectTransform>().anchoredPosition);
                // Leaving hides at once; no frame is run before the check.
                second.OnPointerExit(null);
                Assert.False(quest.showing);
                Assert.Equal(MouseOverType.None, service.showingType);

                unregistered.OnPointerEnter(null);
                Frame();
                Assert.Equal(MouseOverType.None, service.showingType);

                // Leave and re-enter so that the options mouse-over is showing when it is
                // unregistered, which must also reset showingType.
                first.OnPointerExit(null);
                first.OnPointerEnter(null);
                Frame();
                service.Unregister(MouseOverType.OptionsMenu);
                Assert.False(options.created);
                Assert.Equal(MouseOverType.None, service.showingType);
            } finally {
                // The cleanup runs whether or not an assertion failed; on the passing path
                // OptionsMenu is unregistered here a second time.
                service.Unregister(MouseOverType.OptionsMenu);
                service.Unregister(MouseOverType.QuestEntry);
                foreach (var trigger in new[] { first, second, unregistered }) Object.Destroy(trigger.gameObject);
                // Unity's Destroy takes effect at the end of the frame, so one more frame removes
                // the objects.
                Frame();
            }
        }
    }
}
