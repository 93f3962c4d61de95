/*
 * Builds the medal tooltip. It takes the level from the hovered MedalsContext, looks up the
 * current scenario's medal definition, and writes its name. If the medal has an active record, its
 * goal descriptions follow; otherwise a congratulations line is shown.
 */
using UnityEngine;

using System.Text;

using Game.Services;
using Game.UI.MouseOvers;
using Game.Util;

using Game.Session.Quests;
using Game.Session;

namespace Game.UI.Session.Scenarios {
public class MedalsMouseOver : BaseMouseOver
{
	StringBuilder _sb = new StringBuilder();

	public MedalsMouseOver()
    {
    }

	override protected GameObject CreateGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.MedalsMouseOver);
	}

	public override void OnDestroy() {
		_sb.Length = 0;
		base.OnDestroy();
	}

	public override void RefreshGameObject()
	{
		MedalsPopup.MedalsContext context = this.context.GetComponent<MedalsPopup.MedalsContext>();
		MedalDefinition def = Game.ctx.medals.GetCurrentScenarioMedalDefinition(context.level);

		_sb.AppendLine(Loc.Get(def.locname));
		_sb.AppendLine();

		MedalActiveRecord match = Game.ctx.medals.FindActiveUnsafe(def.id);
		// No active record for this medal leads to the congratulations text in place of goal
		// descriptions.
		if (match != null)
		{
			foreach (string goalid in match.goalids)
				Game.ctx.goal.ProduceGoalDescription(goalid, _sb);
		}
		else
		{
			_sb.AppendLine(Loc.Get("scenario.medals.congrats.mo"));
		}

		UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
	}
}
}
