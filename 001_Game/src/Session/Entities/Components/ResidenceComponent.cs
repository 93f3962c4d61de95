using Assets.Code.Music;
using Game.Systems.Events;
using Game.Services;
using Game.Session;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Services.Settings;
using Game.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using MideTra.Math;

namespace Game.Session.Entities.Components {
	public class ResidenceComponent : ThrottledComponent {
	
		public ResidenceComponent() {
		}

		public ResidenceConfig config { get { return _baseConfig as ResidenceConfig; } }
		public ResidenceData data { get { return _entity.data.residence; } }

		private ArchetypeDefinition _arch;

		/// <summary>
		/// This is shared by every residence as scratch space and is cleared before and after each
		/// use. It only works if FindLayout never runs re-entrantly.
		/// </summary>
		private static List<string> tmp_layouts = new List<string>(16);

		/// <summary>
		/// The archetype is cached on first call and read from data.residents, so it must not be
		/// called before move-in. The cache is reset on move-out.
		/// </summary>
		public ArchetypeDefinition GetArchetype() {
			if(_arch == null) {
				_arch = Game.ctx.sim.apts.FindArchetype(data.residents.archetype);
			}
			return _arch;
		}

		public bool HasResidents { get { return data.residents != null; } }

		public bool HasResidentsWithChildren { get { return data.residents != null && data.residents.HasChildren(); } }

		public int ResidentCount { get { return (data.residents == null ? 0 : data.residents.peeps.Count); } }

		public bool CanMoveInNow() {
			return !HasResidents && !entity.components.placement.NeedsToBeBuilt();
		}

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
			
			//Yeah this is lazy programming but the throttle mins are in TICKS and there are 3 ticks in our hour
			//That throws our throttling math off, use seconds instead.  You don't have to use seconds, but update the fields
			//In the inspector to n * 3600 for ~1hr, etc.
			this._minUpdateDeltaSeconds = 1;

			if(loaded) {
				UpdateLayout();
			}
		}

		public override void OnBeforeEntityRemoved(bool shutdown) {
			// Residents are removed before the base teardown. A shutdown counts as not
			// player-initiated.
			DoMoveOut(!shutdown);
			base.OnBeforeEntityRemoved(shutdown);
		}

		protected override void UpdateThrottled(float dt) {
			if(!entity.enabled) {
				return;
			}
			//Don't do any of this stuff while were being built
			if(entity.components.placement.NeedsToBeBuilt()) {
				return;
			}

			//Send a pending move-in notification
			if(!HasResidents && !Game.serv.globals.settings.cheats.forcehappy) {
				_entity.components.notif.Add(NotifType.MoveInPending);
			}
			if ((HasResidents) && data.residents.ShouldSpawnResidentPeep) {
				MaybeSpawnNextPeep();
			}
		}

		private void MaybeSpawnNextPeep() {
			int idx = data.residents.FindIndexOfNextResidentToSpawn();

			if(idx >= 0) {
				// tospawn is decremented only when a resident index is found, so a failed lookup
				// keeps the pending count.
				data.residents.tospawn--;

				ResidentData r = data.residents.peeps[idx];
				Entity peep = Game.ctx.sim.peeps.SpawnResident(entity, r, idx);
				r.id = peep.id;
			}
		}

		public bool DoMoveIn() {
			if(HasResidents) {
				Logger.Warning("Can't move in twice! " + _entity.GetUniqueName());
				return false;
			}

			data.residents = Game.ctx.sim.apts.MakeResidentSet(entity);
			_entity.components.notif.Remove(NotifType.MoveInPending);
			_entity.components.unit.SaveStatsOnMoveIn();
			UpdateLayout();
			Game.ctx.events.Send(GameEventType.ApartmentMoveIn, _entity.id);
			return true;
		}

		public void DoMoveOut(bool playerInitiated) {
			if(HasResidents) {
				foreach(ResidentData r in data.residents.peeps) {
					Game.ctx.sim.peeps.RemoveResident(r, playerInitiated);
				}
			}
			// This is cleared and the event is sent even when there were no residents, so repeat
			// calls still fire ApartmentMoveOut.
			data.residents = null;
			_arch = null;
			Game.ctx.events.Send(GameEventType.ApartmentMoveOut, _entity.id);
		}

		private void UpdateLayout() {
			if(config.kidlayouts == null || config.kidlayouts.Count == 0) {
				return;//There are no layouts we can choose from
			}
			string layout = FindLayout();
			_entity.components.sprite.ForceLayoutName(layout);
			_entity.components.sprite.DeactivateAllLayouts();
			_entity.components.sprite.ActivateLayout(LayoutType.Open);
		}

		private string FindLayout() {
			bool haschild = HasResidentsWithChildren;
			List<string> all = _entity.config.sprite.layouts;
			if(all == null) {
				Logger.Warning("Missing layouts in residence " + _entity.GetUniqueName());
				return null;
			}

			tmp_layouts.Clear();

			//Iterate through each and validate if the layout
			for(int i=0, count=all.Count; i<count; i++) {
				string layout = all[i];
				bool iskidlayout = config.kidlayouts.Contains(layout);
				// Households with children get only the kid layouts, and households without
				// children get only the others.
				if((haschild && iskidlayout == true) || (!haschild && !iskidlayout)) {
					tmp_layouts.Add(layout);//Match!
				}
			}

			string chosen = null;
			if(tmp_layouts.Count > 0) {
				// Picking by entity id makes the same unit always choose the same layout from the
				// same candidate list, including after a load.
				int midx = _entity.id % tmp_layouts.Count;
				chosen = tmp_layouts[midx];
			}

			tmp_layouts.Clear();

			return chosen;
		}
	}
}
