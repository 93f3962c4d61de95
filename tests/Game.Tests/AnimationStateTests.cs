/*
 * Sprite frame playback (AnimationState) as the sprite component drives it: a strip of frames
 * advances at its fps and loops back to its first frame, reporting only the updates that change
 * the shown frame; the mask follows the sprite's frame; a random start frame keeps the timing of
 * that frame; a one-frame, still or unresolved entry never advances.
 */
using System.Collections.Generic;
using Game.Entities.Config;
using Game.Session.Assets;
using MideTra.Math;
using Xunit;

namespace Game.Tests
{
    public class AnimationStateTests
    {
        static SpriteDefinition Strip(float w) => new SpriteDefinition { frame = new Bounds { w = w, h = 40 } };

        [Fact]
        public void FramesAdvanceAtTheEntrysFpsAndLoop() {
            var anim = new AnimationEntry { framecount = 4, fps = 2 };
            var sprite = new AnimationState();
            var mask = new AnimationState();
            sprite.SetState(new Atlas { scale = 2 }, anim, Strip(128));
            mask.SetState(new Atlas { scale = 2 }, anim, Strip(128));
            // One frame of the strip, in atlas pixels and in world units.
            Assert.Equal((32f, 16f), (sprite.rawframew, sprite.scaledframew));

            var shown = new List<int>();
            for (int i = 0; i < 12; i++) {
                if (sprite.AdvanceFrame(0.25f)) shown.Add(sprite.frame);
                mask.CopyFrameState(sprite);
            }
            Assert.Equal(new[] { 1, 2, 3, 0, 1, 2 }, shown);
            Assert.Equal(2, mask.frame);

            // A new entry starts from its first frame.
            sprite.SetState(null, anim, Strip(128));
            Assert.Equal(0, sprite.frame);

            // A random start is a frame of the strip, shown for a whole frame's time from there.
            sprite.RandomizeFrame(new Xorshift());
            int start = sprite.frame;
            Assert.InRange(start, 0, 3);
            Assert.False(sprite.AdvanceFrame(0.25f));
            Assert.True(sprite.AdvanceFrame(0.25f));
            Assert.Equal((start + 1) % 4, sprite.frame);
        }

        [Fact]
        public void StillOrUnresolvedEntriesNeverAdvance() {
            var cases = new[] {
                (new AnimationEntry { framecount = 1, fps = 10 }, Strip(32)),
                (new AnimationEntry { framecount = 4, fps = 0 }, Strip(128)),
                (new AnimationEntry { framecount = 4, fps = 2 }, (SpriteDefinition)null),
            };
            foreach (var (anim, def) in cases) {
                var state = new AnimationState();
                state.SetState(null, anim, def);
                Assert.False(state.AdvanceFrame(5f));
                Assert.Equal(0, state.frame);
            }
        }
    }
}
