/*
 * Hover tooltips. Dialogs register one mouse-over per type; its object is made at once under a
 * container on the canvas and kept hidden. At most one shows at a time, filled from the hovered
 * object and placed at the pointer (following it) or at that object.
 */
using System.Collections.Generic;
using Game.UI.MouseOvers;
using Game.Util;
using MideTra.Services;
using UnityEngine;

namespace Game.Services
{
    public class MouseOverService : IService, IUpdateService
    {
        /// <summary>
        /// Holds one mouse-over per type; registering a type again destroys the previous one first.
        /// </summary>
        private readonly Dictionary<MouseOverType, BaseMouseOver> _registered = new Dictionary<MouseOverType, BaseMouseOver>();
        /// <summary>
        /// Created lazily on the first registration and destroyed only in Release.
        /// </summary>
        private GameObject _container;
        /// <summary>
        /// Records how the showing mouse-over is placed; it is only meaningful while showingType is
        /// not None.
        /// </summary>
        private MouseOverAnchor _anchor;

        public MouseOverType showingType { get; private set; }

        public void Initialize()
        {
            showingType = MouseOverType.None;
        }

        public void Release()
        {
            // A copy of the keys is walked because Unregister removes entries from the dictionary.
            foreach (var type in new List<MouseOverType>(_registered.Keys)) {
                Unregister(type);
            }
            if (_container != null) {
                Object.Destroy(_container);
                _container = null;
            }
        }

        public void Update()
        {
            // Only pointer-anchored mouse-overs follow the pointer each frame; object-anchored
            // ones are placed when they show and when they are refreshed.
            if (showingType != MouseOverType.None && _anchor == MouseOverAnchor.Mouse) {
                Place(_registered[showingType]);
            }
        }

        public void Register(MouseOverType type, BaseMouseOver mouseover)
        {
            // If the old mouse-over of this type is showing, it is hidden before being destroyed.
            Unregister(type);
            mouseover.OnCreate(GetContainer().transform);
            mouseover.go.SetActive(false);
            _registered[type] = mouseover;
        }

        public void Unregister(MouseOverType type)
        {
            BaseMouseOver mouseover = _registered.FindOrNull(type);
            if (mouseover == null) {
                return;
            }
            // Hiding first keeps showingType from pointing at a removed entry.
            OnMouseOut(type);
            _registered.Remove(type);
            mouseover.OnDestroy();
        }

        public BaseMouseOver GetMouseOverUnsafe(MouseOverType type)
        {
            return _registered.FindOrNull(type);
        }

        public void OnMouseOver(MouseOverType type, GameObject context, MouseOverAnchor anchor)
        {
            BaseMouseOver mouseover = _registered.FindOrNull(type);
            if (mouseover == null) {
                Logger.Warning("No mouse-over registered for " + type);
                return;
            }
            // A different mouse-over that is still showing is hidden, which keeps at most one
            // visible.
            if (showingType != MouseOverType.None) {
                OnMouseOut(showingType);
            }
            showingType = type;
            _anchor = anchor;
            // The context must be set before RefreshGameObject, because the refresh fills the
            // object from it.
            mouseover.SetContext(context);
            mouseover.RefreshGameObject();
            mouseover.go.SetActive(true);
            mouseover.OnShow();
            Place(mouseover);
        }

        public void OnMouseOut(MouseOverType type)
        {
            // A mouse-out for a type that is not the one showing is ignored, so a late mouse-out
            // from an earlier object cannot hide its replacement.
            if (type != showingType || type == MouseOverType.None) {
                return;
            }
            BaseMouseOver mouseover = _registered[type];
            showingType = MouseOverType.None;
            mouseover.go.SetActive(false);
            mouseover.OnHide();
        }

        /// <summary>Refills the showing mouse-over of this type, e.g. after its data changed.</summary>
        public void OnRefreshRequest(MouseOverType type)
        {
            if (type == showingType && type != MouseOverType.None) {
                BaseMouseOver mouseover = _registered[type];
                mouseover.RefreshGameObject();
                Place(mouseover);
            }
        }

        private void Place(BaseMouseOver mouseover)
        {
            // Falls back to the pointer when the context object is gone, as Unity's null test
            // reports for destroyed objects.
            Vector3 pos = (_anchor == MouseOverAnchor.GameObject && mouseover.context != null)
                ? mouseover.context.transform.position
                : UnityEngine.Input.mousePosition;
            mouseover.SetScreenPosition(new Vector2(pos.x, pos.y));
        }

        private GameObject GetContainer()
        {
            if (_container == null) {
                _container = new GameObject("MouseOvers");
                GameObject canvas = UIUtil.FindCanvas();
                if (canvas != null) {
                    // Passing false keeps the container's local transform instead of its world
                    // position; without a canvas the container stays at the scene root.
                    _container.transform.SetParent(canvas.transform, false);
                }
            }
            return _container;
        }
    }
}
