using System;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Systems.Requirements;

namespace Game.Session.Entities.Config {
    /// <summary>
    /// Where and how an entity sits on the grid: its footprint (size cells up and right of its
    /// root cell), how it is built and removed, and what placing it requires.
    /// </summary>
    public class PlacementConfig : BaseConfig {
        public GridPos size = new GridPos(1, 1);
        public float buildhours;
        public bool buildsite;
        public bool insertinmap;
        public bool snap;
        public bool usepeepmap;
        public bool allowswallpaperunder;
        public bool insertvfx;
        public bool multiplace;
        public bool paint;
        public bool reqfloor;
        public bool reqfinishedfloor;
        public PlacementRequirements reqs;
        public BlockRemoveTest blockremove = BlockRemoveTest.Never;
        public string blockremoveloc;
        public RemoveType onremove;

        public override Type GetComponentType() {
            return typeof(PlacementComponent);
        }

        /// <summary>
        /// Calls proc for each footprint cell of an entity rooted at root; with validateInsideGrid,
        /// cells outside the grid are skipped.
        /// </summary>
        public void ForEachFootprintPosition(Grid grid, GridPos root, Grid.GridPosFn proc, bool validateInsideGrid = false) {
            for (int y = 0; y < size.y; y++) {
                for (int x = 0; x < size.x; x++) {
                    GridPos pos = root.Add(x, y);
                    if (!validateInsideGrid || grid.IsGridPosValid(pos)) {
                        proc(pos);
                    }
                }
            }
        }

        /// <summary>
        /// True when test passes for every footprint cell visited as ForEachFootprintPosition does.
        /// </summary>
        public bool EveryFootprintPosition(Grid grid, GridPos root, Predicate<GridPos> test, bool validateInsideGrid = false) {
            bool all = true;
            ForEachFootprintPosition(grid, root, pos => { all = all && test(pos); }, validateInsideGrid);
            return all;
        }
    }
}
