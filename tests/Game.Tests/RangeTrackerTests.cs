/*
 * Ranges of cells on each floor, as the nav and pipe managers keep them: a cell extends the range
 * beside it, joins the two around it or starts its own; removing a cell shrinks, splits or drops
 * its range and drops its connectors; ranges and connectors survive a save.
 */
using Game.Services.Settings;
using Game.Session;
using Game.Session.Board;
using Xunit;

namespace Game.Tests
{
    public class RangeTrackerTests : System.IDisposable
    {
        /// <summary>
        /// Game.ctx is static and shared by every test, so the constructor swaps in its own context
        /// and Dispose restores the one captured here.
        /// </summary>
        readonly SessionContext _savedCtx = Game.ctx;
        readonly BoardManager _board = new BoardManager();
        readonly RangeTracker _ranges;

        public RangeTrackerTests() {
            // The board spans columns -5 to 5 and floors -2 to 4.
            var bounds = new BoardBoundaries { left = -5, right = 5, bottom = -2, top = 4 };
            Game.ctx = new SessionContext { scenario = new ScenarioConfig { board = new BoardSettings { board = bounds } }, board = _board };
            _board.grid = new Grid();
            _board.grid.Initialize(_board);
            // The board and the test hold the same tracker, so code that reaches it through the
            // board sees these ranges.
            _ranges = _board.ranges = NewTracker();
        }

        public void Dispose() { Game.ctx = _savedCtx; }

        /// <summary>
        /// Gives a fresh, empty tracker on the same board, so that saved data can be loaded into
        /// it.
        /// </summary>
        RangeTracker NewTracker() {
            var tracker = new RangeTracker();
            tracker.Initialize(_board);
            return tracker;
        }

        /// <summary>
        /// Prints floor y's nav ranges as "left..right", space-separated; cells 0, 1 and 3 print
        /// "0..1 3..3".
        /// </summary>
        string Nav(int y) {
            return string.Join(" ", _ranges.GetFloor(y).GetRangesUnsafe(RangeType.Nav).ConvertAll(r => r.left + ".." + r.right));
        }

        [Fact]
        public void CellsExtendMergeShrinkAndSplitRanges() {
            // Cell 0 starts 0..0, cell 1 extends it to 0..1, and cell 3, not beside 1, starts
            // 3..3.
            foreach (var x in new[] { 0, 1, 3 }) _ranges.EnsureInARange(RangeType.Nav, new GridPos(x, 1));
            Assert.Equal("0..1 3..3", Nav(1));
            // Cell 2 touches both ranges, so they join into one 0..3, and that same object
            // contains cell 0.
            var merged = _ranges.EnsureInARange(RangeType.Nav, new GridPos(2, 1));
            Assert.Equal("0..3", Nav(1));
            Assert.Same(merged, _ranges.FindRangeThatContains(RangeType.Nav, new GridPos(0, 1)));
            // A water cell beside cell 3 leaves the nav ranges alone, because each range type is
            // kept apart.
            _ranges.EnsureInARange(RangeType.UtilWater, new GridPos(4, 1));
            Assert.Equal("0..3", Nav(1));
            Assert.Null(_ranges.EnsureInARange(RangeType.Nav, new GridPos(0, 4)));

            // Removing the end cell 3 shrinks the range, removing cell 1 splits it, and removing
            // the lone cell 0 drops its range.
            _ranges.RemoveFromARange(RangeType.Nav, new GridPos(3, 1));
            Assert.Equal("0..2", Nav(1));
            _ranges.RemoveFromARange(RangeType.Nav, new GridPos(1, 1));
            Assert.Equal("0..0 2..2", Nav(1));
            _ranges.RemoveFromARange(RangeType.Nav, new GridPos(0, 1));
            Assert.Equal("2..2", Nav(1));
        }

        [Fact]
        public void ConnectorsAreSavedAndGoWithTheirCell() {
            GridPos low = new GridPos(1, 1), high = new GridPos(1, 2);
            foreach (var x in new[] { 0, 1, 2 }) _ranges.EnsureInARange(RangeType.UtilPower, new GridPos(x, 1));
            var upper = _ranges.EnsureInARange(RangeType.UtilPower, high);
            // The connector joins cell 1 of floor 1's range to the one-cell range above it, with
            // eid 7, and is found with its ends given in either order.
            _ranges.FindRangeThatContains(RangeType.UtilPower, low).MakeConnection(low, upper, high, 7);
            Assert.Equal(7, _ranges.FindConnectorOrNull(RangeType.UtilPower, high, low).eid);

            // Round trip: the saved data loads into a fresh tracker, and the connector and range
            // bounds come back.
            var loaded = NewTracker();
            loaded.Load(_ranges.Save());
            Assert.Equal(7, loaded.FindConnectorOrNull(RangeType.UtilPower, low, high).eid);
            Assert.Equal(2, loaded.FindRangeThatContains(RangeType.UtilPower, new GridPos(2, 1)).right);

            _ranges.RemoveFromARange(RangeType.UtilPower, low);
            Assert.Null(_ranges.FindConnectorOrNull(RangeType.UtilPower, high, low));
            // The upper end's one-cell range, on the floor above, has nothing left to hold it.
            Assert.Null(_ranges.FindRangeThatContains(RangeType.UtilPower, high));
            Assert.NotNull(_ranges.FindRangeThatContains(RangeType.UtilPower, new GridPos(2, 1)));
        }
    }
}
