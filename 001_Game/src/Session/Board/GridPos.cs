/*
 * Whole-cell grid position: x is the column, y the floor. The fractional form is GridPosF.
 */
using MideTra.Math;

namespace Game.Session.Board
{
    /// <summary>
    /// The debugger shows the value as "[x, y]".
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("GridPos: {ToString()}")]
    public struct GridPos : System.IEquatable<GridPos>
    {
        public int x;
        public int y;

        /// <summary>
        /// The second parameter is named floor and becomes y, since y is the floor.
        /// </summary>
        public GridPos(int x, int floor)
        {
            this.x = x;
            this.y = floor;
        }

        public float DistanceTo(GridPos other)
        {
            return VectorUtil.Distance(x, y, other.x, other.y, 2f);
        }

        /// <summary>
        /// Returns a new position and leaves this one unchanged: [2, 1].Add([3, 2]) gives [5, 3].
        /// </summary>
        public GridPos Add(GridPos other)
        {
            return new GridPos(x + other.x, y + other.y);
        }

        public GridPos Add(int x, int y)
        {
            return new GridPos(this.x + x, this.y + y);
        }

        /// <summary>
        /// Adding a fractional offset gives a GridPosF.
        /// </summary>
        public GridPosF Add(GridPosF other)
        {
            return new GridPosF(x + other.x, y + other.y);
        }

        public GridPosF Multiply(float scalar)
        {
            return new GridPosF(x * scalar, y * scalar);
        }

        public override string ToString()
        {
            return "[" + x + ", " + y + "]";
        }

        public bool Equals(GridPos other)
        {
            return x == other.x && y == other.y;
        }

        /// <summary>
        /// Returns false for null or for any object that is not a GridPos.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is GridPos && Equals((GridPos)obj);
        }

        /// <summary>
        /// Equal positions always give equal hashes, which agrees with Equals, so GridPos works as
        /// a dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            return (x * 7919) ^ y;
        }

        /// <summary>
        /// An implicit conversion, so a GridPos can be passed wherever a GridPosF is expected
        /// without a cast.
        /// </summary>
        public static implicit operator GridPosF(GridPos pos)
        {
            return new GridPosF(pos.x, pos.y);
        }
    }
}
