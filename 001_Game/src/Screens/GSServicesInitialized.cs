/*
 * Runs once services are ready. On mobile it enlarges the UI canvas scale for high-density screens
 * when the screen is pushed.
 */
using Game.Services;
using Game.Services.Filesystem;
using Game.Services.Screens;
using Game.Session;
using Game.UI;
using Game.Util;

using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens {
    internal class GSServicesInitialized : GSBase {

        public GSServicesInitialized() : base() {
        }

        public override void OnPushed(object stack) {
            base.OnPushed(stack);
            if (Game.settings.isMobile) {
                float dpi = Game.serv.input.dpi;
                // Thresholds: 300 dpi and above gives scale 2, 250 to 299 gives 1.5, and anything
                // lower leaves the canvas as it was; for example 280 dpi gives 1.5.
                if (dpi >= 300) {
                    UIUtil.FindCanvas().GetComponent<CanvasScaler>().scaleFactor = 2.0f;
                }
                else if (dpi >= 250) {
                    UIUtil.FindCanvas().GetComponent<CanvasScaler>().scaleFactor = 1.5f;
                }
            }
        }

        public override void OnPopped() {
            base.OnPopped();
        }
    }
}
