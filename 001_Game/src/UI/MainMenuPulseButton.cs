/*
 * Makes a button's text pulse between two colours while showing. At most one pulse runs per
 * session, because the static flag is set on the first Show.
 */
using Game.Util;
using UnityEngine;

namespace Game.UI {
internal class MainMenuPulseButton : MonoBehaviour {
	public static bool wasShownThisSession { get; private set; }
	public bool showing { get; private set; }
	public Color colorDefault = Color.white;
	public Color colorHighlight = BaseDialog.NewButtonColor;

	public void Show()
	{
		// Only the first Show in a session turns the pulse on; later calls, even on other
		// instances, leave it off.
		showing = !wasShownThisSession;
		wasShownThisSession = true;
	}

	public void Hide()
	{
		showing = false;
		SetTextColor(colorDefault);
	}

	private void Update()
	{
		if (!showing)
			return;

		// Squaring the sine keeps the blend within 0..1 and repeats every π seconds of real time,
		// unaffected by time scale. For example, at t = π/2 the text is fully highlighted, and at
		// t = π it is back to the default colour.
		float transition = (float)System.Math.Sin(Time.realtimeSinceStartup);
		transition = transition * transition;
		Color c = Color.Lerp(colorDefault, colorHighlight, transition);
		SetTextColor(c);
	}

	private void SetTextColor(Color c)
	{
		// Recolours every TextMeshProUGUI found while walking this object's children.
		UIUtil.WalkChildren(gameObject, delegate (Transform tr) {
			var text = tr.GetComponent<TMPro.TextMeshProUGUI>();
			if (text != null) {
				text.color = c;
			}
		}, true);
	}
}
}
