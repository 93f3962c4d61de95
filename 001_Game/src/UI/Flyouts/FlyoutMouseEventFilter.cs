/*
 * Rejects every raycast, so flyouts never catch pointer events.
 */
using UnityEngine;

namespace Game.UI.Flyouts {
public class FlyoutMouseEventFilter : MonoBehaviour, ICanvasRaycastFilter {
	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
	{
		return false;
	}
}
}
