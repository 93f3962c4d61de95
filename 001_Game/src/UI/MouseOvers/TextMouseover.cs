/*
 * Shows a hover tooltip from the text prefab and fills its "Text" label with the localized string
 * for the key on the hovered object's TextMouseOverContext.
 */
using Game.UI.MouseOvers;
using Game.Util;
using UnityEngine;

namespace Game.UI.MouseOvers
{
	public class TextMouseover : BaseMouseOver
	{
		protected override GameObject CreateGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.TextMouseover);
		}

		public override void RefreshGameObject() {
			TextMouseOverContext ctx = context.GetComponent<TextMouseOverContext>();
			if (ctx != null) {
				string text = Services.Loc.Get(ctx.lockey);
				UIUtil.GetTextMesh(go, "Text").text = text;
			}
		}
	}
}
