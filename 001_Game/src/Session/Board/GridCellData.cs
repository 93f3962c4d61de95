/*
 * Holds one board cell: a floor flag, an end cap, and unit and wall ids.
 */
using System;

namespace Game.Session.Board
{
	[Serializable]
	public struct GridCellData
	{
		public bool hasFloor;

		public Endcap cap;

		public int unitId;

		public int wallId;
	}
}
