/*
 * Sits on a consultant column: while the column is available (its office not placed yet),
 * hovering it reveals the column's upgrade buttons and leaving hides them again, and clicking it
 * starts placing the consultant's office once the consultant's requirements are met.
 */
using Game.UI.Popups;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI.Session.Consultants
{
	public class ConsultantCardTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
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

		public void OnPointerClick(PointerEventData eventData)
		{
			var def = GetComponent<ConsultantPopup.CategoryContext>().def;
			if (available && def.reqs.AllSatisfied())
			{
				Game.ctx.sim.consultants.PlaceConsultantOffice(def);
			}
		}
	}
}
