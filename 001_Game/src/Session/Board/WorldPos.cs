/*
 * A 2D float position in world space, with addition, distance, interpolation and explicit
 * conversions to and from Unity vectors. Converting to Vector3 sets z to 0, and converting from
 * Vector3 drops z. Equality is an exact float comparison with no tolerance.
 */
using System.Diagnostics;
using Game.Util;
using MideTra.Math;

namespace Game.Session.Board {

	[DebuggerDisplay("WorldPos: {ToString()}")]
	public struct WorldPos : System.IEquatable<WorldPos> {
		public float x, y;
		
		public WorldPos(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public float DistanceTo(WorldPos other) {
			return VectorUtil.Distance(x, y, other.x, other.y);
		}

        /// <summary>
        /// Each axis is interpolated separately with the same factor p.
        /// </summary>
        public static WorldPos Lerp(WorldPos a, WorldPos b, float p) {
            return new WorldPos(
                MathUtil.Interpolate(p, a.x, b.x),
                MathUtil.Interpolate(p, a.y, b.y)
            );
		}

		public override string ToString() {
			return "[" + x + ", " + y + "]";
		}

		public WorldPos Add(WorldPos other) {
			return new WorldPos(x + other.x, y + other.y);
		}

		public WorldPos Add(float x, float y) {
			return new WorldPos(this.x + x, this.y + y);
		}

		/// <summary>
		/// Exact comparison, so positions reached by different arithmetic can differ by rounding
		/// and compare unequal.
		/// </summary>
		public bool Equals(WorldPos other) {
			return x == other.x && y == other.y;
		}

		public override bool Equals(object obj) {
			return obj != null && obj is WorldPos && Equals((WorldPos)obj);
		}

		/// <summary>
		/// Equal positions hash equally; because XOR is symmetric, (1, 2) and (2, 1) also collide.
		/// </summary>
		public override int GetHashCode() {
			return x.GetHashCode() ^ y.GetHashCode();
		}

		public static explicit operator UnityEngine.Vector2(WorldPos pos) {
			return new UnityEngine.Vector2(pos.x, pos.y);
		}

		public static explicit operator UnityEngine.Vector3(WorldPos pos) {
			return new UnityEngine.Vector3(pos.x, pos.y);
		}

		/// <summary>
		/// The z component is discarded.
		/// </summary>
		public static explicit operator WorldPos(UnityEngine.Vector3 vec) {
			return new WorldPos(vec.x, vec.y);
		}

		public static explicit operator WorldPos(UnityEngine.Vector2 vec) {
			return new WorldPos(vec.x, vec.y);
		}

		public static bool operator ==(WorldPos a, WorldPos b) {
			return a.Equals(b);
		}

		public static bool operator !=(WorldPos a, WorldPos b) {
			return !a.Equals(b);
		}
	}
}
