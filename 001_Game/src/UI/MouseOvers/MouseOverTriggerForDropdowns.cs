/*
 * Hover trigger that keeps its tooltip hidden while a dropdown's open list exists as a child
 * object. It hides a tooltip that is already showing, and otherwise falls back to the normal
 * refresh.
 */
using UnityEngine;

// Secondary mouseover that doesn't show when you're hovering over a dropdown.
namespace Game.UI.MouseOvers
{
	public class MouseOverTriggerForDropdowns : MouseOverTrigger
	{
		public override void Refresh() {
			// If we're over a dropdown our dropdown list will be a child of our object
			bool dropdownPresent = gameObject.transform.FindChild("Dropdown List") != null;

			// If we're showing a mouseover and we're hovering over a dropdown then hide our mouseover
			if (dropdownPresent) {
				if (showing) {
					OnPointerExit(null);
				}
			}
			else {
				// Otherwise show it normally
				base.Refresh();
			}
		}
	}
}
