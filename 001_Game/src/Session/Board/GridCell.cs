/*
 * Stores one board position's state (floor flag, occupying unit id, wall entity id and endcap
 * kind) in a GridCellData, which is also what gets saved. Grid owns every cell, assigns its
 * position and drives all changes through the internal methods; the cell itself checks placement
 * rules and computes its endcap from neighbours looked up through the grid. An id of 0 means none
 * for both unit and wall.
 */
using System.Collections;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Systems.Requirements;
using MideTra.Util;
using UnityEngine;

//
// GridCell
//   Discrete 2D cell part of a grid representing a level of a tower.
//

namespace Game.Session.Board
{
    public class GridCell : Services.ISaveLoadProvider
    {
        /// <summary>
        /// Result of CanAddUnit; Grid.CanInsertIntoFootprint returns the first non-Success value
        /// found in a footprint.
        /// </summary>
        public enum GridAddResult
        {
            Success = 0,
            FailOutOfBounds = 1,
            FailUnitExists = 2,
            FailAnyFloorNeeded = 3,
            FailFinishedFloorNeeded = 4,
            FailRequirements = 5,
        }

        //Which grid cell we refer to
        public GridPos pos;
        /// <summary>
        /// Replaced as a whole by Load.
        /// </summary>
        GridCellData _data = new GridCellData();

        public GridCell()
        {
        }

        public void Initialize(GridPos pos)
        {
            this.pos = pos;
        }

        public void Release()
        {
            ResetVariables();

            pos.x = pos.y = 0;
        }

        private void ResetVariables()
        {
            _data.hasFloor = false;
            _data.unitId = 0;
            _data.wallId = 0;
        }

        //
        // Atts
        //

        public bool hasUnit { get { return (_data.unitId != 0); } }
        public bool hasWall { get { return (_data.wallId != 0); } }
        public bool hasFloor { get { return _data.hasFloor; } }

        public bool hasEndcapLeftRight { get { return _data.cap == Endcap.Left || _data.cap == Endcap.Right; } }
        public bool hasEndcapAny { get { return _data.cap != Endcap.None; } }

        public bool hasAnything { get { return this.hasFloor || this.hasEndcapAny || this.hasUnit; } }

        public int unitId { get { return _data.unitId; } }
        public int wallId { get { return _data.wallId; } }
        public bool hasEndcapLeft { get { return _data.cap == Endcap.Left; } }
        public bool hasEndcapRight { get { return _data.cap == Endcap.Right; } }
        public Endcap getEndcapType { get { return _data.cap; } }


        //
        // Mutations
        //

        internal bool CanAddFloor(EntityTemplate tmpl, PlacementRequirements reqs, out bool alreadyPlaced)
        {
            // Any floor or unit counts as already placed, which lets callers tell a taken spot
            // from failed requirements.
            if (_data.hasFloor || _data.unitId != 0)
            {
                alreadyPlaced = true;
                return false;
            }

            alreadyPlaced = false;

            if (reqs == null)
            {
                return true;
            }
            // Requirements are checked against this cell's own position.
            return reqs.CanPlace(tmpl, this, pos);
        }

        internal void AddFloor()
        {
            _data.hasFloor = true;
            // A cell with floor never keeps an endcap; UpdateEndcap also yields None for it.
            _data.cap = Endcap.None;
        }

        internal void RemoveFloor()
        {
            _data.hasFloor = false;
        }

        internal void UpdateEndcap(Grid grid, GridPos pos)
        {
            // The cap is cleared first, so a cell with floor or a null grid ends with None.
            _data.cap = Endcap.None;

            if (_data.hasFloor || grid == null)
            {
                return;
            }

            //check endcaps
            GridCell leftCell = grid.FindGridCellOrNull(pos.Add(-1, 0));
            GridCell rightCell = grid.FindGridCellOrNull(pos.Add(1, 0));
            GridCell belowCell = grid.FindGridCellOrNull(pos.Add(0, -1));


            // Named by which end of a floor run this cell caps: floor to the right sets hasLeft.
            // With floor at x 3 to 5, the empty cell at x 2 gets Left and the one at x 6 gets
            // Right.
            bool hasLeft = (rightCell != null && rightCell.hasFloor);
            bool hasRight = (leftCell != null && leftCell.hasFloor);
            bool hasBottom = (belowCell != null && belowCell.hasFloor);

            // Above ground, floor directly below takes precedence over side floor and yields one
            // of the LTop shapes or TopMiddle.
            if (hasBottom && pos.y > 0)
            {
                if (hasLeft && hasRight)
                {
                    _data.cap = Endcap.LTopBoth;
                }
                else if (hasLeft)
                {
                    _data.cap = Endcap.LTopLeft;
                }
                else if (hasRight)
                {
                    _data.cap = Endcap.LTopRight;
                }
                else
                {
                    _data.cap = Endcap.TopMiddle;
                }
            }
            else if (hasLeft || hasRight)
            {
                // Floor on both sides gives Both only at row 0 or higher; below ground the same
                // case falls to Right, e.g. at y = -1 hasRight is true so the !hasRight test
                // fails.
                if (hasLeft && hasRight && pos.y >= 0)
                {
                    _data.cap = Endcap.Both;
                }
                else if (!hasRight)
                {
                    _data.cap = Endcap.Left;
                }
                else
                {
                    _data.cap = Endcap.Right;
                }
            }
            else if (pos.y < -1)
            {
                //endcap shaft
                GridCell aboveCell = grid.FindGridCellOrNull(pos.Add(0, 1));
                // Under row -1, with no floor beside, floor directly above makes a pylon; rows 0
                // and -1 get no cap in this situation.
                if (aboveCell != null && aboveCell.hasFloor)
                {
                    _data.cap = Endcap.BasementPylon;
                }
            }
            else if (pos.y > 0)
            {
                // Above ground with nothing beside or below, the cap continues a vertical edge
                // from the cell below, so that cell's endcap must already be current: a Left or
                // LTopLeft below gives TopLeft here, and kinds not listed give None.
                Endcap bottomCellEndcap = (belowCell == null) ? Endcap.None : belowCell.getEndcapType;

                //this really isn't pretty, wherein we have to check left or right and see if the cell below is a vertical connection.
                //LOTS of code paths, but I think this is acceptable.
                if (bottomCellEndcap == Endcap.Left || bottomCellEndcap == Endcap.LTopLeft)
                {
                    _data.cap = Endcap.TopLeft;
                }
                else if (bottomCellEndcap == Endcap.Right || bottomCellEndcap == Endcap.LTopRight)
                {
                    _data.cap = Endcap.TopRight;
                }
                else if (bottomCellEndcap == Endcap.LTopBoth)
                {
                    _data.cap = Endcap.TopBoth;
                }
            }
        }


        internal void SetWallId(int wallId)
        {
			_data.wallId = wallId;
        }

        internal void ClearWallId()
        {
			_data.wallId = 0;
        }

        public GridCell.GridAddResult CanAddUnit(EntityTemplate tmpl, PlacementRequirements reqs, GridPos root)
        {

            // Checks run in a fixed order, so a cell lacking required floor reports
            // FailAnyFloorNeeded even if a unit is there.
            if (tmpl.placement.reqfloor && !_data.hasFloor)
            {
                return GridCell.GridAddResult.FailAnyFloorNeeded;
            }

            if (this.hasUnit)
            {
                return GridCell.GridAddResult.FailUnitExists;
            }

            if (tmpl.placement.reqfinishedfloor)
            {
                // Construction state lives on the wall entity that Grid.AddFloor starts building,
                // so that is what is checked.
                Entity floor = Game.ctx.entityman.Find(_data.wallId);
                if (floor.components.placement.NeedsToBeBuilt())
                {
                    return GridCell.GridAddResult.FailFinishedFloorNeeded;
                }
            }

            // Unlike CanAddFloor, requirements receive the footprint root rather than this cell's
            // position.
            if (reqs != null && !reqs.CanPlace(tmpl, this, root))
            {
                return GridCell.GridAddResult.FailRequirements;
            }

            return GridCell.GridAddResult.Success;
        }

        internal void AddUnit(int id)
        {
			_data.unitId = id;
        }

        internal void RemoveUnit()
        {
			_data.unitId = 0;
        }

        public override string ToString()
        {
            return "[GridCell " + pos.ToString() + "]";
        }

        /// <summary>
        /// True for any floor, endcap or unit; Grid.Save skips every other cell.
        /// </summary>
        internal bool needsToBeSaved { get { return this.hasAnything; } }

        public Hashtable Save()
        {
            Hashtable result = new Hashtable();

            // The position is saved so Grid.Load can pick the matching cell.
            result["pos"] = Game.serv.serializer.Serialize(this.pos, false);
            result["data"] = Game.serv.serializer.Serialize(_data, false);
            return result;
        }

        public void Load(Hashtable data)
        {
			// The position is parsed but discarded; the cell keeps the position set by Initialize,
			// which Grid.Load already used to choose this cell.
			Services.SaveLoadUtils.DeserializeSingleKey<GridPos>(data, "pos", (p) => {});
			Services.SaveLoadUtils.DeserializeSingleKey<GridCellData>(data, "data", (d) => { _data = d; });
		}
    }
}
