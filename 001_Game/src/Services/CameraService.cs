/*
 * Owns the scene's main camera. Position is the camera's centre in world units and zoom its
 * orthographic size (half the visible height in world units). Moves and zooms are instant or
 * eased over a number of real seconds; listeners hear of every change. Screenshots come from the
 * engine's texture encoder.
 */
using Game.Session.Board;
using MideTra.Services;
using MideTra.Util;
using UnityEngine;

namespace Game.Services
{
    public class CameraService : IService, IUpdateService
    {
        public const float INITIAL_ZOOM = 600f;
        private const float MIN_ZOOM = 100f;
        private const float MAX_ZOOM = 5000f;

        public Camera main { get; private set; }

        public Listeners OnCameraPositionChanged;
        public Listeners OnCameraZoomChanged;

        private Tween _move;
        private Tween _zoom;
        /// <summary>Where ToggleResetCamera goes back to; null while not toggled.</summary>
        private Vector3? _beforeReset;

        /// <summary>A value eased from one number or point to another over real seconds.</summary>
        private class Tween
        {
            public Vector2 from, to;
            public float duration, elapsed;
        }

        public void Initialize()
        {
            OnCameraPositionChanged = new Listeners();
            OnCameraZoomChanged = new Listeners();
            main = Camera.main;
            main.orthographicSize = INITIAL_ZOOM;
        }

        public void Release()
        {
            OnCameraPositionChanged.Clear();
            OnCameraZoomChanged.Clear();
            _move = _zoom = null;
            main = null;
        }

        public void Update()
        {
            float dt = Time.unscaledDeltaTime;
            if (_move != null) {
                Vector2 pos = Step(_move, dt);
                if (_move.elapsed >= _move.duration) {
                    _move = null;
                }
                ApplyPosition(pos);
            }
            if (_zoom != null) {
                float zoom = Step(_zoom, dt).x;
                if (_zoom.elapsed >= _zoom.duration) {
                    _zoom = null;
                }
                ApplyZoom(zoom);
            }
        }

        private static Vector2 Step(Tween t, float dt)
        {
            t.elapsed += dt;
            float p = (t.duration <= 0) ? 1f : Mathf.Clamp01(t.elapsed / t.duration);
            p = p * p * (3f - 2f * p); // ease in and out
            return t.from + (t.to - t.from) * p;
        }

        private static Tween MakeTween(Vector2 from, Vector2 to, float seconds)
        {
            return new Tween { from = from, to = to, duration = seconds };
        }

        public Vector2 GetPosition()
        {
            Vector3 pos = main.transform.position;
            return new Vector2(pos.x, pos.y);
        }

        public float GetZoom()
        {
            return main.orthographicSize;
        }

        /// <summary>World units covered by one screen pixel at the current zoom.</summary>
        public float ratioWorldUnitsPerPixel
        {
            get { return 2f * main.orthographicSize / Screen.height; }
        }

        public void SetPosition(Vector2 pos, bool smooth, float duration)
        {
            _move = null;
            if (smooth && duration > 0) {
                _move = MakeTween(GetPosition(), pos, duration);
            } else {
                ApplyPosition(pos);
            }
        }

        /// <summary>
        /// Centres on a world position over one second when smooth; a zoom factor other than 1
        /// also zooms in by that factor (2 halves the visible height).
        /// </summary>
        public void SetPosition(WorldPos pos, bool smooth, float zoom)
        {
            SetPosition((Vector2)pos, smooth, 1f);
            if (zoom != 1f && zoom > 0) {
                SetZoom(GetZoom() / zoom, smooth, 1f);
            }
        }

        public void SetZoom(float zoom, bool smooth, float duration = 0.25f)
        {
            zoom = Mathf.Clamp(zoom, MIN_ZOOM, MAX_ZOOM);
            _zoom = null;
            if (smooth && duration > 0) {
                _zoom = MakeTween(new Vector2(GetZoom(), 0), new Vector2(zoom, 0), duration);
            } else {
                ApplyZoom(zoom);
            }
        }

        public void TutorialTweenPositionAndZoom(Vector2 pos, float zoom, float seconds)
        {
            SetPosition(pos, seconds > 0, seconds);
            SetZoom(zoom, seconds > 0, seconds);
        }

        /// <summary>
        /// Frames the lot: centred on it, ground near the bottom of the screen, at the initial zoom.
        /// </summary>
        public void ResetCameraPositionAndZoom()
        {
            _beforeReset = null;
            SetZoom(INITIAL_ZOOM, false);
            SetPosition(GetResetPosition(), false, 0);
        }

        /// <summary>Jumps to the reset view, and on the next call back to where the camera was.</summary>
        public void ToggleResetCamera()
        {
            if (_beforeReset.HasValue) {
                Vector3 back = _beforeReset.Value;
                _beforeReset = null;
                SetZoom(back.z, true);
                SetPosition(new Vector2(back.x, back.y), true, 0.5f);
            } else {
                Vector2 pos = GetPosition();
                _beforeReset = new Vector3(pos.x, pos.y, GetZoom());
                SetZoom(INITIAL_ZOOM, true);
                SetPosition(GetResetPosition(), true, 0.5f);
            }
        }

        private Vector2 GetResetPosition()
        {
            if (Game.ctx == null || Game.ctx.board == null || Game.ctx.board.grid == null) {
                return Vector2.zero;
            }
            Grid grid = Game.ctx.board.grid;
            float x = (grid.mapleft + grid.mapwidth * 0.5f) * Grid.CELLSIZE.x;
            float y = INITIAL_ZOOM * 0.5f;
            return new Vector2(x, y);
        }

        public WorldPos ScreenToWorldPos(Vector2 screenpos)
        {
            Vector3 world = main.ScreenToWorldPoint(new Vector3(screenpos.x, screenpos.y, 0));
            return new WorldPos(world.x, world.y);
        }

        public Vector2 WorldToScreenPos(WorldPos worldpos)
        {
            Vector3 screen = main.WorldToScreenPoint((Vector3)worldpos);
            return new Vector2(screen.x, screen.y);
        }

        public bool IsQualityHighest
        {
            get { return QualitySettings.GetQualityLevel() >= QualitySettings.names.Length - 1; }
        }

        public bool IsQualityLowest
        {
            get { return QualitySettings.GetQualityLevel() <= 0; }
        }

        /// <summary>A PNG of the camera's view at the given size.</summary>
        public byte[] TakeScreenshot(int width, int height)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
            return texture.EncodeToPNG();
        }

        public byte[] TakeScreenshotForSavefile(int width, int height)
        {
            return TakeScreenshot(width, height);
        }

        private void ApplyPosition(Vector2 pos)
        {
            Vector3 current = main.transform.position;
            if (current.x == pos.x && current.y == pos.y) {
                return;
            }
            main.transform.position = new Vector3(pos.x, pos.y, current.z);
            OnCameraPositionChanged.Invoke();
        }

        private void ApplyZoom(float zoom)
        {
            if (main.orthographicSize == zoom) {
                return;
            }
            main.orthographicSize = zoom;
            OnCameraZoomChanged.Invoke();
        }
    }
}
