/*
 * A clickable scenario entry that passes the whole slot, not just def, to OnSelectCallback on a
 * pointer click.
 */
using System;
using Game.Services;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScenarioSlot : MonoBehaviour, IPointerClickHandler
{
	public Action<ScenarioSlot> OnSelectCallback;
	public ScenarioDefinition def;
	public Image baseImage;
	public Selectable selectable;
		
	public void OnPointerClick(PointerEventData eventData)
	{
		// Throws if no callback was assigned.
		this.OnSelectCallback(this);
	}
}
