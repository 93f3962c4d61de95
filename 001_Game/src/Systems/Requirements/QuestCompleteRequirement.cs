/*
 * Passes when the quest with the given id is completed; Explain looks up the quest definition by
 * the same id for its localized name, showing "?" when none is found.
 */
using Game.Session;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;

namespace Game.Systems.Requirements {
  public class QuestCompleteRequirement : BaseGameStateRequirement {
    public string id;

    public QuestCompleteRequirement() {
      //no op
    }

    public override bool IsSatisfied(Entity caller) {
      return Game.ctx.quest.IsQuestCompleted(id);
    }

    public override RequirementExplanation Explain() {
      QuestDefinition qd = Game.ctx.quest.settings.FindItem(id);
      string name = (qd == null ? "?" : Loc.Get(qd.locname));
			return Loc.Get("reqs.questcompleted", "name", name);
    }
  }
}
