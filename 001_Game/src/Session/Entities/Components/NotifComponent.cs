/*
 * Shows one notif icon above an entity, chosen among several active notif types. Add, Remove and
 * Toggle set bits in a mask, and Refresh shows the highest set bit, so higher enum values win.
 * ShowOrHide replaces the icon with a prefab placed at the footprint centre. Update pulses the
 * icon's scale when its definition asks for it.
 */
using System;
using Game.Entities.Config;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using MideTra.Planner;
using UnityEngine;

namespace Game.Session.Entities.Components
{
	public class NotifComponent : BaseComponent
	{

		public NotifConfig config { get { return _baseConfig as NotifConfig; } }
		public const string NOTIF_PREFAB = "Unit Notif";

		/// <summary>
		/// Holds the live icon object and its settings definition; both are null while nothing is
		/// shown.
		/// </summary>
		NotifState _state;
		NotifType _topnotif;
		/// <summary>
		/// Holds one bit per NotifType. The None bit is kept set so that an otherwise empty mask
		/// resolves to None.
		/// </summary>
		Bitmask _showing;

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
			this._state.go = null;
			this._state.def = null;
			this._topnotif = NotifType.None;
			this._showing = new Bitmask((int)NotifType.TOTAL);
			this._showing.Set((UInt16)NotifType.None, true);
		}

		public override void OnBeforeEntityRemoved(bool shutdown) {
			if (this._state.go != null) {
				this.RemoveAll();
			}
			this._showing = null;
			base.OnBeforeEntityRemoved(shutdown);
		}

		public bool IsShowing {
			get { return this._state.go != null; }
		}

		public void Toggle(NotifType type, bool add) {
			bool showing = this.IsAdded(type);
			if (add && !showing) {
				this.Add(type);
			}
			if (!add && showing) {
				this.Remove(type);
			}
		}

		public void Add(NotifType type) {
			this._showing.Set((UInt16)type, true);
			this.Refresh();
		}

		public bool IsAdded(NotifType type) {
			return this._showing.Get((UInt16)type);
		}

		public void Remove(NotifType type) {
			this._showing.Set((UInt16)type, false);
			this.Refresh();
		}

		public void RemoveAll() {
			_showing.ClearAll();
			this._showing.Set((UInt16)NotifType.None, true);
			this.Refresh();
		}

		void Refresh() {
			int msb = this._showing.FindMSBIndex(true);
			if (msb < 0 || msb >= (int)NotifType.TOTAL) {
				msb = 0;
				Logger.Warning("Failed to find notif for " + this._entity.GetUniqueName());
			}
			NotifType newtype = (NotifType)msb;
			// Skips rebuilding the icon when the top type has not changed, for example when a
			// lower-ranked type is added under one that is already shown.
			if (newtype != this._topnotif) {
				this.ShowOrHide(newtype);
			}
		}

		void ShowOrHide(NotifType newtop) {
			if (this._state.go != null) {
				GameObject.Destroy(this._state.go);
				this._state.go = null;
				this._state.def = null;
				this._topnotif = NotifType.None;
			}
			if (newtop != NotifType.None) {
				GridPosF center;
				this._entity.components.placement.GetFootprintCenter(out center, false);
				WorldPos s = Game.ctx.board.grid.GridPosFToWorldPos(center);

				this._state.def = Game.serv.globals.settings.notifs.Find(newtop);
				this._state.go = MakePrefab(newtop);
				float z = AnimationEntry.FindDepth(this._state.def.layer);
				this._state.go.transform.position = new Vector3(s.x, s.y, z);
				// Keeps the computed world position while the icon is parented under the entity's
				// object.
				this._state.go.transform.SetParent(this.gameObject.transform, worldPositionStays: true);

				this._topnotif = newtop;
			}
		}

		GameObject MakePrefab(NotifType type) {
			UnityEngine.Object prefab = Resources.Load(NOTIF_PREFAB);
			var obj = GameObject.Instantiate(prefab) as GameObject;
			var mapping = obj.GetComponent<NotifSpriteMapping>();
			var ren = obj.GetComponentInChildren<SpriteRenderer>();
			ren.sprite = mapping.FindSprite(type);
			return obj;
		}

		float _dt = 0.0f;

		void Update() {
			if (this._state.def == null || !this._state.def.pulse) {
				return;
			}
			// Pausing the clock freezes the pulse phase instead of resetting it.
			if (!Game.ctx.clock.paused) {
				this._dt += Time.deltaTime;
			}
			// The sine has a period of 2*speed seconds and is mapped from -1..1 to 0..1. The scale
			// therefore swings between 1 and def.size; for example, a size of 1.5 reaches 1.5 at
			// each peak.
			double step = (this._dt * Math.PI) / this._state.def.speed;
			double wave = Math.Sin(step);
			double normalized = (wave + 1.0) / 2.0;
			float scale = (float)(1.0 + (this._state.def.size - 1.0f) * normalized);
			this._state.go.transform.localScale = new Vector3(scale, scale, 1f);
		}
	}
}
