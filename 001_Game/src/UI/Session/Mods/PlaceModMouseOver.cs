/*
 * Tooltip for an entry of the mod placement popup. It reads the EntryContext component on the
 * hovered object and writes the mod's localized name, description, a blank line and the cost
 * feedback into the "Text" field. One StringBuilder is reused, and ToStringAndReset empties it
 * after each refresh.
 */
using System.Text;
using Game.Services;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.UI.MouseOvers;
using Game.Util;
using UnityEngine;

namespace Game.UI.Session.Mods
{
    public class PlaceModMouseOver : BaseMouseOver
    {
        private StringBuilder _sb = new StringBuilder();

        public PlaceModPopup.EntryContext GetContext()
        {
            return context.GetComponent<PlaceModPopup.EntryContext>();
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.PlaceModMouseover);
        }

        public override void OnDestroy()
        {
            _sb.Length = 0;
            base.OnDestroy();
        }

        public override void RefreshGameObject()
        {
            var ctx = GetContext();
            // An entry whose context has no template yet gets no tooltip text. The error is logged
            // and the text is left unchanged.
            if (ctx.template == null)
            {
                Logger.Error("Malformed button context: " + ctx);
                return;
            }

            UnitConfig unit = ctx.template.unit;
            // The build cost is evaluated from the current game state on each refresh, so it
            // tracks changes.
            Money cost = new Money(unit.buildcost.EvaluateGameStateOnly());

            _sb.AppendLine(Loc.Get(unit.locname));
            _sb.AppendLine(Loc.Get(unit.locdesc));
            _sb.AppendLine();

            _sb.Append(FeedbackUtil.MakeCostFeedbackString(cost));

            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
        }
    }
}
