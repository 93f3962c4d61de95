/*
 * A point in a Range, with its connectors and the per-search state NavTask writes to. NavStatus is
 * a struct stored inline, so writes through node.nav change the node itself. ResetNav puts every
 * cost at infinity and clears the status and previous node, so any finite cost found later counts
 * as an improvement.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Game.Session.Board
{
    [DebuggerDisplay("RangeNode: {ToString()}")]
    public class RangeNode
    {
        public enum Status
        {
            Unvisited,
            InOpenSet,
            InClosedSet
        }

        public Range range;
        public GridPos pos;
        public List<RangeConnector> connectors;
        public NavStatus nav;


        public RangeNode(GridPos pos, Range range)
        {
            this.pos = pos;
            this.range = range;
            this.connectors = new List<RangeConnector>();
            ResetNav();
        }

        public void ResetNav()
        {
            nav.f = float.PositiveInfinity;
            nav.g = float.PositiveInfinity;
            nav.h = float.PositiveInfinity;
            nav.status = Status.Unvisited;
            nav.previous = null;
        }

        /// <summary>
        /// f is the sum of the two values, so g = 6.3 and h = 10 give f = 16.3.
        /// </summary>
        public void SetNavFGHValues(float distanceSoFar, float distanceToGoal)
        {
            nav.g = distanceSoFar;
            nav.h = distanceToGoal;
            nav.f = distanceSoFar + distanceToGoal;
        }

        public override string ToString()
        {
            return "[" + pos + " in " + range + " with " + connectors.Count + " conns / [f=" + nav.f + ", g="+ nav.g +", h=" + nav.h + "]";
        }

        public struct NavStatus
        {
            public Status status;
            public float f;   // the cost function f=g+h
            public float g;   // the distance so far (original graph edge weights)
            public float h;   // heuristic function h=distance*2
            public RangeNode previous;
        }
    } /* class RangeNode */

    /// <summary>
    /// Compares and hashes RangeType by its underlying int value.
    /// </summary>
    public class RangeTypeComparer : IEqualityComparer<RangeType>
    {
        public bool Equals(RangeType lhs, RangeType rhs) { return lhs == rhs; }
        public int GetHashCode(RangeType layer) { return (int) layer; }
    }
} /* Game.Session.Board */
