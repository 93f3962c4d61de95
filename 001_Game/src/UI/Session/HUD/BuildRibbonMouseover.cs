/*
 * Builds the tooltip text for a build ribbon button from the BuildButtonContext on the hovered
 * object. RefreshGameObject appends, in order, the definition's own mouseover text, then details
 * from the entity template the button places or buys, then any unmet button requirements. The
 * template details cover capacity or description, build cost, operating costs and placement
 * requirements. The result is written to the text and the shared builder is emptied. A lone "?!"
 * is shown when nothing was added.
 */
using System.Text;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.UI.MouseOvers;
using Game.Util;
using UnityEngine;

namespace Game.UI.Session.HUD
{
    public class BuildRibbonMouseover : BaseMouseOver
    {
        /// <summary>
        /// Reused across refreshes; ToStringAndReset empties it after each one.
        /// </summary>
        private StringBuilder _sb = new StringBuilder();
        /// <summary>
        /// Reused for both placement and game-state requirement lists.
        /// </summary>
        private FeedbackRequirementList _reqs = new FeedbackRequirementList();

        public BuildButtonContext GetContext()
        {
            return context.GetComponent<BuildButtonContext>();
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonMouseOver);
        }

        public override void OnDestroy()
        {
            // free up memory
            _sb.Length = 0;
            base.OnDestroy();
        }
        public override void RefreshGameObject()
        {
            var ctx = GetContext();
            var template = FindTemplate(ctx);

            if (ctx.def.mouseover != null)
                _sb.Append(Loc.Get(ctx.def.mouseover));


            if (template != null)
                PopulateFromTemplate(template);//includes costs and roomsizer text

            if (!ctx.def.reqs.AllSatisfied())
                PopulateFailedButtonRequirements(ctx);

            // Fallback so an element with no text still shows a visible tooltip.
            if (_sb.Length == 0)
                _sb.Append("?!");

            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
        }

        private EntityTemplate FindTemplate(BuildButtonContext ctx)
        {
            if (ctx.def == null)
                return null;

            var elem = ctx.def;

            string id = null;
            // Where the template id sits depends on the action: the first argument for
            // PlaceTemplate, the third for a buyutil callback, and the second for buildelevator;
            // other callbacks have no template.
            if (elem.action == UIBuildElementAction.PlaceTemplate)
            {
                id = elem.GetActionArg(0);
            }
            else if (elem.action == UIBuildElementAction.Callback)
            {
                var action = elem.GetActionArg(0);
                if (action == "buyutil")
                    id = elem.GetActionArg(2);
                else if (action == "buildelevator")
                    id = elem.GetActionArg(1);
            }


            return id == null ? null : Game.ctx.entityman.FindTemplate(id);
        }

        private void PopulateFromTemplate(EntityTemplate template)
        {
            _sb.AppendLinesIfNotEmpty(2);
            // Capacity is considered only while the builder is still empty and the template has
            // both closet and unit parts.
            if (_sb.Length == 0 && template.closet != null && template.unit != null)
            {
                //color-coded roomsizer device might not have a mouseover, let's give it priority over description
                var capacity = ClosetComponent.GetMeterDescription(template);
                if (capacity != null)
                    _sb.AppendLine(capacity, 2);
            }

            // The unit description is used only if neither mouseover text nor capacity was added.
            if (_sb.Length == 0 && template.unit != null)
                _sb.AppendLine(Loc.Get(template.unit.locdesc), 2);

            // Templates without a unit get no cost lines.
            if (template.unit != null)//not CrewElevator
            {
                var cost = (Money)template.unit.buildcost.EvaluateGameStateOnly();
                _sb.AppendLine(FeedbackUtil.MakeBuildCostFeedbackString(cost));
            }

            if (template.unit != null && template.unit.opx != null)
            {
                var cost = (Money)template.unit.opx.EvaluateGameStateOnly();
                // Zero operating costs are omitted; the same rule applies to the closet's costs
                // below.
                if (cost != 0)
                    _sb.AppendLine(FeedbackUtil.MakeOpxCostFeedbackString(cost));
            }

            if (template.closet != null && template.closet.opx != null)
            {
                var cost = (Money)(template.closet.opx.EvaluateGameStateOnly());
                if (cost != 0)
                    _sb.AppendLine(FeedbackUtil.MakeOpxCostFeedbackString(cost));
            }

            // Placement requirements are appended only when population reports something to show.
            if (template.placement.reqs != null && FeedbackUtil.PopulatePlacementRequirements(template, _reqs))
                _reqs.PopulateString(_sb, 1);
        }

        private void PopulateFailedButtonRequirements(BuildButtonContext ctx)
        {
            // Appends unmet game-state requirements only when the list has entries to show.
            if (FeedbackUtil.PopulateGameStateRequirements(ctx.def.reqs, _reqs))
                _reqs.PopulateString(_sb, 2);
        }
    }
}
