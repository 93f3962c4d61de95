/*
 * Draws a ruler overlay on the building lot. It consists of a background object sized to the lot's
 * cell rectangle, plus UI lines on every column and row boundary and one label per floor. The
 * rulers sit in a container placed first under the canvas. Initialize builds everything and leaves
 * it hidden. Show turns it on and calls RepositionElements, which maps the lot's corners from grid
 * to world to screen space and lays out each line and label. If the lot's size no longer matches
 * the element counts, repositioning first rebuilds all rulers. Release tears everything down and
 * needs Initialize to have run.
 */
using System.Collections.Generic;
using Game.Entities.Config;
using Game.Services;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Util;
using UnityEngine;

namespace Game.UI.Session.Lot
{
    public class LotGrid
    {
        private CameraService _camera;
        private GameObject _overlay;
        private GameObject _container;
        /// <summary>
        /// These lists are created in AddRulers and sized from the lot: width+1 vertical lines,
        /// height+1 horizontal lines and height labels. RepositionElements compares them with the
        /// current lot to detect a resize.
        /// </summary>
        private List<GameObject> _hlines;
        private List<GameObject> _vlines;
        private List<GameObject> _floorlabels;

        private const string BACKGROUNDPREFAB = "Lot Overlay Background";

        /// <summary>
        /// The container must exist before AddRulers, because every ruler prefab is parented to it.
        /// Hide comes last, so the overlay stays off until Show is called.
        /// </summary>
        public void Initialize()
        {
            _camera = Game.serv.camera;
            _overlay = GenerateBackground(BACKGROUNDPREFAB);

            _container = new GameObject();
            _container.name = "Lot Rulers Container";
            _container.transform.SetParent(UIUtil.FindCanvas().transform);
            // Being the first child of the canvas makes the rulers draw beneath every later
            // sibling in the UI.
            _container.transform.SetAsFirstSibling();

            AddRulers();
            Hide();
        }

        /// <summary>
        /// RemoveRulers runs before the container is destroyed, because it reads the container's
        /// child count.
        /// </summary>
        public void Release()
        {
            Hide();

            RemoveRulers();
            Object.Destroy(_container);
            Object.Destroy(_overlay);

            _container = null;
            _overlay = null;
            _camera = null;
        }

        public void Show()
        {
            _overlay.SetActive(true);
            _container.SetActive(true);
            RepositionElements();
        }

        public void Hide()
        {
            _overlay.SetActive(false);
            _container.SetActive(false);
        }

        private GameObject GenerateBackground(string prefabname)
        {
            var prefab = Resources.Load(prefabname);
            var go = Object.Instantiate(prefab) as GameObject;

            RepositionBackground(go);
            return go;
        }

        /// <summary>
        /// Converts the lot bounds from cells to a world rectangle by scaling with the cell size.
        /// For example, with a cell size of (4,2), bounds left=-2, bottom=0, width=10, height=5
        /// give the rect (-8, 0, 40, 10).
        /// </summary>
        private void RepositionBackground(GameObject bg)
        {
            var bounds = Game.ctx.scenario.board.lot;
            var rect = new Rect(bounds.left * Grid.CELLSIZE.x, bounds.bottom * Grid.CELLSIZE.y, bounds.width * Grid.CELLSIZE.x, bounds.height * Grid.CELLSIZE.y);
            BackdropManager.ResizeGameObjectToMatchRect(bg, rect);

            var ps = bg.transform.localPosition;
            // Only depth changes here: z is set to the LotOverlay layer's depth, so the background
            // sorts with that layer.
            ps.z = AnimationEntry.FindDepth(AnimationLayer.LotOverlay);
            bg.transform.localPosition = ps;
        }

        /// <summary>
        /// Clears the lists and destroys the children only when the container has any. Otherwise
        /// the lists are left as they are, and AddRulers replaces them anyway.
        /// </summary>
        private void RemoveRulers()
        {
            if (_container.transform.childCount > 0)
            {
                _vlines.Clear();
                _hlines.Clear();
                _floorlabels.Clear();

                UIUtil.DestroyAllChildren(_container);
            }
        }

        private void AddRulers()
        {
            var bounds = Game.ctx.scenario.board.lot;

            _floorlabels = new List<GameObject>(bounds.height);
            _hlines = new List<GameObject>(bounds.height + 1);
            _vlines = new List<GameObject>(bounds.width + 1);

            CreateElements();
            RepositionElements();
        }

        /// <summary>
        /// The background is resized as well, because the rebuild follows a change of lot bounds.
        /// </summary>
        internal void RecreateAllRulers()
        {
            RepositionBackground(_overlay);
            RemoveRulers();
            AddRulers();
        }

        /// <summary>
        /// In each line set, the first and last entries use the border prefab. For example, a lot 4
        /// cells wide gets 5 vertical lines, and indices 0 and 4 are borders.
        /// </summary>
        private void CreateElements()
        {
            var bounds = Game.ctx.scenario.board.lot;

            for (int i = 0, c = bounds.width + 1; i < c; i++)
            {
                bool isBorder = i == 0 || i == c - 1;
                UIPrefab prefab = isBorder ? UIPrefab.LotVLineBorder : UIPrefab.LotVLine;

                _vlines.Add(UIUtil.MakeUIPrefab(prefab, _container, 0, 0));
            }

            for (int i = 0, c = bounds.height + 1; i < c; i++)
            {
                bool isBorder = i == 0 || i == c - 1;
                UIPrefab prefab = isBorder ? UIPrefab.LotHLineBorder : UIPrefab.LotHLine;

                _hlines.Add(UIUtil.MakeUIPrefab(prefab, _container, 0, 0));
            }

            for (int i = 0, c = bounds.height; i < c; i++)
            {
                _floorlabels.Add(UIUtil.MakeUIPrefab(UIPrefab.LotFloorNumber, _container, 0, 0));
            }
        }

        internal void RepositionElements()
        {
            var grid = Game.ctx.board.grid;
            var bounds = Game.ctx.scenario.board.lot;

            // A lot resized since the rulers were built no longer matches these counts. In that
            // case everything is rebuilt. AddRulers calls back into this method, so the layout
            // still happens, with matching counts.
            bool count_mismatch = false;
            if (_vlines.Count != bounds.width + 1) count_mismatch = true;
            if (_hlines.Count != bounds.height + 1) count_mismatch = true;
            if (_floorlabels.Count != bounds.height) count_mismatch = true;

            if (count_mismatch)
            {
                RecreateAllRulers();
                return;
            }

            var origin = new GridPos(bounds.left, bounds.bottom);
            var screen_sizes = new GridPos(bounds.width, bounds.height);
            // ho and hs are the screen positions of the lot's bottom-left and top-right corners.
            // Their difference gives the lot's on-screen height and width.
            var ho = _camera.WorldToScreenPos(grid.GridPosToWorldPos(origin));
            var hs = _camera.WorldToScreenPos(grid.GridPosToWorldPos(origin.Add(screen_sizes)));
            var lineheight = hs.y - ho.y;
            var screenwidth = hs.x - ho.x;

            var zoom = _camera.GetZoom();
            // Past zoom 1000 the skip is 0, which hides every non-border vertical line. The
            // horizontal skip stays 1, so all horizontal lines and labels remain visible.
            var horizontal_skip = zoom > 1000f ? 0 : 1;
            var vertical_skip = 1;

            // Loop through the vertical lines
            for (int i = 0, c = _vlines.Count; i < c; i++)
            {
                bool isBorder = i == 0 || i == c - 1;
                // Vertical lines get a width of 0, so AdjustLine sizes them only along the
                // vertical axis. They are placed at successive x cells from the lot's left edge.
                AdjustLine(_vlines[i], isBorder, origin.x + i, origin.y, 0, lineheight, horizontal_skip);
            }

            // Loop through the horizontal lines
            for (int i = 0, c = _hlines.Count; i < c; i++)
            {
                bool isBorder = i == 0 || i == c - 1;
                AdjustLine(_hlines[i], isBorder, origin.x, origin.y + i, screenwidth, 0, vertical_skip);
            }

            // The on-screen size of one cell. It is the lot's screen extent divided by its cell
            // counts.
            Vector2 floor_size = new Vector2(screenwidth / bounds.width, lineheight / bounds.height);

            // The label origin is grid row 0, not the lot bottom. AdjustLabel therefore offsets
            // each label by its absolute floor number, i + bounds.bottom. With bottom = -2, the
            // labels read -2, -1, 0, and so on.
            var floorwps = grid.GridPosToWorldPos(new GridPos(bounds.left, 0));
            var labelorigin = _camera.WorldToScreenPos(floorwps);

            // Loop through the floor labels
            for (int i = 0, c = _floorlabels.Count; i < c; i++)
            {
                AdjustLabel(_floorlabels[i], labelorigin, i + bounds.bottom, floor_size, vertical_skip);
            }
        }

        /// <summary>
        /// x and y are grid coordinates. They are scaled by the cell size to world space, then
        /// converted to screen space for the RectTransform.
        /// </summary>
        private void AdjustLine(GameObject line, bool border, int x, int y, float screenwidth, float lineheight, int skip)
        {
            var wp = new WorldPos(x * Grid.CELLSIZE.x, y * Grid.CELLSIZE.y);
            var rt = line.GetComponent<RectTransform>();
            rt.localPosition = _camera.WorldToScreenPos(wp);

            // A skip of 0 makes visible false. The && then skips the Modulus call, so it never
            // runs with a zero divisor. With skip 1, every line passes.
            var visible = skip > 0;
            if (lineheight > 0)
            {
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lineheight);
                visible = visible && MathUtil.Modulus(x, skip) == 0;
            }
            if (screenwidth > 0)
            {
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenwidth);
                visible = visible && MathUtil.Modulus(y, skip) == 0;
            }

            // Border lines stay active whatever the skip, so the lot outline is always drawn.
            line.SetActive(border ? true : visible);
        }

        /// <summary>
        /// A label is shown only when its floor number is a multiple of skip.
        /// </summary>
        private void AdjustLabel(GameObject label, Vector2 origin, int floor, Vector2 screenFloorSize, int skip)
        {
            label.SetActive(MathUtil.Modulus(floor, skip) == 0);

            var rt = label.GetComponent<RectTransform>();

            // The x position is the larger of the origin's x and one cell width. The y position is
            // the centre of the floor's row. For example, origin.y 100, cell height 20 and floor 3
            // give 100 + 3.5 × 20 = 170.
            var sx = Mathf.Max(origin.x, screenFloorSize.x);
            var sy = origin.y + (floor + 0.5f) * screenFloorSize.y;
            rt.localPosition = new Vector3(sx, sy, 0f);

            // The label is 75% as tall as one row.
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, screenFloorSize.y * 0.75f);
            label.GetComponent<TMPro.TextMeshProUGUI>().text = floor.ToString();
        }
    }
}
