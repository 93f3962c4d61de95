/*
 * Sits on a consultant column: while the column is available (its office not placed yet),
 * hovering it reveals the column's upgrade buttons and leaving hides them again.
 */
using Game.UI.Popups;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI.Session.Consultants
{
	public class ConsultantCardTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public int index;
		public bool available;
		public ConsultantPopup parent;

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (available && parent != null)
			{
				parent.RevealCard(index, true);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (available && parent != null)
			{
				parent.RevealCard(index, false);
			}
		}
	}
}
