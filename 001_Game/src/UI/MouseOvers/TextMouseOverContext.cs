/*
 * Holds the localization key that TextMouseover looks up for its tooltip text.
 */
using UnityEngine;

namespace Game.UI.MouseOvers
{
	public class TextMouseOverContext : MonoBehaviour
	{
		public string lockey;
	}
}
