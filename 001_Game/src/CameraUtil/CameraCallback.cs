/*
 * Forwards the camera's post-render callback to the game's debug drawing, when a game instance
 * exists.
 */
using UnityEngine;
using Game;

namespace Game.CameraUtil {

    public class CameraCallback : MonoBehaviour {

        public void OnPostRender() {
            if (Game.instance != null) {
                Game.instance.DrawDebug();
            }
        }
    }
}
