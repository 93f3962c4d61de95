/*
 * Moves ambient sound emitters onto units near the camera and mutes the ones that found no unit.
 * Initialize gathers each child of the "Audio/Effects" scene object as an emitter keyed by its
 * name. Update reruns placement only after the camera has moved more than MOVEMENT_THRESHOLD from
 * where the last pass ran. Each pass clears the visit flags, probes seven points around the
 * camera, moves at most one emitter per name, and then mutes every emitter that was not moved.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Util;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Session.Assets {
	public class SfxManager : BaseManager {
		/// <summary>
		/// Measured in camera local-position units; because the last position starts at the origin,
		/// the first pass runs only once the camera is more than 10 units from it.
		/// </summary>
		private const float MOVEMENT_THRESHOLD = 10f;

		private class EmitterData {
			public GameObject go;
			public bool visited;
		}

		private Dictionary<string, EmitterData> _emitters;
		private Vector3 _lastCameraPos;

		public SfxManager() {
		}

		public override List<System.Type> GetManagerDependencies() {
			var deps = new List<System.Type>();
			deps.Add(typeof(BoardManager));
			return deps;
		}

		public override void Initialize(SessionContext ctx) {
			base.Initialize(ctx);

			_lastCameraPos = new Vector3(0, 0, 0);
			_emitters = new Dictionary<string, EmitterData>();
			foreach (Transform child in GameObject.Find("Audio/Effects").transform) {
				var name = child.name;
				// Dictionary.Add throws if two children share a name.
				_emitters.Add(name, new EmitterData { go = child.gameObject });
			}
		}

		public override void Release() {
			// With false no probing happens, every flag stays false, and so every emitter ends up
			// muted.
			UpdateSFX(false);
			_emitters.Clear();
			base.Release();
		}

		public override void Update() {
			base.Update();

			var campos = Game.serv.camera.main.transform.localPosition;
			if (Vector3.Distance(campos, _lastCameraPos) > MOVEMENT_THRESHOLD) {
				_lastCameraPos = campos;
				UpdateSFX(true);
			}
		}

		private void UpdateSFX(bool dovisit) {
			foreach (var data in _emitters.Values)
			{
				data.visited = false;
			}

			if (dovisit) {
				WorldPos camworldpos = new WorldPos(_lastCameraPos.x, _lastCameraPos.y);
				UpdateUnderCamera(camworldpos);
				// Probes the camera point, then ±1 and ±4 cells horizontally and ±1 cell
				// vertically. The first unit to claim an emitter keeps it, so the centre point
				// wins.
				UpdateUnderCamera(camworldpos.Add(Grid.CELLSIZE.x * 1, 0f));
				UpdateUnderCamera(camworldpos.Add(Grid.CELLSIZE.x * -1, 0f));
				UpdateUnderCamera(camworldpos.Add(Grid.CELLSIZE.x * 4, 0f));
				UpdateUnderCamera(camworldpos.Add(Grid.CELLSIZE.x * -4, 0f));
				UpdateUnderCamera(camworldpos.Add(0f, Grid.CELLSIZE.y * 1));
				UpdateUnderCamera(camworldpos.Add(0f, Grid.CELLSIZE.y * -1));
			}

			foreach (var data in _emitters.Values)
			{
				// Each emitter child must carry a TenantRandomizer component.
				data.go.GetComponent<TenantRandomizer>().muted = !data.visited;
			}
			
		}

		private void UpdateUnderCamera(WorldPos worldpos) {
			var gridpos = Game.ctx.board.grid.WorldPosToGridPos(worldpos);
			var cell = Game.ctx.board.grid.FindGridCellOrNull(gridpos);
			if (cell != null && cell.hasUnit) {
				var unit = Game.ctx.entityman.Find(cell.unitId);
				// Only units with an sfx component that currently wants to play claim the emitter
				// named in their config.
				if (unit != null && unit.components.sfx != null && unit.components.sfx.ShouldPlaySfx()) {
					MoveEmitterToTarget(unit.config.sfx.emitter, unit);
				}
			}
		}

		private void MoveEmitterToTarget(string name, Entity target) {
			var data = _emitters.FindOrNull(name);
			if (data == null) {
				Logger.Error("Unknown sfx emitter name: " + name);
				return;
			}
			if (data.visited) {
				// someone already moved the sound to a different in-camera location, ignore this entity
				return;
			}

			// The footprint centre is converted from fractional grid coordinates to world space; z
			// is forced to 0.
			target.components.placement.GetFootprintCenter(out GridPosF gcenter, false);
			var wcenter = Game.ctx.board.grid.GridPosFToWorldPos(gcenter);

			var target_pos = new Vector3(wcenter.x, wcenter.y, 0);
			data.go.transform.localPosition = target_pos;

			data.visited = true;
		}
	}
}
