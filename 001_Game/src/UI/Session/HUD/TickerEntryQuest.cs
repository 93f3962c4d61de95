/*
 * Shows one active quest as a HUD ticker entry that never expires on its own. The entry shows the
 * quest's localized title and a text made from the descriptions of the quest's goals.
 * InitializeGameObject fills the labels, routes a click to the quest panel toggle and subscribes
 * to quest progress and completion. ReleaseGameObject undoes those subscriptions. Progress for
 * this quest id rebuilds the text, and completion asks the ticker panel to slide the entry away.
 */
using Game.Services;
using Game.Services.Settings;
using Game.Session.Quests;
using Game.Util;
using System.Text;
using UnityEngine;

namespace Game.UI.Session.HUD
{
  public class TickerEntryQuest : TickerEntry
  {
    protected string _title;
    protected string _questid;
    /// <summary>
    /// One builder is shared by every instance, so RefreshContents fills it and reads it out within
    /// a single call.
    /// </summary>
    private static StringBuilder sb = new StringBuilder();

    public TickerEntryQuest(QuestDefinition def)
      : base(float.PositiveInfinity)
    {
      _title = Loc.Get(def.locname);
      _questid = def.id;
    }

    protected override GameObject CreateGameObject(GameObject container)
    {
      return UIUtil.MakeUIPrefab(UIPrefab.TickerEntryQuest, container);
    }
    protected override void InitializeGameObject()
    {
      UIUtil.GetTextMesh(go, "Title").text = _title;
      UIUtil.GetTextMesh(go, "Text").text = string.Empty;

      go.GetComponent<UnityEngine.UI.Button>().onClick.SetListener(Game.ctx.hud.quests.Toggle);
      Game.ctx.quest.onQuestComplete.Add(OnQuestComplete);
      Game.ctx.quest.onQuestProgress.Add(OnQuestProgress);

      RefreshContents(Game.ctx.quest.FindActiveQuestUnsafe(_questid));
    }
    protected override void ReleaseGameObject()
    {
      Game.ctx.quest.onQuestComplete.Remove(OnQuestComplete);
      Game.ctx.quest.onQuestProgress.Remove(OnQuestProgress);
      go.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
    }

    private void OnClose()
    {
      Game.ctx.hud.tickers.Remove(this, false);
    }
    private void OnQuestComplete(QuestCompletedRecord record)
    {
      if (record.id == _questid)
      {
        // Passing false slides the entry off screen instead of dropping it at once.
        Game.ctx.hud.tickers.Remove(this, false);
      }
    }
    private void OnQuestProgress(QuestActiveRecord record)
    {
      if (record.id == _questid)
      {
        RefreshContents(record);
      }
    }
    private void RefreshContents(QuestActiveRecord record)
    {
      // Each goal appends its own description to the shared builder, and the whole result becomes
      // one label text.
      foreach (var goalid in record.goalids)
      {
        Game.ctx.goal.ProduceGoalDescription(goalid, sb);
      }

      UIUtil.GetTextMesh(go, "Text").text = sb.ToStringAndReset();
    }
  }
}
