/*
 * Builds the tooltip for a quest row from the QuestEntryContext on the hovered object. It writes
 * the description, the start and end pay, any end grants and the requirements. It then adds status
 * text: goal descriptions for an active quest, a cap message when no more quests can be taken, or
 * an inactive note.
 */
using UnityEngine;

using System.Text;

using Game.Session.Sim;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.UI.MouseOvers;
using Game.Util;
using Game.Services;

using Game.Session.Quests;
using Game.Services.Settings;

namespace Game.UI.Session.Quests {
public class QuestEntryMouseOver : BaseMouseOver
{
	/// <summary>
	/// Static, so one builder is shared by all instances; ToStringAndReset empties it after each
	/// refresh.
	/// </summary>
	protected static StringBuilder _sb = new StringBuilder();

	public QuestEntryMouseOver() {
	}

	protected QuestEntryContext GetEntryContext() {
		return context.GetComponent<QuestEntryContext>();
	}

	override protected GameObject CreateGameObject() {
		return UIUtil.MakeUIPrefab(UIPrefab.MouseOverQuestEntry);
	}

	public override void RefreshGameObject() {
		QuestEntryContext entrycontext = GetEntryContext();

		_sb.Append(Loc.Get(entrycontext.def.locdesc));
		_sb.Append(" ");
		// The pluralization is chosen from the start cash, and both amounts are passed in.
		_sb.Append(Loc.GetPluralized("ui.quests.pays", entrycontext.def.startcash, "amt1", Loc.Money((Money)entrycontext.def.startcash), "amt2", Loc.Money((Money)entrycontext.def.endcash)));
		if (entrycontext.def.endgrants != null)
		{
			_sb.AppendLine();
			entrycontext.def.endgrants.Describe(_sb);
		}
		_sb.AppendLine();
		if (entrycontext.def.reqs != null)
		{
			FeedbackUtil.AppendRequirementsFeedback(_sb, entrycontext.def.reqs, true);
			_sb.AppendLine();
		}

		if (Game.ctx.quest.IsQuestActive(entrycontext.def.id))
		{
			_sb.AppendLine(Loc.Get("ui.quests.status"));

			// Only reached after IsQuestActive has returned true for this id.
			QuestActiveRecord record = Game.ctx.quest.FindActiveQuestUnsafe(entrycontext.def.id);

			foreach (string goalid in record.goalids)
				Game.ctx.goal.ProduceGoalDescription(goalid, _sb);
		}
		else if (Game.ctx.quest.isAtActiveQuestCap)
		{
			_sb.AppendLine(Loc.Get("ui.quests.status.atcap", "num", Game.ctx.quest.activeQuestsMax));
		}
		else
		{
			_sb.AppendLine(Loc.Get("ui.quests.status.inactive"));
		}

		UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
	}
}

}
