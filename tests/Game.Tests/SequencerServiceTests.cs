/*
 * The sequencer spreads queued work over frames: queued actions run in the order given, as many
 * as fit in a frame's time budget but always at least one; next-frame actions run on the following
 * update, never on the one that queued them.
 */
using System.Collections.Generic;
using System.Threading;
using Game.Services;
using Xunit;

namespace Game.Tests
{
    public class SequencerServiceTests
    {
        [Fact]
        public void QueuedActionsRunInOrderAtLeastOneAFrame() {
            var seq = new SequencerService();
            var ran = new List<string>();
            seq.Add(() => { ran.Add("slow1"); Thread.Sleep(30); });
            seq.Add(() => { ran.Add("slow2"); Thread.Sleep(30); });
            seq.Add(() => ran.Add("a"));
            seq.Add(() => { ran.Add("b"); seq.Add(() => ran.Add("c")); });

            seq.Update();
            Assert.Equal(new[] { "slow1" }, ran);
            seq.Update();
            Assert.Equal(new[] { "slow1", "slow2" }, ran);
            seq.Update();
            Assert.Equal(new[] { "slow1", "slow2", "a", "b", "c" }, ran);
        }

        [Fact]
        public void NextFrameActionsRunOnTheFollowingUpdate() {
            var seq = new SequencerService();
            var ran = new List<string>();
            seq.Add(() => seq.CallNextFrame(() => {
                ran.Add("next");
                seq.CallNextFrame(() => ran.Add("after"));
            }));

            seq.Update();
            Assert.Empty(ran);
            seq.Update();
            Assert.Equal(new[] { "next" }, ran);
            seq.Update();
            Assert.Equal(new[] { "next", "after" }, ran);
        }
    }
}
