/*
 * Tooltip over the report's header: it shows whatever text the report last pushed for the
 * hovered column.
 */
using Game.UI.MouseOvers;
using Game.Util;
using UnityEngine;

namespace Game.UI.Session.Ada
{
    public class AdaMouseover : BaseMouseOver
    {
        private string _text = string.Empty;

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.AdaMouseOver);
        }

        public override void RefreshGameObject()
        {
            UIUtil.GetTextMesh(go, "Text").text = _text;
        }

        public void SetText(string text)
        {
            _text = text ?? string.Empty;
            if (created)
            {
                RefreshGameObject();
            }
        }
    }
}
