/*
 * Medals popup for the current scenario: one column per medal, marked done or still in progress
 * with the count of each of its goals. It opens as an overview when a session starts (level -1)
 * and as a congratulation, naming the medal, when one is won.
 */
using System.Text;
using UnityEngine;

using Game.Services;
using Game.UI.MouseOvers;
using Game.UI.Popups;
using Game.Util;

namespace Game.UI.Session.Scenarios {
public class MedalsPopup : BasePopup
{
	/// <summary>
	/// Put on each column so the hover can find that column's medal.
	/// </summary>
	public class MedalsContext : MonoBehaviour
	{
		public int level;
	}

	private int _level;
	private readonly StringBuilder _sb = new StringBuilder();

	public MedalsPopup(int level)
	{
		_level = level;
	}

	protected override GameObject CreateAndAttachGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.MedalsPopup, UIUtil.FindCanvas());
	}

	protected override void InitializeGameObject()
	{
		Game.serv.mouseovers.Register(MouseOverType.MedalsMouseover, new MedalsMouseOver());
		UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(Close);

		MedalDefinition won = _level < 0 ? null : Game.ctx.medals.GetCurrentScenarioMedalDefinition(_level);
		UIUtil.GetTextMesh(_go, "Panel/Title").text = won == null ?
			Loc.Get("scenario.medals.title") : Loc.Get("scenario.medals.congrats", "name", Loc.Get(won.locname));

		GameObject columns = UIUtil.GetChild(_go, "Panel/Columns");
		UIUtil.DestroyAllChildren(columns);
		foreach (MedalDefinition def in Game.serv.scenarios.GetCurrentScenarioMedalDefinitions())
		{
			GameObject column = UIUtil.MakeUIPrefab(UIPrefab.MedalsColumn, columns);
			column.AddComponent<MedalsContext>().level = def.level;
			bool done = Game.ctx.medals.IsMedalCompletedInScenario(def.id);
			UIUtil.GetTextMesh(column, "Title").text = Loc.Get(def.locname);
			_sb.AppendLine(Loc.Get(def.locdesc));
			var active = Game.ctx.medals.FindActiveUnsafe(def.id);
			if (active != null)
			{
				foreach (string goalid in active.goalids)
					Game.ctx.goal.ProduceGoalDescription(goalid, _sb);
			}
			UIUtil.GetTextMesh(column, "Description").text = _sb.ToStringAndReset();
			UIUtil.GetTextMesh(column, "Icon").text = Loc.Get(done ? "ui.icon.check" : "ui.icon.lock");
		}
	}

	protected override void ReleaseGameObject()
	{
		UIUtil.GetButton(_go, "Panel/Close Button").onClick.RemoveAllListeners();
		Game.serv.mouseovers.Unregister(MouseOverType.MedalsMouseover);
	}
}
}
