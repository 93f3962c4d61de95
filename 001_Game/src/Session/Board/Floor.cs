/*
 * Keeps one floor's ranges in one list per RangeType, indexed by the enum value, and edits them:
 * adding, removing, merging and splitting ranges while moving nodes to whichever new range now
 * covers their position. It also drops a node with all its connectors, removing one-cell ranges at
 * the other end that end up with no nodes and no floor under them. Ranges and their connections
 * are written to hashtables and read back in two passes: ranges first, then connections, which
 * find the far end through a RangeTracker. Initialize must run before any other call because it
 * creates rangelists; Release empties it and sets it to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Game.Session.Board {

public class Floor
{
	public int y;
	/// <summary>
	/// Indexed by (int)RangeType, with one list for each value below TOTAL, so GetRanges can index
	/// it directly.
	/// </summary>
	public List<List<Range>> rangelists;

	public void Initialize(int y)
	{
		this.y = y;
		rangelists = new List<List<Range>>();
		for (int i = 0, n = (int)RangeType.TOTAL; i < n; i++)
		{
			rangelists.Add(new List<Range>());
		}
	}

	public void Release()
	{
		foreach (List<Range> list in rangelists)
		{
			list.Clear();
		}
		rangelists.Clear();
		rangelists = null;
		y = 0;
	}

	/// <summary>
	/// The row comes from the argument, not the field: MergeRanges passes this.y, while
	/// SplitRangeAt passes pos.y.
	/// </summary>
	public Range AddRange(RangeType type, int y, int left, int right)
	{
		Range range = new Range(type, y, left, right);
		GetRanges(type).Add(range);
		return range;
	}

	public bool RemoveRange(Range range)
	{
		return GetRanges(range.type).Remove(range);
	}

	/// <summary>
	/// Returns the live list, so any change the caller makes edits this floor directly.
	/// </summary>
	public List<Range> GetRangesUnsafe(RangeType type)
	{
		return GetRanges(type);
	}

	private List<Range> GetRanges(RangeType type)
	{
		return rangelists[(int)type];
	}

	/// <summary>
	/// Linear scan that returns the first range of this type holding pos, matching both row and
	/// column, or null if none does.
	/// </summary>
	public Range FindRangeThatContains(RangeType type, GridPos pos)
	{
		List<Range> ranges = GetRanges(type);
		int num = 0;
		int count = ranges.Count;
		while (num < count)
		{
			if (ranges[num].IsInsideRange(pos))
			{
				return ranges[num];
			}
			num++;
		}
		return null;
	}

	/// <summary>
	/// Replaces a and b with one range spanning both; for example a [2..4] and b [5..7] become
	/// [2..7], and both sets of nodes move into it.
	/// </summary>
	public void MergeRanges(Range a, Range b)
	{
		RangeType type = a.type;
		int left = Math.Min(a.left, b.left);
		int right = Math.Max(a.right, b.right);
		List<Range> ranges = GetRanges(type);
		ranges.Remove(a);
		ranges.Remove(b);
		Range range = AddRange(type, this.y, left, right);
		MoveNodes(a, range);
		MoveNodes(b, range);
	}

	/// <summary>
	/// Cuts out the cell at pos; for example [2..8] split at x=5 becomes [2..4] and [6..8]. A node
	/// exactly at x=5 fits neither half, so it stays in the removed range.
	/// </summary>
	public void SplitRangeAt(Range range, GridPos pos)
	{
		RangeType type = range.type;
		int left = range.left;
		int right = pos.x - 1;
		int left2 = pos.x + 1;
		int right2 = range.right;
		List<Range> ranges = GetRanges(type);
		ranges.Remove(range);
		Range range2 = AddRange(type, pos.y, left, right);
		Range range3 = AddRange(type, pos.y, left2, right2);
		MoveNodes(range, range2);
		MoveNodes(range, range3);
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not shift entries not yet visited, and repoints each moved
	/// node at dest. Returns how many nodes stayed in src; the callers here ignore it.
	/// </summary>
	private int MoveNodes(Range src, Range dest)
	{
		List<RangeNode> nodes = src.nodes;
		int remaining = nodes.Count;
		for (int i = remaining - 1; i >= 0; i--)
		{
			RangeNode rangeNode = nodes[i];
			if (dest.IsInsideRange(rangeNode.pos))
			{
				src.nodes.RemoveAt(i);
				dest.nodes.Add(rangeNode);
				rangeNode.range = dest;
				remaining--;
			}
		}
		return remaining;
	}

	/// <summary>
	/// Static scratch list shared by every Floor, emptied again at the end of each call.
	/// </summary>
	static private List<RangeConnector> tmp_conns = new List<RangeConnector>();

	public void RemoveNodeAndAllItsConnections(RangeNode node)
	{
		// Works on a copy because RemoveConnection removes entries from node.connectors, which
		// would break a foreach over that list.
		tmp_conns.AddRange(node.connectors);
		foreach (RangeConnector rangeConnector in tmp_conns)
		{
			// Read before RemoveConnection, which sets conn.upper to null.
			Range range = rangeConnector.upper.range;
			node.range.RemoveConnection(rangeConnector);
			// A one-cell range left with no nodes is removed only when its grid cell has no floor.
			if (range.width == 1 && range.nodes.Count == 0)
			{
				GridCell gridCell = Game.ctx.board.grid.FindGridCellOrNull(new GridPos(range.left, range.y));
				if (gridCell != null && !gridCell.hasFloor)
				{
					Game.ctx.board.ranges.GetFloor(range).RemoveRange(range);
				}
			}
		}
		tmp_conns.Clear();
	}

	/// <summary>
	/// Returns null when no range of any type exists, so empty floors produce no entry.
	/// </summary>
	internal Hashtable SerializeFloorRangesOrNull()
	{
		ArrayList arrayList = SerializeRanges();
		if (arrayList.Count > 0)
		{
			return new Hashtable {
				{ "y", y },
				{ "ranges", arrayList }
			};
		}
		return null;
	}

	private ArrayList SerializeRanges()
	{
		ArrayList arrayList = new ArrayList();
		int j = 0;
		int count = rangelists.Count;
		while (j < count)
		{
			List<Range> list = rangelists[j];
			// Ranges of all types go into one flat list, and each entry keeps its type under "t".
			List<Hashtable> list2 = list.Select((Range range) => { return range.SerializeRange(); }).ToList<Hashtable>();
			if (list2.Count > 0)
			{
				arrayList.AddRange(list2);
			}
			j++;
		}
		return arrayList;
	}

	/// <summary>
	/// Each entry must carry "t", "l" and "r"; the row is taken from this floor, not from the data.
	/// </summary>
	internal void DeserializeRanges(ArrayList ranges)
	{
		int i = 0;
		int count = ranges.Count;
		while (i < count)
		{
			Hashtable hashtable = ranges[i] as Hashtable;
			RangeType type = (RangeType)Convert.ToInt32(hashtable["t"]);
			int left = Convert.ToInt32(hashtable["l"]);
			int right = Convert.ToInt32(hashtable["r"]);
			AddRange(type, this.y, left, right);
			i++;
		}
	}

	/// <summary>
	/// Second pass: every range must already exist, or the lookups in DeserializeConnection find
	/// nothing.
	/// </summary>
	internal void DeserializeConnections(RangeTracker tr, ArrayList ranges)
	{
		int i = 0;
		int count = ranges.Count;
		while (i < count)
		{
			Hashtable hashtable = ranges[i] as Hashtable;
			ArrayList arrayList = hashtable["conns"] as ArrayList;
			if (arrayList != null)
			{
				RangeType type = (RangeType)Convert.ToInt32(hashtable["t"]);
				int j = 0;
				int count2 = arrayList.Count;
				while (j < count2)
				{
					DeserializeConnection(tr, type, arrayList[j] as Hashtable);
					j++;
				}
			}
			i++;
		}
	}

	private void DeserializeConnection(RangeTracker tr, RangeType type, Hashtable conn)
	{
		int eid = Convert.ToInt32(conn["eid"]);
		int myx = Convert.ToInt32(conn["myx"]);
		int otherx = Convert.ToInt32(conn["ox"]);
		int othery = Convert.ToInt32(conn["oy"]);
		GridPos mypos = new GridPos(myx, this.y);
		GridPos otherpos = new GridPos(otherx, othery);
		Range range = FindRangeThatContains(type, mypos);
		Range otherrange = tr.FindRangeThatContains(type, otherpos);
		// If either end has no matching range, the connection is skipped without any error.
		if (range != null && otherrange != null)
			range.MakeConnection(mypos, otherrange, otherpos, eid);
	}
}

}
