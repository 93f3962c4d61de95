/*
 * Shows one selected heatmap as a translucent texture on a quad covering the whole map, with a
 * screen-space border around the scenario's board boundaries. HeatmapsDisplay owns the texture,
 * quad and border. ShowHeatmap picks the type, toggles their visibility and marks the texture
 * dirty, and Update redraws it when it is dirty or a game minute has passed. HeatmapsDisplayBorder
 * keeps four UI lines on the canvas and moves them whenever the camera moves or zooms while they
 * are visible. Each needs Initialize before use and Release to destroy what it made and drop its
 * listeners.
 */
using System;
using Game.Entities.Config;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Sim;
using Game.Services.Settings;
using Game.Util;
using UnityEngine;
using Object = UnityEngine.Object;


namespace Game.Session.Board
{
	public class HeatmapsDisplay
	{
		/// <summary>
		/// DISABLED means no heatmap is shown, and Update does nothing.
		/// </summary>
		private HeatmapType _heatmap = HeatmapType.DISABLED;
		public HeatmapType currentHeatmap
		{
			get { return _heatmap; }
		}

		public bool isShowingHeatmap
		{
			get { return (_heatmap != HeatmapType.DISABLED); }
		}


		private Texture2D _tex;
		private GameObject _texquad;

		private BoardManager _board;

		private HeatmapsDisplayBorder _border;


		#region Displaying heatmaps


		internal void Initialize(BoardManager board)
		{
			_board = board;
			_border = new HeatmapsDisplayBorder();
			_border.Initialize();

			// One pixel per grid cell. Bilinear filtering blends neighbouring cells, and clamping
			// stops the edges wrapping.
			_tex = new Texture2D(board.grid.mapwidth, board.grid.mapheight, TextureFormat.RGBA32, false);
			_tex.wrapMode = TextureWrapMode.Clamp;
			_tex.filterMode = FilterMode.Bilinear;

			// Clear
			_tex.DrawFilledRectangle(
				new Rect(0f, 0f, _tex.width, _tex.height),
				new Color32(0, 0, 0, 128));
			// Apply uploads the translucent black fill so the texture is valid before any heatmap
			// is drawn.
			_tex.Apply();

			_texquad = GenerateBackground(GridDebugger.PREFAB);
			_texquad.GetComponent<MeshRenderer>().material.mainTexture = _tex;
			_texquad.name = "Heatmap Overlay";
			// Stays hidden until ShowHeatmap selects a type.
			_texquad.SetActive(false);
		}


		internal void Release()
		{
			Object.Destroy(_texquad);
			Object.Destroy(_tex);

			_border.Release();
			_border = null;

			_board = null;
		}


		public void ShowHeatmap(HeatmapType type)
		{
			_heatmap = type;
			// Forces a redraw on the next Update, even if no game minute has passed.
			_heatmapsDirty = true;

			_texquad.SetActive(type != HeatmapType.DISABLED);
			_border.Toggle(type != HeatmapType.DISABLED);
		}


		/// <summary>
		/// Static, so shared across instances; only RefreshHeatmap writes them.
		/// </summary>
		private static Heatmap _lastHeatmap;
		private static HeatmapSettingsEntry _lastSettings;

		/// <summary>
		/// Draws the map in _heatmap; Update passes that same value as type.
		/// </summary>
		private void RefreshHeatmap(HeatmapType type)
		{
			var grid = _board.grid;

			_lastHeatmap = _board.heatmaps.GetHeatmap(_heatmap);
			_lastSettings = (_lastHeatmap == null) ?
				(null) : (_lastHeatmap.FindSettings());

			// Clear
			_tex.DrawFilledRectangle(
				new Rect(0f, 0f, _tex.width, _tex.height),
				new Color32(0, 0, 0, 128));

			if (_lastSettings != null)
			{
				// Calculate the values
				float multInnerRev = _lastSettings.positive ? 1f : -1f;
				// Moves grid coordinates so the map's left and bottom edge lands on pixel 0.
				var inner2outer = new GridPos(-grid.mapleft, -grid.mapbottom);

				// Outer rows and columns are not drawn and keep the translucent black fill.
				for (int y = grid.mapbottom + 1, yend = grid.maptop - 1; y < yend; y++)
				{
					for (int x = grid.mapleft + 1, xend = grid.mapright - 1; x < xend; x++)
					{
						var gridpos = new GridPos(x, y);
						var texpos = gridpos.Add(inner2outer);

						float value = _lastHeatmap.GetValue(gridpos) * multInnerRev;
						value = MathUtil.Clamp(value, -1f, 1f);
						// Easing through sine keeps the sign and the range: 0.5 becomes about
						// 0.71, and ±1 stays ±1.
						value = (float) Math.Sin(value * Math.PI / 2d);

						// Positive values drive the green channel and negative ones the red
						// channel, at half alpha.
						Color color = new Color(
							(value * -1f),
							(value),
							0f, 0.5f);

						_tex.SetPixel(texpos.x, texpos.y, color);
					}
				}
			}

			// Submit
			_tex.Apply();
		}

		private bool _heatmapsDirty = false;

		/// <summary>
		/// Nothing is redrawn while disabled.
		/// </summary>
		internal void Update()
		{
			if (_heatmap == HeatmapType.DISABLED)
			{
				return;
			}

			if (_heatmapsDirty || Game.ctx.clock.DidMinuteChangeOnLastFrame(0f))
			{
				RefreshHeatmap(_heatmap);
				_heatmapsDirty = false;
			}
		}


		/// <summary>
		/// Instantiates the named prefab, scales it to cover the whole map in world units, and
		/// pushes it back to the GridOverlay layer's depth.
		/// </summary>
		private GameObject GenerateBackground(string prefabname)
		{
			// Build the background
			Object prefab = Resources.Load(prefabname);
			GameObject quad = Object.Instantiate(prefab) as GameObject;

			// Set the scale to cover the region
			var grid = _board.grid;
			var rect = new Rect(
				grid.mapleft * Grid.CELLSIZE.x, grid.mapbottom * Grid.CELLSIZE.y,
				grid.mapwidth * Grid.CELLSIZE.x, grid.mapheight * Grid.CELLSIZE.y);
			BackdropManager.ResizeGameObjectToMatchRect(quad, rect);

			// Move down behind everything
			var pos = quad.transform.localPosition;
			pos.z = AnimationEntry.FindDepth(AnimationLayer.GridOverlay);
			quad.transform.localPosition = pos;

			return quad;
		}

		#endregion
	}


	/// <summary>
	/// Four screen-space lines that outline the scenario's board boundaries while a heatmap is
	/// shown.
	/// </summary>
	public class HeatmapsDisplayBorder
	{
		private CameraService _camera;
		private GameObject _container;

		private GameObject _ht;
		private GameObject _hb;
		private GameObject _vl;
		private GameObject _vr;

		public void Initialize()
		{

			// Create container

			_camera = Game.serv.camera;
			// Made the canvas's first child, so other UI draws over it; it starts hidden.
			_container = new GameObject();
			_container.name = "Heatmap Border Container";
			_container.transform.SetParent(UIUtil.FindCanvas().transform);
			_container.transform.SetAsFirstSibling();

			// Listen for camera changes

			_camera.OnCameraPositionChanged.Add(OnCameraMovement);
			_camera.OnCameraZoomChanged.Add(OnCameraMovement);

			AddLines();
			Toggle(false);
		}


		/// <summary>
		/// Hides the lines, destroys them, unsubscribes with the same delegates added in
		/// Initialize, then destroys the container.
		/// </summary>
		public void Release()
		{

			// Stop listening for camera changes

			Toggle(false);
			RemoveLines();
			_camera.OnCameraPositionChanged.Remove(OnCameraMovement);
			_camera.OnCameraZoomChanged.Remove(OnCameraMovement);

			// Destroy UI
			Object.Destroy(_container);
			_container = null;
			_camera = null;
		}


		public bool showing
		{
			// Follows the container's active state, which Toggle sets.
			get { return _container.activeSelf; }
		}


		/// <summary>
		/// Turn on or off the ruler display entirely.
		/// </summary>
		public void Toggle(bool show)
		{
			_container.SetActive(show);

			if (show)
			{
				RepositionElements();
			}
		}


		/// <summary>
		/// Called whenever the position or zoom of the observed camera has changed.
		/// Updates the ruler lines to properly reflect the game world.
		/// </summary>
		private void OnCameraMovement()
		{
			// Hidden borders skip the work; Toggle(true) repositions them when they are shown
			// again.
			if (showing)
			{
				RepositionElements();
			}
		}


		private void RemoveLines()
		{
			// The line fields are cleared only when there are children to destroy.
			if (_container.transform.childCount > 0)
			{
				_ht = _hb = _vl = _vr = null;
				UIUtil.DestroyAllChildren(_container);
			}
		}


		private void AddLines()
		{
			CreateElements();
			RepositionElements();
		}


		internal void RecreateAllRulers()
		{
			RemoveLines();
			AddLines();
		}


		/// <summary>
		/// Lines are created at the origin; RepositionElements gives them position and size.
		/// </summary>
		private void CreateElements()
		{

			// Create UI lines
			_vl = UIUtil.MakeUIPrefab(UIPrefab.LotVLineBorder, _container, 0, 0);
			_vr = UIUtil.MakeUIPrefab(UIPrefab.LotVLineBorder, _container, 0, 0);
			_ht = UIUtil.MakeUIPrefab(UIPrefab.LotHLineBorder, _container, 0, 0);
			_hb = UIUtil.MakeUIPrefab(UIPrefab.LotHLineBorder, _container, 0, 0);
		}


		/// <summary>
		/// Converts the boundary's bottom-left and top-right corners to screen space and uses the
		/// difference as the span. The vertical lines get that height at the left and right edges,
		/// and the horizontal lines get the width plus 1 at the bottom and top edges.
		/// </summary>
		internal void RepositionElements()
		{
			Grid grid = Game.ctx.board.grid;

			BoardBoundaries boundaries = Game.ctx.scenario.board.board;
			GridPos gridpos = new GridPos(boundaries.left, boundaries.bottom);
			GridPos gridsize = new GridPos(boundaries.width, boundaries.height);

			Vector2 screenpos = _camera.WorldToScreenPos(grid.GridPosToWorldPos(gridpos));
			Vector2 screenposend = _camera.WorldToScreenPos(grid.GridPosToWorldPos(gridpos.Add(gridsize)));

			float screenheight = screenposend.y - screenpos.y;
			float screenwidth = screenposend.x - screenpos.x;

			AdjustLine(_vl, boundaries.left, boundaries.bottom, 0f, screenheight);
			AdjustLine(_vr, boundaries.right, boundaries.bottom, 0f, screenheight);

			AdjustLine(_ht, boundaries.left, boundaries.bottom, screenwidth + 1, 0f);
			AdjustLine(_hb, boundaries.left, boundaries.top, screenwidth + 1, 0f);
		}

		/// <summary>
		/// Places the line at the screen point of grid corner (x, y). Only a positive size is
		/// applied, so the axis passed as 0, or a negative span, keeps the prefab's size.
		/// </summary>
		private void AdjustLine(GameObject line, int x, int y, float screenwidth, float screenheight)
		{
			var worldpos = new WorldPos(x * Grid.CELLSIZE.x, y * Grid.CELLSIZE.y);
			var rect = line.GetComponent<RectTransform>();

			rect.localPosition = _camera.WorldToScreenPos(worldpos);

			if (screenheight > 0f)
			{
				rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, screenheight);
			}

			if (screenwidth > 0f)
			{
				rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenwidth);
			}
		}

	}
}
