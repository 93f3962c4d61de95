/*
 * Holds an entity's placement flags and positions. worldpos starts at the -10000 sentinel, and
 * invalidpos checks only worldpos, returning true while either coordinate still equals that
 * sentinel.
 */
using Game.Session.Board;

namespace Game.Session.Entities.Data
{
	public class PlacementData
	{
		public static readonly int INVALID_POS = -10000;
		public static readonly WorldPos INVALID_POS_VECTOR = new WorldPos(INVALID_POS, INVALID_POS);
		public static readonly GridPos INVALID_GRID_POS = new GridPos(0, 0);

		public bool inserted;
		public bool isbuilt;

		public WorldPos worldpos = INVALID_POS_VECTOR;
		public GridPos gridpos = INVALID_GRID_POS;

		public bool invalidpos { get { return worldpos.x == INVALID_POS || worldpos.y == INVALID_POS; } }
	}
}
