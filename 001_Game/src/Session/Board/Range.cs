/*
 * A horizontal run of cells on row y, from left to right inclusive, of one RangeType. Its nodes
 * sit at positions that carry connectors to nodes in other ranges. A range grows or shrinks by one
 * end cell at a time. Connections create nodes on both sides through FindOrAddNode, and removing
 * one detaches both ends and drops any node left with no connectors. Serialization writes the type
 * and bounds, plus each connector once, from its upper end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Game.Session.Board {

[DebuggerDisplay("Range: {ToString()}")]
public class Range
{
	public RangeType type;
	public int y;
	public int left;
	public int right;
	public bool infraactive;
	public List<RangeNode> nodes = new List<RangeNode>();

	public Range(RangeType type, int y, int left, int right)
	{
		this.type = type;
		this.y = y;
		this.left = left;
		this.right = right;
	}

	/// <summary>
	/// Inclusive on both ends, so [3..5] has width 3, unlike BoardBoundaries, where width is a
	/// plain difference.
	/// </summary>
	public int width
	{
		get { return right - left + 1; }
	}
	
	public bool IsInsideRange(GridPos pos)
	{
		return pos.y == y &&
			   pos.x >= left &&
			   pos.x <= right;
	}

	public bool IsEndpoint(GridPos pos)
	{
		return pos.y == y &&
				(pos.x == left || pos.x == right);
	}

	/// <summary>
	/// Only a cell next to an end is accepted: with [3..5], x=6 gives [3..6] and x=2 gives [2..5].
	/// Any other x is logged and leaves the range unchanged. The row is not checked.
	/// </summary>
	public void Extend(GridPos pos)
	{
		if (pos.x == right + 1)
		{
			right++;
		}
		else if (pos.x == left - 1)
		{
			left--;
		}
		else
		{
			Logger.Error("Cannot add position " + pos + " to range " + this);
		}
	}

	/// <summary>
	/// Only an end cell can be removed. For a one-cell range [4..4], x=4 matches right first,
	/// giving right=3, which is below left.
	/// </summary>
	public void Shrink(GridPos pos)
	{
		if (pos.x == right)
		{
			right--;
		}
		else if (pos.x == left)
		{
			left++;
		}
		else
		{
			Logger.Error("Cannot remove position " + pos + " from range " + this);
		}
	}

	/// <summary>
	/// Matches a connector whose far node lies anywhere in other, not at a particular position.
	/// </summary>
	public RangeConnector FindConnection(GridPos pos, Range other)
	{
		RangeNode node = FindNodeAt(pos);
		if (node != null)
		{
			int num = 0;
			int count = node.connectors.Count;
			while (num < count)
			{
				RangeConnector rangeConnector = node.connectors[num];
				RangeNode otherEndpointOrNull = rangeConnector.GetOtherEndpointOrNull(node);
				if (otherEndpointOrNull != null && otherEndpointOrNull.range == other)
				{
					return rangeConnector;
				}
				num++;
			}
		}
		return null;
	}

	/// <summary>
	/// Matches on the far node's exact position, and only if that node's range has this range's
	/// type.
	/// </summary>
	public RangeConnector FindConnection(GridPos pos, GridPos target)
	{
		RangeNode node = FindNodeAt(pos);
		if (node != null)
		{
			int num = 0;
			int count = node.connectors.Count;
			while (num < count)
			{
				RangeConnector rangeConnector = node.connectors[num];
				RangeNode otherEndpointOrNull = rangeConnector.GetOtherEndpointOrNull(node);
				if (otherEndpointOrNull != null && otherEndpointOrNull.range != null && 
						otherEndpointOrNull.range.type == type && otherEndpointOrNull.pos.Equals(target))
				{
					return rangeConnector;
				}
				num++;
			}
		}
		return null;
	}

	/// <summary>
	/// If the node at mypos already connects to any node in other, that connector is returned, even
	/// when its far end is not at otherpos.
	/// </summary>
	public RangeConnector MakeConnection(GridPos mypos, Range other, GridPos otherpos, int eid)
	{
		RangeConnector rangeConnector = FindConnection(mypos, other);
		if (rangeConnector != null)
		{
			return rangeConnector;
		}
		RangeNode mynode = FindOrAddNode(mypos);
		RangeNode othernode = other.FindOrAddNode(otherpos);
		rangeConnector = new RangeConnector(mynode, othernode, eid);
		mynode.connectors.Add(rangeConnector);
		othernode.connectors.Add(rangeConnector);
		return rangeConnector;
	}

	/// <summary>
	/// Each end's range is read before that end is set to null, so a node left without connectors
	/// is dropped from its range.
	/// </summary>
	public void RemoveConnection(RangeConnector conn)
	{
		conn.upper.connectors.Remove(conn);
		conn.upper.range.MaybeRemoveEmptyNode(conn.upper);
		conn.upper = null;
		conn.lower.connectors.Remove(conn);
		conn.lower.range.MaybeRemoveEmptyNode(conn.lower);
		conn.lower = null;
	}

	private RangeNode FindOrAddNode(GridPos pos)
	{
		RangeNode rangeNode = FindNodeAt(pos);
		if (rangeNode != null)
		{
			return rangeNode;
		}
		rangeNode = new RangeNode(pos, this);
		nodes.Add(rangeNode);
		return rangeNode;
	}

	/// <summary>
	/// A detached node loses its range and navigation state, so it cannot be reached through the
	/// range any more.
	/// </summary>
	private void MaybeRemoveEmptyNode(RangeNode node)
	{
		if (node.connectors.Count == 0)
		{
			node.range = null;
			node.ResetNav();
			nodes.Remove(node);
		}
	}

	public RangeNode FindNodeAt(GridPos pos)
	{
		int num = 0;
		int count = nodes.Count;
		while (num < count)
		{
			if (nodes[num].pos.Equals(pos))
			{
				return nodes[num];
			}
			num++;
		}
		return null;
	}

	public override string ToString()
	{
		return string.Concat(type, " [", left, "..", right, ", ", y, "]");
	}

	internal Hashtable SerializeRange()
	{
		Hashtable hashtable = new Hashtable { 
			{ "t", (int)type },
			{ "l", left },
			{ "r", right },
		};
		ArrayList arrayList = SerializeConns();
		if (arrayList.Count > 0)
			hashtable.Add("conns", arrayList);
		return hashtable;
	}

	/// <summary>
	/// Only connectors whose upper end is in this range are written, so each connector appears once
	/// across all ranges.
	/// </summary>
	private ArrayList SerializeConns()
	{
		ArrayList arrayList = new ArrayList();
		int num = 0;
		int count = nodes.Count;
		while (num < count)
		{
			RangeNode rangeNode = nodes[num];
			int num2 = 0;
			int count2 = rangeNode.connectors.Count;
			while (num2 < count2)
			{
				RangeConnector rangeConnector = rangeNode.connectors[num2];
				if (rangeNode == rangeConnector.upper)
				{
					arrayList.Add(new Hashtable {
						{ "myx", rangeConnector.upper.pos.x },
						{ "ox", rangeConnector.lower.pos.x },
						{ "oy", rangeConnector.lower.pos.y },
						{ "eid", rangeConnector.eid },
					});
				}
				num2++;
			}
			num++;
		}
		return arrayList;
	}

}

}
