/*
 * Rejects every raycast point, so this object never blocks clicks or hovers.
 */
using UnityEngine;
using Game.Util;

namespace Game.UI.MouseOvers {
public class MouseOverDialogRaycastFilter : MonoBehaviour, ICanvasRaycastFilter {
	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
	{
		return false;
	}
}
}
