/*
 * Base for hover tooltips. Subclasses build the object and refresh its contents, while this class
 * parents it into a container, records the hovered context and positions it so it stays inside the
 * canvas.
 */
using UnityEngine;
using Game.Util;

namespace Game.UI.MouseOvers {
public abstract class BaseMouseOver {
	public GameObject go { get; protected set; }
	public GameObject context { get; protected set; }

	public bool created {
		get { return go != null; }
	}

	public bool showing {
		get { return go != null && go.activeSelf; }
	}

	protected abstract GameObject CreateGameObject();
	public abstract void RefreshGameObject();

	public virtual void OnCreate(Transform container)
	{
		go = CreateGameObject();
		// Passing false keeps the prefab's local layout instead of its world position.
		go.transform.SetParent(container, false);
	}

	public virtual void OnDestroy()
	{
		// Unparenting detaches the object at once, since Destroy only takes effect at the end of
		// the frame. Setting go to null makes created report false.
		go.transform.SetParent(null);
		UnityEngine.Object.Destroy(go);
		go = null;
	}

	public virtual void OnShow()
	{ }

	public virtual void OnHide()
	{ }

	public virtual void SetContext(GameObject context)
	{
		this.context = context;
	}

	public virtual void SetScreenPosition(Vector2 screenpos)
	{
		var rt = go.GetComponent<RectTransform>();
		rt.anchoredPosition = screenpos;

		// The tooltip's right and bottom edges are found from its rect, which is relative to its
		// pivot, and are then pushed back inside the canvas. For example, x 900 with rect xMax 200
		// and canvas width 1000 gives 1100, so it moves 100 left. Likewise, y 50 with yMin -120
		// gives -70, so it moves 70 up.
		Rect tooltipRect = rt.rect;
		var canvas = UIUtil.FindCanvas();
		var canvasRect = canvas.GetComponent<RectTransform>().rect;
		float canvasWidth = canvasRect.width;
		float x = screenpos.x + tooltipRect.xMax;
		float y = screenpos.y + tooltipRect.yMin;

		// clamping
		if (x > canvasWidth) {
			// offset to the left to make it fit and not have any clipping
			rt.anchoredPosition = rt.anchoredPosition + new Vector2(canvasWidth - x, 0);
		}

		if (y < 0) {
			rt.anchoredPosition = rt.anchoredPosition + new Vector2(0, -y);
		}
	}
}
}
