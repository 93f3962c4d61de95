/*
 * An undirected edge between two RangeNodes, tagged with the id of the entity that created it. The
 * endpoints are stored ordered by y. DoesConnect accepts them in either order, and
 * GetOtherEndpointOrNull walks across the edge from one end.
 */
using System.Diagnostics;

namespace Game.Session.Board
{
    [DebuggerDisplay("RangeConnector: {ToString()}")]
    public class RangeConnector
    {
        public RangeNode lower;
        public RangeNode upper;
        public int eid;

        public RangeConnector(RangeNode a, RangeNode b, int eid)
        {
            // The node with the larger y becomes upper; on equal y, a is lower and b is upper.
            // With a.y = 2 and b.y = 5, b is upper.
            upper = a.pos.y <= b.pos.y ? b : a;
            lower = a.pos.y > b.pos.y ? b : a;
            this.eid = eid;
        }

        public bool DoesConnect(RangeNode a, RangeNode b)
        {
            return (a == lower && b == upper) || (a == upper && b == lower);
        }

        public RangeNode GetOtherEndpointOrNull(RangeNode candidate)
        {
            if (candidate == lower) return upper;
            if (candidate == upper) return lower;
            return null;
        }

        public override string ToString()
        {
            return "[" + lower.pos + " => " + upper.pos + "]";
        }

    } /* class RangeConnector */
} /* namespace Game.Session.Board */
