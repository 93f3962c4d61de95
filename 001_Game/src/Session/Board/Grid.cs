/*
 * Holds the board as a flat array of GridCell, one for each integer position inside the scenario's
 * boundaries, and converts between signed grid positions, array indices and world coordinates.
 * Positions may be negative: an origin offset shifts them so the bottom-left corner maps to index
 * 0, and rows are stored bottom to top. AddFloor and ClearFloor recompute the endcaps of nearby
 * empty cells, then create, refresh or destroy each touched cell's wall entity, firing
 * onFloorChanged for every cell updated. Unit placement is checked cell by cell over a rectangular
 * footprint before it is written. Save stores only non-empty cells, and OnAfterLoad drops ids of
 * entities that no longer exist.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Systems.Requirements;
using MideTra.Math;
using MideTra.Util;
using UnityEngine;

//
// Grid
//   2D grid of GridCell.
//   * Not scene dependent; logic is independent of Unity Scene
//
namespace Game.Session.Board
{
    /// <summary>
    /// A grid position with fractional parts; equality compares both floats exactly, so values
    /// reached by different arithmetic may not compare equal.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("GridPosF: {ToString()}")]
    public struct GridPosF : System.IEquatable<GridPosF>
    {
        public float x;
        public float y;
        public GridPosF(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float DistanceTo(GridPos other)
        {
            return VectorUtil.Distance(x, y, other.x, other.y, 2f);
        }

        public float DistanceTo(GridPosF other)
        {
            return VectorUtil.Distance(x, y, other.x, other.y, 2f);
        }

        public GridPosF Add(GridPosF other)
        {
            return new GridPosF(this.x + other.x, this.y + other.y);
        }

        public GridPosF Add(GridPos other)
        {
            return new GridPosF(this.x + other.x, this.y + other.y);
        }

        public GridPosF Add(float x, float y)
        {
            return new GridPosF(this.x + x, this.y + y);
        }

        public GridPosF Multiply(float scalar)
        {
            return new GridPosF(this.x * scalar, this.y * scalar);
        }

        public WorldPos ToWorldPos()
        {
            // Resolves through the global board's grid, so it needs a live session board; the
            // result is scaled by CELLSIZE, e.g. (1.5, 2) becomes (75, 300).
            return Game.ctx.board.grid.GridPosFToWorldPos(this);
        }

        public override string ToString()
        {
            return "[" + x + ", " + y + "]";
        }

        public bool Equals(GridPosF other)
        {
            return (x == other.x) && (y == other.y);
        }
        public override bool Equals(System.Object obj)
        {
            return (obj != null && obj is GridPosF ? this.Equals((GridPosF)obj) : false);
        }
        public override int GetHashCode()
        {
            // XOR makes (1, 2) and (2, 1) hash alike; Equals still tells them apart.
            return x.GetHashCode() ^ y.GetHashCode();
        }

        /// <summary>
        /// Floors rather than truncates, so negative fractions land in the cell to the left or
        /// below: (-0.5, 1.7) becomes (-1, 1), where a plain cast would give (0, 1).
        /// </summary>
        public static explicit operator GridPos(GridPosF pos)
        {
            return new GridPos((int)System.Math.Floor(pos.x), (int)System.Math.Floor(pos.y));
        }
        public static bool operator ==(GridPosF a, GridPosF b)
        {
            return a.Equals(b);
        }
        public static bool operator !=(GridPosF a, GridPosF b)
        {
            return !a.Equals(b);
        }
    }

    /// <summary>
    /// Uses BoardManager's CreateEntity and DestroyEntity for wall entities, and takes part in
    /// save/load for the cells.
    /// </summary>
    public class Grid : Services.ISaveLoadProvider, Services.ISaveLoadObserver, SubManager<BoardManager>
    {
        public delegate void GridFloorFn(int floorindex);
        public delegate void GridPosFn(GridPos gridpos);

        /// <summary>
        /// World units per cell, 50 wide and 150 tall; every grid/world conversion multiplies or
        /// divides by it.
        /// </summary>
        public static readonly Vector2 CELLSIZE = new Vector2(50f, 150f);

        //To convert between grid and world pos, this is the origin GridCell's position:
        GridPos _mapsize = new GridPos();
        /// <summary>
        /// Added to a grid position to get a zero-based column and row; Initialize sets it to minus
        /// the scenario's left and bottom, so with left -5 column -5 becomes column 0.
        /// </summary>
        GridPos _origin = new GridPos();

        /// <summary>
        /// Left and bottom are inclusive, right and top exclusive: with left -5 and width 10,
        /// mapright is 5 and every loop stops at x = 4.
        /// </summary>
        public int mapleft { get { return -_origin.x; } }
        public int mapbottom { get { return -_origin.y; } }
        public int mapright { get { return _mapsize.x - _origin.x; } }
        public int maptop { get { return _mapsize.y - _origin.y; } }
        public int mapwidth { get { return _mapsize.x; } }
        public int mapheight { get { return _mapsize.y; } }
        public int mapcellcount { get { return _mapsize.x * _mapsize.y; } }

        //
        // Initialize
        //

        public Listeners<GridCell> onFloorChanged { get; private set; }

        /// <summary>
        /// Row-major with the bottom row first: index = row * mapwidth + column, sized mapwidth *
        /// mapheight in Initialize.
        /// </summary>
        GridCell[] _cells = null;

        BoardManager _board = null;

        public void Initialize(BoardManager board)
        {
            _board = board;

            //create GridCells
            BoardBoundaries bb = Game.ctx.scenario.board.board;

            // The size is fixed here from the current scenario; nothing else in this class resizes
            // the array.
            _mapsize = new GridPos(bb.width, bb.height);
            _origin = new GridPos(-bb.left, -bb.bottom);

            _cells = new GridCell[mapcellcount];
            for (int i = 0; i < mapcellcount; i++)
            {
                // Cells are created first and given positions afterwards, because ForEachGridPos
                // and GridPosToGridIndex depend on _origin and _mapsize set just above.
                _cells[i] = new GridCell();
            }

            //initialize all cells
            ForEachGridPos((GridPos pos) =>
            {
                this._cells[GridPosToGridIndex(pos)].Initialize(pos);
            });

            // UpdateWall invokes this list on every call, so no floor or unit change may run
            // before Initialize has created it.
            onFloorChanged = new Listeners<GridCell>();
        }

        public void Release()
        {
            //deinit all cells
            this.onFloorChanged.Clear();
            this.onFloorChanged = null;

            foreach (GridCell cell in _cells)
            {
                cell.Release();
            }
            _cells = null;
            _board = null;
        }

        //
        // Cell queries
        //

        public GridCell FindGridCell(Entity e)
        {
            return FindGridCell(e.data.placement.gridpos);
        }

        public GridCell FindGridCell(GridPos pos)
        {
            // No bounds check here: callers must pass a position inside the map, or use
            // FindGridCellOrNull instead.
            return _cells[GridPosToGridIndex(pos)];
        }

        public GridCell FindGridCell(GridPosF pos)
        {
            // The explicit cast floors each coordinate, so (2.9, 0.1) reads cell (2, 0).
            return _cells[GridPosToGridIndex((GridPos)pos)];
        }

		public GridCell FindGridCellOrNull(Entity e)
        {
            return FindGridCellOrNull(e.data.placement.gridpos);
        }

        public GridCell FindGridCellOrNull(GridPos pos)
        {
            return (!IsGridPosValid(pos)) ? null : FindGridCell(pos);
        }

        public Entity FindEntityOrNull(GridPos pos)
        {
            GridCell cell = FindGridCellOrNull(pos);
			// Null when the position is off the map or the cell holds no unit; otherwise the unit
			// id is resolved through the entity manager.
			return cell != null && cell.hasUnit ? Game.ctx.entityman.Find(cell.unitId) : null;
        }

        //
        // Conversions
        //

        public int GridPosToGridIndex(int gridx, int gridy)
        {
            // With origin (5, 2) and width 10, grid (-5, -2) maps to index 0 and (0, 0) to 2 * 10
            // + 5 = 25.
            int x = gridx + _origin.x;
            int y = gridy + _origin.y;
            //offset into the array
            return y * _mapsize.x + x;
        }

        public int GridPosToGridIndex(GridPos gridpos)
        {
            int x = gridpos.x + _origin.x;
            int y = gridpos.y + _origin.y;
            //offset into the array
            return y * _mapsize.x + x;
        }

        //This is the anwer to "can unit wiggle here?"
        public bool IsGridPosValid(GridPos gridpos)
        {
            int x = gridpos.x + _origin.x;
            int y = gridpos.y + _origin.y;
            // Both shifted coordinates must lie in [0, size); every OrNull lookup and cursor pick
            // relies on this test.
            return (x >= 0 && y >= 0 && x < _mapsize.x && y < _mapsize.y);
        }

        //Valid for "is there floor on floor 5?"
        public bool IsFloorValid(int floor)
        {
            // Checks only the row range, so a floor index can be valid while a given x on it is
            // not.
            int y = floor + _origin.y;
            return (y >= 0 && y < _mapsize.y);
        }

        public WorldPos GridPosToWorldPos(GridPos gridpos)
        {
            return new WorldPos(gridpos.x * CELLSIZE.x, gridpos.y * CELLSIZE.y);
        }

        public WorldPos GridPosFToWorldPos(GridPosF gridpos)
        {
            return new WorldPos(gridpos.x * CELLSIZE.x, gridpos.y * CELLSIZE.y);
        }

        /// <summary>
        /// Floors each quotient so a point inside a cell maps to that cell: (120, -10) gives (2,
        /// -1), since 120 / 50 = 2.4 and -10 / 150 is about -0.07.
        /// </summary>
        public GridPos WorldPosToGridPos(WorldPos worldpos)
        {
            return new GridPos(
                Mathf.FloorToInt(worldpos.x / CELLSIZE.x),
                Mathf.FloorToInt(worldpos.y / CELLSIZE.y)
            );
        }

        /// <summary>
        /// Same flooring as WorldPosToGridPos but kept as floats: (120, -10) gives (2.0, -1.0).
        /// </summary>
        public GridPosF WorldPosToGridPosFSnapping(WorldPos worldpos)
        {
            return new GridPosF(
                Mathf.Floor(worldpos.x / CELLSIZE.x),
                Mathf.Floor(worldpos.y / CELLSIZE.y)
            );
        }

        /// <summary>
        /// Keeps the fraction: (120, -10) gives (2.4, about -0.067).
        /// </summary>
        public GridPosF WorldPosToGridPosFNotSnapping(WorldPos worldpos)
        {
            return new GridPosF(
                worldpos.x / CELLSIZE.x,
                worldpos.y / CELLSIZE.y
            );
        }

        //
        // Grid bounds
        //

        public void ForEachFloor(GridFloorFn proc)
        {
            // Visits each row index from mapbottom up to maptop - 1 in ascending order.
            for (int y = this.mapbottom; y < this.maptop; y++)
            {
                proc(y);
            }
        }

        public void ForEachGridCell(int floorindex, System.Action<GridCell> proc)
        {
            // floorindex is not checked; it must be a valid row (see IsFloorValid) before calling.
            for (int x = this.mapleft; x < this.mapright; x++)
            {
                GridCell cell = this.FindGridCell(new GridPos(x, floorindex));
                proc(cell);
            }
        }

        public void ForEachGridCell(System.Action<GridCell> proc)
        {
            // Walks the array in index order, left to right within a row and rows from bottom to
            // top.
            foreach (GridCell cell in _cells)
            {
                proc(cell);
            }
        }

        public void ForEachGridCellWithFloor(System.Action<GridCell> proc)
        {
            foreach (GridCell cell in _cells)
            {
                if (cell.hasFloor)
                {
                    proc(cell);
                }
            }
        }

        public void ForEachGridCellWithFloor(int floorindex, System.Action<GridCell> proc)
        {
            for (int x = this.mapleft; x < this.mapright; x++)
            {
                GridCell cell = this.FindGridCell(new GridPos(x, floorindex));
                if (cell.hasFloor)
                {
                    proc(cell);
                }
            }
        }

        public void ForEachGridCellWithEndcap(System.Action<GridCell> proc)
        {
            foreach (GridCell cell in _cells)
            {
                if (cell.hasEndcapAny)
                {
                    proc(cell);
                }
            }
        }

        public void ForEachGridPos(int floorindex, GridPosFn proc)
        {
            for (int x = this.mapleft; x < this.mapright; x++)
            {
                proc(new GridPos(x, floorindex));
            }
        }

        public void ForEachGridPos(GridPosFn proc)
        {
            for (int y = this.mapbottom; y < this.maptop; y++)
            {
                for (int x = this.mapleft; x < this.mapright; x++)
                {
                    proc(new GridPos(x, y));
                }
            }
        }

        public void ForEachGridPos(GridPosFn proc, int padding)
        {
            // Padding trims both ends of each axis: a 10 by 6 map with padding 1 visits 8 columns
            // on 4 rows, and padding of half a dimension or more visits nothing.
            for (int y = (this.mapbottom + padding), endy = (this.maptop - padding); y < endy; y++)
            {
                for (int x = (this.mapleft + padding), endx = (this.mapright - padding); x < endx; x++)
                {
                    proc(new GridPos(x, y));
                }
            }
        }

        /// <summary>
        /// Collect all the entities, no duplicates and in order, on a floor.
        /// </summary>
        /// <param name="floorindex"></param>
        /// <param name="test"></param>
        /// <param name="results"></param>
		public List<Entity> CollectFloorEntities(int floorindex, System.Predicate<Entity> test, List<Entity> results = null)
        {
            EntityManager entityman = Game.ctx.entityman;

            // A supplied list is cleared and reused, so its earlier contents are lost; the same
            // list is returned.
            if (results == null)
            {
                results = new List<Entity>();
            }
            else
            {
                results.Clear();
            }
            // A unit spanning several columns fills adjacent cells with one id, since
            // DoInsertIntoFootprint writes rectangles; remembering the last id seen skips those
            // repeats so each unit is tested once. Empty cells (id 0) leave prevId unchanged.
            int prevId = 0;

            for (int x = this.mapleft; x < this.mapright; x++)
            {
                GridPos pos = new GridPos(x, floorindex);
                GridCell cell = this.FindGridCell(pos);
                int eid = cell.unitId;
                if (eid == 0 || eid == prevId) {
					continue;
                }
                else {
                    Entity e = entityman.Find(eid);
                    if (e != null && test(e))
                    {
                        results.Add(e);
                    }
                    // Set even when the entity is missing or fails the test, so its other columns
                    // are not looked up again.
                    prevId = eid;
                }
            }

            return results;
        }

        //
        //
        //

        public GridCell FindEntrance()
        {
            // Returns the leftmost cell with floor on row 0, or null when row 0 has no floor.
            for (int x = this.mapleft; x < this.mapright; x++)
            {
                GridCell cell = this.FindGridCell(new GridPos(x, 0));
                if (cell.hasFloor)
                {
                    return cell;
                }
            }

            return null;
        }


        /// <summary> Add floor using template data, which may be a wall or a room. </summary>
        public bool CanAddFloor(GridPos gridpos, EntityTemplate template, out bool alreadyPlaced)
        {
            alreadyPlaced = false;

            // Off-map positions and templates without placement data fail before anything else,
            // even with the cheat on; alreadyPlaced stays false for them.
            if(!IsGridPosValid(gridpos) || template.placement == null) {
                return false;
            }

            // The cheat skips the cell's occupancy and requirement checks, so alreadyPlaced is
            // never set true on this path.
            if (Game.serv.globals.settings.cheats.allowplacementanywhere) {
                return true;
            }

            GridCell cell = this.FindGridCell(gridpos);
            if (!cell.CanAddFloor(template, template.placement.reqs, out alreadyPlaced)) {
                return false;
            }
            return true;
        }

        /// <summary> The visual implementation of "add floor."  Validate your request to add (eg, CanAddFloor()) before calling this method. </summary>
        /// <param name="gridpos"></param>
        /// <param name="instant"> Passed on to the new floor's construction; if true, it is built instantly.</param>
        public void AddFloor(GridPos gridpos, bool instant)
        {
            GridCell cell = FindGridCell(gridpos);
            cell.AddFloor();

            // Neighbour endcaps depend on this cell's floor, so they are recomputed after it is
            // set; they may gain or lose endcaps and, with them, wall entities.
            UpdateEndcapsAround(gridpos);

            // Creates this cell's wall entity now that hasFloor is true; the Find below depends on
            // that id.
            UpdateWall(cell);

            Entity wallent = Game.ctx.entityman.Find(cell.wallId);
            // Starts construction of the new wall, forwarding instant unchanged.
            wallent.components.placement.StartBuilding(instant);

        }
        /// <summary> The visual implementation of "remove floor."  Does not do any requirements checking. </summary>
        public void ClearFloor(GridPos gridpos, bool shutdown)
        {
            GridCell cell = this.FindGridCell(gridpos);
            cell.RemoveFloor();

            // With a null grid, GridCell.UpdateEndcap only sets the cap to None and returns, so on
            // shutdown no endcap is recomputed and neighbours are left alone.
            if (shutdown) {
                cell.UpdateEndcap(null, new GridPos(0, 0));
            } else {
				// Otherwise the emptied cell may itself become an endcap next to remaining floor,
				// so it is recomputed first without touching its wall, then its neighbours along
				// with their walls.
				UpdateEndcap(cell.pos, false);
				UpdateEndcapsAround(gridpos);
            }

            // Destroys the wall if the cell ended with neither floor nor endcap, otherwise keeps
            // it and refreshes its sprite.
            UpdateWall(cell);
        }

        /// <summary>
        /// Recomputes the cells whose endcap reads this position: left and right always; on or
        /// above ground the row above, whose cells read the floor and endcap of the cell below; on
        /// or below ground the cell below, which under row -1 reads this floor for a basement
        /// pylon. Left and right run first so the diagonal cells above see their below cells
        /// already updated. At y = 0 all six are visited.
        /// </summary>
        void UpdateEndcapsAround(GridPos pos) {
            UpdateEndcap(pos.Add(-1, 0), true);
            UpdateEndcap(pos.Add(+1, 0), true);

            if (pos.y >= 0)
            {
                UpdateEndcap(pos.Add(-1, +1), true);
                UpdateEndcap(pos.Add(0, +1), true);
                UpdateEndcap(pos.Add(+1, +1), true);
            }
            if (pos.y <= 0)
            {
                UpdateEndcap(pos.Add(0, -1), true);
            }
        }

        public bool CanSetWallpaper(GridPos pos, WallpaperConfig wallpaper)
        {
            GridCell cell = FindGridCell(pos);
            if (!cell.hasWall)
            {
                return false;
            }

            if (cell.hasUnit)
            {
                Entity unit = Game.ctx.entityman.Find(cell.unitId);
                // Removing wallpaper is accepted over any unit at once, skipping the construction
                // and same-id checks below.
                if (wallpaper.id == WallpaperConfig.NO_WALLPAPER_ID)
                {
                    return true;
                }
                // Otherwise the unit's config must allow wallpaper beneath it.
                if (!unit.config.placement.allowswallpaperunder)
                {
                    return false;
                }
            }

            Entity wallent = Game.ctx.entityman.Find(cell.wallId);
            // A wall still under construction cannot take wallpaper.
            if (wallent.components.placement.NeedsToBeBuilt())
            {
                return false;
            }

            string walldefid = wallent.data.floor.wallpaperid;
            // Applying the wallpaper already on the wall is rejected.
            return (wallpaper.id != walldefid);
        }

        public void SetWallpaper(GridPos pos, WallpaperConfig wallpaper)
        {
            bool nowallpaper = (wallpaper.id == WallpaperConfig.NO_WALLPAPER_ID);

            GridCell cell = FindGridCell(pos);

            Entity wallent = Game.ctx.entityman.Find(cell.wallId);
            // A missing wall is harmless when clearing wallpaper but logged as an error when
            // applying one; either way nothing changes.
            if (wallent == null)
            {
                if (nowallpaper)
                {
                    return;
                } else
                {
                    Logger.Error("Missing wall while setting wallpaper at " + pos);
                    return;
                }
            }

            wallent.data.floor.wallpaperid = wallpaper.id;

            // Passing true also refreshes the wall sprites of the left and right neighbours.
            UpdateWall(cell, true);
        }

        void UpdateWall(GridCell cell)
        {
            UpdateWall(cell, false);
        }

        /// <summary>
        /// For the given cell, keeps a wall entity exactly while it has floor or an endcap: creates
        /// one lazily, refreshes its sprite, or destroys it. onFloorChanged fires on every call,
        /// including when nothing changed.
        /// </summary>
        public void UpdateWall(GridCell cell, bool checkNeighbors)
        {
            if (cell.hasFloor || cell.hasEndcapAny)
            {
                if (!cell.hasWall)
                {
                    CreateWallEntity(cell);
                }
                UpdateWallSprite(cell);

                if (checkNeighbors)
                {
                    //recompute neighbors too
                    TryUpdateNeighborSprite(cell, -1, 0);
                    TryUpdateNeighborSprite(cell, +1, 0);
                }
            }
            else if (cell.hasWall)
            {
                DestroyWallEntity(cell);
            }

            onFloorChanged.Invoke(cell);
        }

        void TryUpdateNeighborSprite(GridCell cell, int dx, int dy)
        {
            // Neighbours off the map or without a wall are skipped; only their sprite is
            // refreshed, never their wall created.
            GridCell neighbor = this.FindGridCellOrNull(cell.pos.Add(dx, dy));
            if (neighbor != null && neighbor.hasWall)
            {
                UpdateWallSprite(neighbor);
            }
        }

        /// <summary>
        /// Off-map positions are ignored, so cells on the map edge can pass neighbours outside the
        /// grid.
        /// </summary>
        void UpdateEndcap(GridPos pos, bool updatewall)
        {
            GridCell cell = this.FindGridCellOrNull(pos);
            if (cell != null) {
                cell.UpdateEndcap(this, pos);
                if (updatewall) {
                    UpdateWall(cell);
                }
            }
        }

        void CreateWallEntity(GridCell cell)
        {
            WorldPos worldpos = GridPosToWorldPos(cell.pos);

            // Spawns the wall from the "floor-base" template at the cell's lower-left world corner
            // and records its id in the cell.
            Entity e = _board.CreateEntity("floor-base", worldpos, true, null);
            cell.SetWallId(e.id);
        }

        void UpdateWallSprite(GridCell cell)
        {
            // Expects wallId to resolve to an entity; OnAfterLoad clears dangling ids before
            // calling this.
            Entity e = Game.ctx.entityman.Find(cell.wallId);
            e.components.floor.UpdateWallpaper(cell);
        }

        void DestroyWallEntity(GridCell cell)
        {
            Entity e = Game.ctx.entityman.Find(cell.wallId);

            // The id is cleared first so the cell stops pointing at the wall even when the entity
            // is already gone.
            cell.ClearWallId();
            if (e != null)
            {
                _board.DestroyEntity(e, true);
            }
        }

        //Updates endcaps.
        public void DebugUpdateAllEndcaps()
        {
            // Array order is bottom row first, which matters: upper endcaps copy the endcap type
            // of the cell below, so that one must already be current. Cells with floor are skipped
            // since AddFloor leaves them with no endcap.
            ForEachGridCell((GridCell cell) =>
            {
                if (!cell.hasFloor)
                {
                    UpdateEndcap(cell.pos, true);
                }
            });
        }

        //
        // Placement
        //

        GridCell.GridAddResult CanInsertIntoCell(GridPos pos, EntityTemplate tmpl, PlacementRequirements reqs, GridPos root)
        {
            // Off-map cells of a footprint report FailOutOfBounds instead of indexing past the
            // array.
            if (!IsGridPosValid(pos))
            {
                return GridCell.GridAddResult.FailOutOfBounds;
            }

            GridCell cell = FindGridCell(pos);
            return cell.CanAddUnit(tmpl, reqs, root);
        }

        void DoInsertIntoCell(GridPos pos, Entity e)
        {
            DoInsertIntoCell(pos, e.id);
        }

        void DoInsertIntoCell(GridPos pos, int id)
        {
            GridCell cell = FindGridCell(pos);
            cell.AddUnit(id);
            // After placing the unit, refreshes this wall and its left and right neighbours'
            // sprites and fires onFloorChanged.
            UpdateWall(cell, true);
        }

        void DoRemoveFromCell(GridPos pos, Entity e)
        {
            GridCell cell = FindGridCell(pos);
            // Clears whatever unit id the cell holds, without checking it belongs to e.
            cell.RemoveUnit();
            UpdateWall(cell, true);
        }

		public GridCell.GridAddResult CanInsertIntoFootprint(GridPos root, EntityTemplate template, PlacementRequirements reqs)
        {

            // The footprint runs up and right from root: root (2, 3) with size (3, 2) checks x 2
            // to 4 on rows 3 and 4, bottom row first, and returns the first failing cell's result.
            // Requirements receive the root, not each cell's position.
            GridPos size = template.placement.size;
            GridPos pos = root;

            for (int y = root.y, endy = root.y + size.y; y < endy; y++)
            {
                pos.y = y;
                for (int x = root.x, endx = root.x + size.x; x < endx; x++)
                {
                    pos.x = x;
                    GridCell.GridAddResult result = CanInsertIntoCell(pos, template, reqs, root);
                    if (result != GridCell.GridAddResult.Success)
                    {
                        return result;
                    }
                }
            }
            return GridCell.GridAddResult.Success;
        }

        public void DoInsertIntoFootprint(GridPos root, Entity e)
        {
            // Nothing is checked here; validate with CanInsertIntoFootprint first, since
            // DoInsertIntoCell overwrites any unit id already in a cell.
            GridPos size = e.config.placement.size;
            GridPos pos = root;

            for (int y = root.y, endy = root.y + size.y; y < endy; y++)
            {
                pos.y = y;
                for (int x = root.x, endx = root.x + size.x; x < endx; x++)
                {
                    pos.x = x;
                    DoInsertIntoCell(pos, e);
                }
            }
        }

        public void DoRemoveFromFootprint(GridPos root, Entity e)
        {
            // Uses the entity's current config size, which must match the footprint inserted
            // earlier to clear the same cells.
            GridPos size = e.config.placement.size;
            GridPos pos = root;

            for (int y = root.y, endy = root.y + size.y; y < endy; y++)
            {
                pos.y = y;
                for (int x = root.x, endx = root.x + size.x; x < endx; x++)
                {
                    pos.x = x;
                    DoRemoveFromCell(pos, e);
                }
            }
        }

        public GridCell PickCellUnderCursor(WorldPos worldpos)
        {
            GridPos gridpos = WorldPosToGridPos(worldpos);
            if (!IsGridPosValid(gridpos))
            {
                return null;
            }
            return FindGridCell(gridpos);
        }

        //Checks clicking on entities
        public Entity PickEntityUnderCursor(WorldPos worldpos)
        {
            GridCell cell = PickCellUnderCursor(worldpos);
            if (cell == null)
            {
                return null;
            }

            GridPosF gridpos = WorldPosToGridPosFSnapping(worldpos);

            // Peeps take priority over anything stored in the cell.
            Entity peep = Game.ctx.board.peeppos.FindPeepUnderCursor(gridpos, worldpos);
            if (peep != null) {
                return peep;
            }

            Entity result = null;
            float bestDepth = float.PositiveInfinity;

            //test small objects first
            int eid;

            // Only one candidate per cell: the unit if present, otherwise the wall.
            if (cell.hasUnit)
            {
                eid = cell.unitId;
            }
            else if (cell.hasWall)
            {
                eid = cell.wallId;
            }
            else
            {
                eid = 0;
            }

            if (eid != 0)
            {
                Entity e = Game.ctx.entityman.Find(eid);
                float depth = GetEntityDepthIfSelectable(e, eid);
                // Depth is +Infinity for a missing or unselectable entity, and the strict
                // comparison against the +Infinity start then leaves result null.
                if (depth < bestDepth)
                {
                    bestDepth = depth;
                    result = e;
                }
            }

            return result;
        }

        private float GetEntityDepthIfSelectable(Entity e, int eid)
        {
            // A missing entity is logged; an existing but unselectable one returns +Infinity
            // silently.
            if (e != null && e.config.selection != null && e.config.selection.selectable)
            {
                return e.config.selection.FindSelectionDepth();
            }
            else if (e == null)
            {
                Logger.Warning("Missing entity id " + eid);

            }
            return float.PositiveInfinity;
        }

        //
        //
        //

        public Hashtable Save()
        {
            Hashtable result = new Hashtable();

            // Only cells with floor, endcap or unit are written, each carrying its own position so
            // Load can find it.
            result["cells"] = new ArrayList(_cells.Where(cell => cell.needsToBeSaved).Select(cell => cell.Save()).ToArray());

            return result;
        }

        public void Load(Hashtable data)
        {
            // Cells absent from the data keep their current state, and entries whose position lies
            // outside this grid are dropped.
            if (data.ContainsKey("cells"))
            {
                ArrayList cells = Game.serv.serializer.Deserialize(data["cells"], typeof(ArrayList)) as ArrayList;
                if (cells != null)
                {
                    for (int i = 0, c = cells.Count; i < c; i++)
                    {
                        Hashtable celldef = cells[i] as Hashtable;
                        Services.SaveLoadUtils.DeserializeSingleKey<GridPos>(celldef, "pos", (p) => {
                            GridCell cell = FindGridCellOrNull(p);
                            if (cell != null)
                            {
                                cell.Load(celldef);
                            }
                        });
                    }
                }
            }
        }

        public void OnBeforeSave()
        {
        }

        public void OnAfterLoad()
        {
            // Expects the entity manager to hold the loaded entities already: unit and wall ids
            // without a matching entity are cleared, and surviving walls get their sprites
            // refreshed.
            EntityManager entityman = Game.ctx.entityman;

            foreach (GridCell cell in _cells)
            {
                if (cell.hasUnit)
                {
                    if (!entityman.ContainsEntityWithId(cell.unitId))
                    {
                        cell.RemoveUnit();
                    }
                }

                if (cell.hasWall)
                {
                    if (!entityman.ContainsEntityWithId(cell.wallId))
                    {
                        cell.ClearWallId();
                    }
                    else
                    {
                        UpdateWallSprite(cell);
                    }
                }
            }
        }
    }
}
