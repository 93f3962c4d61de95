/*
 * The camera as the input modes drive it: a drag pans by its length in world units, so the grabbed
 * world point stays under the pointer, and screen and world positions convert both ways; eased
 * pans and zooms end exactly on their target (quick pans adding up), zoom stays within its bounds,
 * the reset view toggles back to where the camera was, and listeners hear each actual change.
 */
using Game.Services;
using Game.Session.Input;
using UnityEngine;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class CameraServiceTests
    {
        /// <summary>
        /// The conversions run through floats, so positions are compared within a hundredth of a
        /// unit rather than exactly.
        /// </summary>
        static void Near(Vector2 expected, Vector2 actual) {
            Assert.True(Vector2.Distance(expected, actual) < 0.01f, expected + " != " + actual);
        }

        /// <summary>
        /// Zoom and position are set without easing to fixed values, so every test starts from the
        /// same view; the plain input mode is activated so that pans and zooms go through the input
        /// code.
        /// </summary>
        static CameraService Start(out BaseInputMode mode) {
            TestGame.Start();
            var camera = G.serv.camera;
            camera.SetZoom(CameraService.INITIAL_ZOOM, false);
            camera.SetPosition(new Vector2(50, 80), false, 0);
            mode = new BaseInputMode();
            mode.OnHandlerActivated();
            return camera;
        }

        [Fact]
        public void PansKeepTheGrabbedPointUnderThePointerAndEasedOnesAddUp() {
            var camera = Start(out var mode);
            int moves = 0;
            System.Action count = () => moves++;
            camera.OnCameraPositionChanged.Add(count);
            try {
                var grab = new Vector2(400, 300);
                var delta = new Vector2(120, -60);
                var world = camera.ScreenToWorldPos(grab);
                Near(grab, camera.WorldToScreenPos(world));
                mode.OnPan(delta, false);
                // After the pan, the screen point at grab + delta maps back to the grabbed world
                // point, which means that point followed the pointer.
                Near((Vector2)world, (Vector2)camera.ScreenToWorldPos(grab + delta));
                Assert.Equal(1, moves);
                camera.SetPosition(camera.GetPosition(), false, 0);
                // Setting the position the camera already has fires no listener, so the count
                // stays at 1.
                Assert.Equal(1, moves);

                var start = camera.GetPosition();
                mode.OnPan(delta, true);
                TestGame.Frames(1, 0.1f);
                mode.OnPan(delta, true);
                TestGame.Frames(1, 0.1f);
                Assert.NotEqual(start, camera.GetPosition());
                TestGame.Frames(30, 0.1f);
                // Two eased pans add up rather than the second replacing the first: the camera
                // ends at start - 2 * delta * units-per-pixel, moving opposite to the drag.
                Near(start - delta * (2 * camera.ratioWorldUnitsPerPixel), camera.GetPosition());
            } finally {
                camera.OnCameraPositionChanged.Remove(count);
            }
        }

        [Fact]
        public void ZoomEasesToItsBoundedTargetAndTheResetViewTogglesBack() {
            var camera = Start(out var mode);
            int zooms = 0;
            System.Action count = () => zooms++;
            camera.OnCameraZoomChanged.Add(count);
            try {
                mode.OnZoom(null, 0.4f, true);
                TestGame.Frames(1, 0.1f);
                Assert.InRange(camera.GetZoom(), 500.01f, 599.99f);
                TestGame.Frames(2, 0.1f);
                Assert.Equal(500f, camera.GetZoom(), 3);
                // One change is heard per frame that moved the zoom: 3 frames give 3 calls, and
                // frames spent at the target add none.
                Assert.Equal(3, zooms);
                TestGame.Frames(2, 0.1f);
                Assert.Equal(3, zooms);

                camera.SetZoom(1e6f, false);
                // Zoom clamps to 100..5000: 1e6 gives 5000, and 1 gives 100.
                Assert.Equal(5000f, camera.GetZoom());
                camera.SetZoom(1f, false);
                Assert.Equal(100f, camera.GetZoom());

                camera.ToggleResetCamera();
                TestGame.Frames(10, 0.1f);
                Assert.Equal(CameraService.INITIAL_ZOOM, camera.GetZoom());
                Near(Vector2.zero, camera.GetPosition());
                camera.ToggleResetCamera();
                TestGame.Frames(10, 0.1f);
                // The second toggle goes back to the view from before the reset: zoom 100, set
                // above, and position (50, 80).
                Assert.Equal(100f, camera.GetZoom(), 3);
                Near(new Vector2(50, 80), camera.GetPosition());
            } finally {
                // The camera service is reached statically and outlives the test, so the counting
                // listener has to be removed here.
                camera.OnCameraZoomChanged.Remove(count);
            }
        }
    }
}
