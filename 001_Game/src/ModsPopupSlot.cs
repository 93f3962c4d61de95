/*
 * Reports a click on this slot by passing the slot to the callback its owner assigned.
 */
using System;
using Game.Services;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModsPopupSlot : MonoBehaviour, IPointerClickHandler
{
	public Action<ModsPopupSlot> OnSelectCallback;
	public ModID modid;
	public Image baseImage;
	public Selectable selectable;
	
	public void OnPointerClick(PointerEventData eventData)
	{
		// OnSelectCallback must be assigned before any click arrives.
		OnSelectCallback(this);
	}
}
