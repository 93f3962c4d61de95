/*
 * Holds the report type for one selector button, wires the click callback onto its Button child
 * and sets the localized label.
 */
using Game.UI.Session.Ada;
using Game.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Game.Util;

namespace Game.UI.Session.Ada
{
    // Probably more useful if there are other things here in the future, but
    // you don't need to create another class for this.
    internal class AdaReportButton : MonoBehaviour
    {
        /// <summary>
        /// AdaReport reads this when the button is clicked to choose the report to show.
        /// </summary>
        public AdaReport.Type type;

        public void Initialize(string lockey, AdaReport.Type type, UnityEngine.Events.UnityAction onclick)
        {
            this.type = type;
            UIUtil.GetButton(this.gameObject, "Button").onClick.SetListener(onclick);
            UIUtil.GetTextMesh(this.gameObject, "Button/Text").text = Loc.Get(lockey);
        }
    }
}
