/*
 * Put on a UI element to show the mouse-over registered for its type while the pointer is over it.
 * Each frame Refresh asks the mouse-over service to show it, once, while hovered; leaving the
 * element hides it again. The element itself is the context the mouse-over reads.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI.MouseOvers
{
	public class MouseOverTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public MouseOverType type;
		public MouseOverAnchor anchor = MouseOverAnchor.Mouse;

		private bool _hovering;
		public bool showing { get; private set; }

		public void OnPointerEnter(PointerEventData eventData) {
			_hovering = true;
		}

		public void OnPointerExit(PointerEventData eventData) {
			_hovering = false;
			if (showing) {
				showing = false;
				Game.serv.mouseovers.OnMouseOut(type);
			}
		}

		public virtual void Refresh() {
			if (_hovering && !showing) {
				showing = true;
				Game.serv.mouseovers.OnMouseOver(type, gameObject, anchor);
			}
		}

		private void Update() {
			Refresh();
		}
	}
}
