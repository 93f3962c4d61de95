/*
 * A tutorial pointer: an arrow prefab for the direction it points, kept beside a UI element or at
 * a world position (followed as the camera moves) until hidden.
 */
using System;
using Game.Session.Board;
using Game.Util;
using UnityEngine;

namespace Game.Services
{
    public class TutorialArrow
    {
        /// <summary>The direction the arrow points.</summary>
        public enum Type { Right, Left, Down, Up }

        /// <summary>
        /// The arrow instance made under the canvas from the chosen prefab. This object owns it,
        /// and only Destroy removes it.
        /// </summary>
        private readonly GameObject _go;
        private readonly GameObject _target;
        /// <summary>
        /// When set, this takes priority over _target. It is called again on every Update, so the
        /// arrow follows a world point as the camera moves.
        /// </summary>
        private readonly Func<WorldPos> _worldpos;
        private readonly Vector2 _offset;

        /// <summary>
        /// Calls Update at once so the arrow appears at its target on the first frame, not at the
        /// prefab's own position.
        /// </summary>
        private TutorialArrow(Type type, Vector2 offset, GameObject target, Func<WorldPos> worldpos)
        {
            _offset = offset;
            _target = target;
            _worldpos = worldpos;
            _go = UIUtil.MakeUIPrefab(GetPrefab(type), UIUtil.FindCanvas());
            Update();
        }

        public static TutorialArrow MakeOnUI(Type type, Vector2 offset, GameObject target)
        {
            return new TutorialArrow(type, offset, target, null);
        }

        public static TutorialArrow MakeInWorld(Type type, Func<WorldPos> worldpos)
        {
            return new TutorialArrow(type, Vector2.zero, null, worldpos);
        }

        /// <summary>
        /// Right is the default branch, so any Type value not listed gets the right-pointing arrow.
        /// </summary>
        private static UIPrefab GetPrefab(Type type)
        {
            switch (type) {
                case Type.Left: return UIPrefab.TutorialArrowLeft;
                case Type.Down: return UIPrefab.TutorialArrowDown;
                case Type.Up: return UIPrefab.TutorialArrowUp;
                default: return UIPrefab.TutorialArrowRight;
            }
        }

        /// <summary>
        /// If neither a world position nor a target is set, the arrow stays where it is. The offset
        /// is added to the screen point: a target at (400, 300) with offset (-50, 0) puts the arrow
        /// at (350, 300, 0).
        /// </summary>
        public void Update()
        {
            Vector2 pos;
            if (_worldpos != null) {
                pos = Game.serv.camera.WorldToScreenPos(_worldpos());
            } else if (_target != null) {
                Vector3 p = _target.transform.position;
                pos = new Vector2(p.x, p.y);
            } else {
                return;
            }
            _go.transform.position = new Vector3(pos.x + _offset.x, pos.y + _offset.y, 0);
        }

        public void Destroy()
        {
            // Unity's Object.Destroy takes effect only later in the frame. Detaching first takes
            // the arrow out of the canvas hierarchy at once.
            _go.transform.SetParent(null);
            UnityEngine.Object.Destroy(_go);
        }
    }
}
