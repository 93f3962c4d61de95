/*
 * A clickable entry that reports its saveId through OnSelectCallback whenever it receives a
 * pointer click.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveSlot : MonoBehaviour, IPointerClickHandler
{
	public Action<string> OnSelectCallback;
	public string saveId;
	public Image baseImage;
	public Selectable selectable;
	
	public void OnPointerClick(PointerEventData eventData)
	{
		// Throws if OnSelectCallback was never assigned.
		this.OnSelectCallback(this.saveId);
	}
}
