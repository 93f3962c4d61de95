/*
 * Records the most recent navigation search and, while shownav is set, draws the grid cells, nav
 * ranges, range nodes and that search as immediate-mode GL quads and lines. Initialize must run
 * first: it sets up the path lists and creates the HeatmapsDisplay that Update ticks and
 * HideHeatmaps switches off. ShowPath copies data only while shownav is already true, so a search
 * finished before switching it on is never drawn. OnPostRender wraps all drawing in a matrix push
 * and pop, with the shared line material's first pass active.
 */
using System.Collections.Generic;
using Game.Services;
using Game.Util;
using UnityEngine;


namespace Game.Session.Board
{
	// Handles nav path debugging, and also serves as the entry point
	// for the heatmaps debugging display.
	public class GridDebugger : SubManager<BoardManager>
	{
		/// <summary>
		/// Resource name of the background prefab; HeatmapsDisplay loads it for its overlay quad.
		/// </summary>
		public const string PREFAB = "Grid Debugger Background";


		/// <summary>
		/// Gates both path capture in ShowPath and all drawing in OnPostRender.
		/// </summary>
		public bool shownav;
		private BoardManager _board;
		/// <summary>
		/// Target cells of the last search's path and of every link it visited; ShowPath clears and
		/// refills both, so only one search is shown at a time.
		/// </summary>
		private List<GridPos> _lastpath;
		private List<GridPos> _lastvisited;

		private HeatmapsDisplay _heatmaps;
		public HeatmapsDisplay heatmaps
		{
			get { return _heatmaps; }
		}


		public void Initialize(BoardManager board)
		{
			_board = board;
			_lastpath = new List<GridPos>();
			_lastvisited = new List<GridPos>();
			_heatmaps = new HeatmapsDisplay();
			_heatmaps.Initialize(board);
		}


		/// <summary>
		/// Clearing shownav here makes OnPostRender return before touching the released fields.
		/// </summary>
		public void Release()
		{
			_heatmaps.Release();
			_heatmaps = null;
			shownav = false;
			_lastpath = null;
			_board = null;
		}


		public void Update()
		{
			_heatmaps.Update();
		}


		/// <summary>
		/// Keeps only each link's target cell, in the order the result lists them.
		/// </summary>
		public void ShowPath(NavResult result)
		{
			if (shownav == false)
			{
				return;
			}

			_lastpath.Clear();
			_lastvisited.Clear();

			foreach (SearchLink link in result.path)
			{
				_lastpath.Add(link.target);
			}

			foreach (SearchLink link in result.visited)
			{
				_lastvisited.Add(link.target);
			}
		}


		public void HideHeatmaps()
		{
			_heatmaps.ShowHeatmap(HeatmapType.DISABLED);
		}


		#region Drawing Grid Debug


		/// <summary>
		/// Draw order sets overlap: cells first, ranges over them, then red visited markers, then
		/// green path markers last, so path cells that were also visited show green. The path is
		/// drawn only when the visited list is non-empty.
		/// </summary>
		private void DoDrawNavDebug()
		{
			_board.grid.ForEachGridCell(DrawGridCell);
			DrawRanges();

			if (_lastvisited.Count > 0)
			{
				_lastvisited.ForEach((pos) => DrawPathNode(pos, Color.red));
				_lastpath.ForEach((pos) => DrawPathNode(pos, Color.green));
			}
		}

		/// <summary>
		/// Centres horizontally in the cell but sits 10 units above the cell's bottom edge,
		/// matching DrawPathNode. With a 20 by 30 cell, (2,3) maps to x = 2.5 * 20 = 50 and y = 3 *
		/// 30 + 10 = 100.
		/// </summary>
		private Vector3 GridPosToDebugPos(GridPos pos)
		{
			return new Vector3(
				(pos.x + 0.5f) * Grid.CELLSIZE.x,
				pos.y * Grid.CELLSIZE.y + 10f,
				0f);
		}

		private void DrawGridCell(GridCell cell)
		{
			// A unit takes priority over a floor, and anything else is gray.
			var color =
				cell.hasUnit ? Color.magenta :
				cell.hasFloor ? Color.green :
				Color.gray;

			// Half alpha keeps the scene visible under the overlay.
			color.a = 0.5f;

			var center = new Vector3(
				(cell.pos.x + 0.5f) * Grid.CELLSIZE.x,
				(cell.pos.y + 0.5f) * Grid.CELLSIZE.y,
				0f);

			// Half the cell size, so the square fills the cell exactly; the z part is ignored
			// because DrawSquare writes z = 0.
			var radius = new Vector3(
				0.5f * Grid.CELLSIZE.x,
				0.5f * Grid.CELLSIZE.y,
				1f);

			DrawSquare(center, radius, color);
		}

		private void DrawRanges()
		{
			// Reads nav ranges through Game.ctx.board, not the _board field. Each range gets
			// yellow end markers and a yellow line between its end cells' centres, raised 10 units
			// to the same height as the path markers.
			_board.grid.ForEachFloor((y) =>
			{
				var floor = Game.ctx.board.ranges.GetFloor(y);
				var ranges = floor.GetRangesUnsafe(RangeType.Nav);
				foreach (var range in ranges)
				{
					var debugPosA = (Vector3) Game.ctx.board.grid.GridPosFToWorldPos(new GridPosF(range.left + 0.5f, range.y));
					var debugPosB = (Vector3) Game.ctx.board.grid.GridPosFToWorldPos(new GridPosF(range.right + 0.5f, range.y));
					debugPosA.y += 10;
					debugPosB.y += 10;

					DrawPathNode(new GridPos(range.left, range.y), Color.yellow);
					DrawPathNode(new GridPos(range.right, range.y), Color.yellow);

					DrawLine(debugPosA, debugPosB, Color.yellow);

					foreach (var node in range.nodes)
					{
						DrawNodeAndConnections(node);
					}
				}
			});
		}

		/// <summary>
		/// Draws a magenta square with a half-size of 3 units at the node, then a line to the far
		/// end of each of its connectors.
		/// </summary>
		private void DrawNodeAndConnections(RangeNode node)
		{
			var posA = GridPosToDebugPos(node.pos);
			var size = new Vector3(3, 3, 1);
			DrawSquare(posA, size, Color.magenta);

			foreach (var connector in node.connectors)
			{
				var other = connector.GetOtherEndpointOrNull(node);
				var posB = GridPosToDebugPos(other.pos);

				DrawLine(posA, posB, Color.magenta);
			}
		}

		/// <summary>
		/// Uses the same position as GridPosToDebugPos but a fixed half-size of 5, so the marker is
		/// 10 by 10 units whatever the cell size.
		/// </summary>
		private void DrawPathNode(GridPos cellpos, Color c)
		{
			var center = new Vector3(
				(cellpos.x + 0.5f) * Grid.CELLSIZE.x,
				cellpos.y * Grid.CELLSIZE.y + 10f,
				0);

			var radius = new Vector3(5, 5, 1);

			DrawSquare(center, radius, c);
		}


		/// <summary>
		/// Will create if missing.
		/// </summary>
		private static void CreateLineMaterial()
		{
			// Loaded once and cached in a static field shared by every instance.
			if (lineMaterial == null)
			{
				lineMaterial = Resources.Load("DebugLinesMaterial") as Material;
			}
		}


		private static Material lineMaterial;


		internal void OnPostRender()
		{
			if (!shownav)
			{
				return;
			}

			CreateLineMaterial();

			// The push and pop keep this drawing from leaving matrix changes behind for other
			// rendering.
			GL.PushMatrix();
			// Must come before the GL.Begin calls so the quads and lines use this material.
			lineMaterial.SetPass(0);

			DoDrawNavDebug();

			GL.PopMatrix();
		}



		/// <summary>
		/// Each line is its own Begin/End batch.
		/// </summary>
		private void DrawLine(Vector3 a, Vector3 b, Color c)
		{
			GL.Begin(GL.LINES);
			GL.Color(c);
			GL.Vertex(a);
			GL.Vertex(b);
			GL.End();
		}

		/// <summary>
		/// radius is a half-extent; the four corners run from bottom-left around to top-left, all
		/// at z = 0.
		/// </summary>
		private void DrawSquare(Vector3 center, Vector3 radius, Color c)
		{
			GL.Begin(GL.QUADS);
			GL.Color(c);
			GL.Vertex3(center.x - radius.x, center.y - radius.y, 0);
			GL.Vertex3(center.x + radius.x, center.y - radius.y, 0);
			GL.Vertex3(center.x + radius.x, center.y + radius.y, 0);
			GL.Vertex3(center.x - radius.x, center.y + radius.y, 0);
			GL.End();
		}


		#endregion
	}
}
