/*
 * Holds one Floor per grid row, each with its ranges of every RangeType, and keeps cells in ranges
 * as floors and pipes are added and removed. Saves the ranges and their connections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Services;

namespace Game.Session.Board
{
    public class RangeTracker : ISaveLoadProvider, SubManager<BoardManager>
    {
        private List<Floor> _floors;
        private int _bottom;

        public void Initialize(BoardManager manager)
        {
            _bottom = manager.grid.mapbottom;
            _floors = new List<Floor>();
            for (int y = _bottom, top = manager.grid.maptop; y < top; y++)
            {
                var floor = new Floor();
                floor.Initialize(y);
                _floors.Add(floor);
            }
        }

        public void Release()
        {
            foreach (var floor in _floors) floor.Release();
            _floors.Clear();
            _floors = null;
        }

        /// <summary>Returns the live list, ordered from the lowest floor up.</summary>
        public List<Floor> GetAllFloorsUnsafe()
        {
            return _floors;
        }

        /// <summary>Null when y is outside the grid.</summary>
        public Floor GetFloor(int y)
        {
            int i = y - _bottom;
            return (i >= 0 && i < _floors.Count) ? _floors[i] : null;
        }

        public Floor GetFloor(Range range)
        {
            return GetFloor(range.y);
        }

        public Range FindRangeThatContains(RangeType type, GridPos pos)
        {
            var floor = GetFloor(pos.y);
            return floor != null ? floor.FindRangeThatContains(type, pos) : null;
        }

        /// <summary>Only a range that is connected through to the supply (infraactive) counts.</summary>
        public Range FindConnectedRangeThatContains(RangeType type, GridPos pos)
        {
            var range = FindRangeThatContains(type, pos);
            return range != null && range.infraactive ? range : null;
        }

        public RangeConnector FindConnectorOrNull(RangeType type, GridPos pos, GridPos otherpos)
        {
            var range = FindRangeThatContains(type, pos);
            return range != null ? range.FindConnection(pos, otherpos) : null;
        }

        /// <summary>
        /// Puts pos in a range: extends a range that ends next to it, merges the two ranges on both
        /// sides, or starts a one-cell range.
        /// </summary>
        public Range EnsureInARange(RangeType type, GridPos pos)
        {
            var floor = GetFloor(pos.y);
            if (floor == null) return null;
            var range = floor.FindRangeThatContains(type, pos);
            if (range != null) return range;

            var left = floor.FindRangeThatContains(type, pos.Add(-1, 0));
            var right = floor.FindRangeThatContains(type, pos.Add(1, 0));
            if (left != null) {
                left.Extend(pos);
                if (right != null) floor.MergeRanges(left, right);
            } else if (right != null) {
                right.Extend(pos);
            } else {
                floor.AddRange(type, pos.y, pos.x, pos.x);
            }
            return floor.FindRangeThatContains(type, pos);
        }

        /// <summary>
        /// Takes pos out of its range, dropping the node there with its connections: a one-cell
        /// range goes, an end shrinks, and an inner cell splits the range in two.
        /// </summary>
        public void RemoveFromARange(RangeType type, GridPos pos)
        {
            var floor = GetFloor(pos.y);
            var range = floor != null ? floor.FindRangeThatContains(type, pos) : null;
            if (range == null) return;

            var node = range.FindNodeAt(pos);
            if (node != null) floor.RemoveNodeAndAllItsConnections(node);

            if (range.width == 1) {
                floor.RemoveRange(range);
            } else if (range.IsEndpoint(pos)) {
                range.Shrink(pos);
            } else {
                floor.SplitRangeAt(range, pos);
            }
        }

        public Hashtable Save()
        {
            var floors = new ArrayList();
            foreach (var floor in _floors) {
                var data = floor.SerializeFloorRangesOrNull();
                if (data != null) floors.Add(data);
            }
            return new Hashtable { { "floors", floors } };
        }

        /// <summary>
        /// Replaces every range. All ranges are made before any connection, since connections span
        /// floors.
        /// </summary>
        public void Load(Hashtable data)
        {
            var floors = data["floors"] as ArrayList;
            if (floors == null) return;
            foreach (var floor in _floors) {
                int y = floor.y;
                floor.Release();
                floor.Initialize(y);
            }
            foreach (Hashtable fd in floors) {
                var floor = GetFloor(Convert.ToInt32(fd["y"]));
                if (floor != null) floor.DeserializeRanges(fd["ranges"] as ArrayList);
            }
            foreach (Hashtable fd in floors) {
                var floor = GetFloor(Convert.ToInt32(fd["y"]));
                if (floor != null) floor.DeserializeConnections(this, fd["ranges"] as ArrayList);
            }
        }
    }
}
