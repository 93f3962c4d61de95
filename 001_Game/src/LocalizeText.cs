/*
 * A TextMeshPro label sets its text on Awake from the result of Loc.Get for its lockey.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Game.Services;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizeText : MonoBehaviour
{
    public string lockey;

	// Use this for initialization
	void Awake()
    {
        Refresh();

    }

    /// <summary>
    /// Can be called again after lockey changes to update the displayed text.
    /// </summary>
    public void Refresh()
    {
        var text_s = Loc.Get(lockey);
        var text = GetComponent<TextMeshProUGUI>();
        text.text = text_s;

    }
}
