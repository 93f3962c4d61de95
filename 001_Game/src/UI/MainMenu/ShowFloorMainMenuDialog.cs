/*
 * Builds the show-floor menu dialog from its prefab, wires four buttons that each open a popup,
 * and writes the build notice and version text. InitializeGameObject configures every button
 * through InitializeButton, then calls RefreshVersionString; both find their controls by path
 * under _go. One expiry flag from settings hides all four entry points at once. OnCancel closes
 * the dialog only after the player confirms.
 */
using Game.Services;
using Game.UI.Popups;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.MainMenu
{
    public class ShowFloorMainMenuDialog : BaseDialog
    {
        #region Constructors

        public ShowFloorMainMenuDialog()
            : base(silent: true)
        { }

        #endregion

        #region BaseDialog implementation

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.MenuShowFloor);
        }

        /// <summary>
        /// Clearing old listeners first keeps repeated calls from stacking duplicate handlers.
        /// Clicks run the listener one frame later, not inside the click callback. enabled shows or
        /// hides the whole button, while interactable only blocks clicks and turns the label gray
        /// instead of white.
        /// </summary>
        void InitializeButton(string name, System.Action listener, bool enabled = true, bool interactable = true)
        {
            var button = _go.GetButton(name);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => TimerUtil.RunNextFrame(listener));
            button.gameObject.SetActive(enabled);
            button.interactable = interactable;
            button.gameObject.GetTextMesh("Text").color = interactable ? Color.white : Color.gray;
        }

        protected override void InitializeGameObject()
        {
            // Read once and shared by all four buttons, so an expired build shows no entry points
            // and leaves only the version text. Every call passes interactable: true, so labels
            // stay white.
            var expired = Game.settings.isExpired;

            InitializeButton("Menu Panel/Buttons/Tutorials",
                () => Game.serv.dialogs.AddPopup(new TutorialsPopup()),
                enabled: !expired,
                interactable: true);

            InitializeButton("Menu Panel/Buttons/Sandbox",
                () => Game.serv.dialogs.AddPopup(new NewGamePopup()),
                enabled: !expired,
                interactable: true);

            // Each click builds a new Config and popup, so nothing carries over between openings.
            InitializeButton("Other Panel/Buttons/Easy Scenario",
                () => Game.serv.dialogs.AddPopup(new ShowFloorScenarioPopup(new ShowFloorScenarioPopup.Config()
                {
                    scenario = "scenario-1",
                    name = "Merchandise Mart",
                    desc = "When it opened in 1930, the Merchandise Mart in Chicago was the largest building in the world. While it's not extremely tall, it sits on a massive lot that covers nearly two entire city blocks. It's so massive that it has its own subway station and postal code. Your challenge is to duplicate that achievement.",
                })),
                enabled: !expired,
                interactable: true);

            InitializeButton("Other Panel/Buttons/Hard Scenario",
                () => Game.serv.dialogs.AddPopup(new ShowFloorScenarioPopup(new ShowFloorScenarioPopup.Config()
                {
                    scenario = "scenario-5",
                    name = "Lake Point Tower",
                    desc = "After decades of flight into the suburbs, cities far and wide are witnessing surges of new residents who want to move back into cities and call downtown their home. Get in on the action by building a shiny new apartment tower.",
                })),
                enabled: !expired,
                interactable: true);

            RefreshVersionString();
        }

        protected override void ReleaseGameObject()
        {
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Hide is passed as the ok handler, so cancelling the prompt leaves this menu open.
        /// </summary>
        internal void OnCancel()
        {
            OkCancelPopup.Show("Are you sure you want to return to the main menu?\n\n" +
                "You can bring back this menu later, by choosing 'Return to Demo Menu' later from the main menu.",
                okCallback: Hide);
        }

        #endregion

        #region Private

        void RefreshVersionString()
        {
            // Stays empty on release builds, so only the localized epilogue is shown.
            var line1 = string.Empty;

            if (!Game.settings.isRelease)
            {
                 line1 = "<b>DEMO BUILD. Confidential. Do not distribute.</b>";
                // The expiry suffix is added only when a date is set. isExpired picks the red
                // "expired" wording over the plain one. A non-release build with no date shows
                // only the bold notice.
                if (Game.settings.expiration.HasValue)
                {
                    var date = Game.settings.expiration.Value.ToShortDateString();
                    if (Game.settings.isExpired)
                        line1 += " <b><color=#ff0000>This build expired on: " + date + "</color></b>";
                    else
                        line1 += " <b>Build expires on: " + date + "</b>";
                }

                // Keeps the notice and the version text on separate lines.
                line1 += "\n";
            }

            // The version string and build number are passed under the names "ver" and "build".
            var line2 = Loc.Get("startmenu.epilogue",
                "ver", Game.settings.GetVersionString(),
                "build", Game.settings.build);

            _go.GetTextMesh("Version Panel/Version").text = line1 + line2;
        }

        #endregion
    }
}
