/*
 * Builds the hover text for the renovate button. It writes a heading, then four requirement lines,
 * each prefixed by one of two sprite tags depending on whether the requirement holds, then a
 * closing line, all into the prefab's "Text" child. The checks are: the player can spend the
 * renovation cost, a maintenance support unit exists, the unit's grime has reached the repair
 * threshold, and no renovation task is already scheduled for this entity. The text only reports
 * these results and changes no game state.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using Game.UI.MouseOvers;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Services;
using Game.Util;
using Game.Services.Input;
using Game.AI;
using Game.AI.Actions;
using Game.Session.Board;
using System.Text;
using Game.Session.Entities.Config;
using Game.Systems.Events;

namespace Game.UI.Session.InfoDialogs
{
public class RenovateButtonMouseOver : BaseMouseOver
{
	public RenovateButtonMouseOver (Func<Entity> entityfn)
	{
		_efn = entityfn;
	}

	public override void RefreshGameObject ()
	{
		Entity entity = _efn();
		// Returning early leaves the previous text in place.
		if (entity == null) {
			return;
		}

		_sb.AppendLine(Loc.Get("ui.unitinfo.mo.renovate"));
		_sb.AppendLine();

		// requirements

		// cost
		var cost = Game.ctx.sim.support.GetRenovationCost (entity);
		var player = Game.ctx.sim.player;
		bool reqcost = player.CanSpend (cost);
		AddCheckOrX (reqcost);
		_sb.AppendLine (Loc.Get ("ui.unitinfo.mo.renovate.cost", "cost", Loc.Money (cost)));

		// maintenance unit
		bool reqmaint = Game.ctx.entityman.UnitExistsByTemplate ("support-maintenance");
		AddCheckOrX (reqmaint);
		_sb.AppendLine (Loc.Get ("reqs.count.atleast", 
			"name", Loc.Get ("unitname.support.maintenance"),
			"num", "1"));

		// needs grimy
		AddCheckOrX (entity.data.unit.grime >= UnitConfig.GRIME_REPAIR_THRESHOLD);
		_sb.AppendLine (Loc.Get ("reqs.needsrenovation"));

		// not already done
		bool reqtask = !Game.ctx.sim.support.DoesTaskExist (SupportTaskType.TaskRenovate, entity.id);
		AddCheckOrX (reqtask);
		_sb.AppendLine (Loc.Get ("reqs.nonescheduled"));

		_sb.AppendLine ();
		_sb.AppendLine (Loc.Get ("ui.unitinfo.mo.renovate.ep"));

		var gametext = UIUtil.GetTextMesh (go, "Text");
		gametext.text = _sb.ToStringAndReset ();
	}

	private void AddCheckOrX(bool condition) 
	{
		if (condition) {
			_sb.Append ("<sprite=9> ");
		} else {
			_sb.Append ("<sprite=10> ");
		}
	}

	/// <summary>
	/// This builder is static and shared by every instance; ToStringAndReset empties it at the end
	/// of each refresh.
	/// </summary>
	protected static StringBuilder _sb = new StringBuilder ();

	protected override GameObject CreateGameObject ()
	{
		return UIUtil.MakeUIPrefab (UIPrefab.InfoMouseOver);
	}

	private Func <Entity> _efn;

}
}
