/*
 * Builds the hover text for a building's worker or resident list. It resolves the entity through
 * the stored callback and writes the unit name and a headcount into a shared builder. It then adds
 * one line per peep with a happiness sprite, the peep's name and last thought, and puts the text
 * into the prefab's "Text" child. Peep ids come from the workplace when there is one, otherwise
 * from the residence. The builder and peep list are static, so every instance shares them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Util;
using Game.Session.Sim;
using System.Text;
using Game.Services;

namespace Game.UI.Session.InfoDialogs
{
public class EmployeesResidentsMouseOver : MouseOvers.BaseMouseOver
{
	/// <summary>
	/// The callback is stored rather than its result, so each refresh sees whichever entity it
	/// returns at that moment.
	/// </summary>
	public EmployeesResidentsMouseOver (Func <Entity> entityfn)
	{
		_efn = entityfn;
	}

	public override void RefreshGameObject ()
	{
		Entity entity = _efn();
		// Without a unit instance there is no name to show, so nothing is written and the previous
		// text stays on screen.
		if (entity == null || entity.data.unit == null || entity.data.unit.instance == null) {
			return;
		}

		// residents
		bool workplace = entity.data.workplace != null;
		bool residence = entity.data.residence != null;

		// name
		_sb.AppendLine (entity.data.unit.instance.name);

		// get the full count
		GetPeepsIntoList (entity, ref _peeps);
		// The label keys off the workplace alone, so a place that is both workplace and residence
		// reads as workers, matching GetPeepsIdsOrNull, which also prefers the workplace.
		_sb.AppendLine (Loc.Get (workplace ? "ui.unitinfo.workers" : "ui.unitinfo.residents", "x", _peeps.Count));

		// now do with list
		if (_peeps.Count > 0) {
			_sb.AppendLine ();
			for (int i = 0, maxi = _peeps.Count; i < maxi; i++) {
				var peep = _peeps [i];
				var happ = peep.data.peep.happiness;
				var hspr = Loc.Get (UnitInfoDialog.HappinessToSpriteKey (happ.current));
				var lt = PeepData.GetLastThought (peep);
				_sb.AppendLine (Loc.Get ("ui.unitinfo.mo.peepinfo.line",
					"sprite", hspr, "name", peep.data.peep.name, "thought", lt));
			}
			// Clearing keeps the shared static list from carrying peeps into the next refresh;
			// with a count of zero it is already empty.
			_peeps.Clear ();
			_sb.AppendLine (Loc.Get (workplace ? "ui.unitinfo.mo.fworker" : "ui.unitinfo.mo.fresident"));
		}

		var text = UIUtil.GetTextMesh (go, "Text");
		text.text = _sb.ToStringAndReset ();
	}

	private static Entity GetPeep(int id) {
		return Game.ctx.entityman.Find (id);
	}

	private void GetPeepsIntoList(Entity place, ref List<Entity> list) {
		// do peeps
		var ids = GetPeepsIdsOrNull (place);
		if (ids != null) {
			// Ids whose entity can't be found are dropped, so the count shown can be lower than
			// the stored number of workers or residents.
			list.AddRange (ids.Select (GetPeep).Where(e=>e != null));
		}
	}

	private IEnumerable<int> GetPeepsIdsOrNull(Entity place) {
		if (place == null) return null;
		if (place.data.workplace != null) {
			return place.data.workplace.workers.Select (w => w.id);
		} else if (place.data.residence != null) {
			return place.data.residence.residents.peeps.Select (r => r.id);
		} else {
			return null;
		}
	}

	protected static StringBuilder _sb = new StringBuilder ();
	protected static List <Entity> _peeps = new List<Entity>(); 

	protected override GameObject CreateGameObject ()
	{
		return UIUtil.MakeUIPrefab (UIPrefab.InfoMouseOver);
	}

	private Func <Entity> _efn;
}
}
