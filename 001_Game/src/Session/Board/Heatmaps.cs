/*
 * Keeps one float grid per heatmap type and advances them with game time. Heatmaps creates every
 * map in Initialize, listens for player create and destroy events and clock ticks, runs one update
 * pass per elapsed update period, and on a day change copies maps into their configured targets. A
 * default pass blends each inner cell halfway toward the strongest scaled neighbour, then stamps
 * every heatmap entity's production over its footprint. Special passes derive one map from others.
 * Save and Load round-trip every map's HeatmapData through the serializer service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Entities.Config;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Util;
using UnityEngine;
using System.Linq;


namespace Game.Session.Board
{
	/// <summary>
	/// One map's cell values, addressed by grid position through the owning manager's board grid.
	/// </summary>
	public class Heatmap
	{
		public HeatmapData data;
		private Heatmaps _manager;

		/// <summary>
		/// Fills every cell with defaultValue. size has to match the grid's cell count, since
		/// positions are turned into indexes by the grid.
		/// </summary>
		public void Initialize(Heatmaps manager, HeatmapType type, int size, float defaultValue)
		{
			_manager = manager;
			data = new HeatmapData();
			data.type = type;
			data.values = new float[size];
			data.defaultValue = defaultValue;
			for (int i = 0, x = size; i < x; i++)
			{
				data.values[i] = data.defaultValue;
			}
		}


		/// <summary>
		/// Resets type and default but leaves the values array in place.
		/// </summary>
		public void Release()
		{
			data.defaultValue = 0f;
			data.type = HeatmapType.DISABLED;
			_manager = null;
		}


		public HeatmapType type
		{
			get { return data.type; }
		}

		public HeatmapSettingsEntry FindSettings()
		{
			return Game.serv.globals.settings.heatmaps.FindByType(data.type);
		}


		/// <summary>
		/// Needs Initialize first, because the manager supplies the grid that maps the position to
		/// an index.
		/// </summary>
		public float GetValue(GridPos pos)
		{
			var index = _manager.board.grid.GridPosToGridIndex(pos);
			return data.values[index];
		}


		public void SetValue(GridPos pos, float value)
		{
			var index = _manager.board.grid.GridPosToGridIndex(pos);
			data.values[index] = value;
		}


		public void IncrementValue(GridPos pos, float delta)
		{
			var index = _manager.board.grid.GridPosToGridIndex(pos);
			data.values[index] += delta;
		}


		public void SetToDefault()
		{
			var values = data.values;
			for (int i = 0, x = data.values.Length; i < x; i++)
			{
				values[i] = data.defaultValue;
			}
		}


		/// <summary>
		/// Copies over this map's length, so the source must be at least as long; Heatmaps creates
		/// every map with the same cell count.
		/// </summary>
		public void SetFrom(Heatmap from)
		{
			var values = from.data.values;
			var to = data.values;
			for (int i = 0, x = data.values.Length; i < x; i++)
			{
				to[i] = values[i];
			}
		}


		/// <summary>
		/// Adds multiplier times the source cell by cell; a multiplier of -1 subtracts, as the
		/// aesthetics update does.
		/// </summary>
		public void AddFrom(Heatmap from, float multiplier)
		{
			var values = from.data.values;
			var to = data.values;
			for (int i = 0, x = data.values.Length; i < x; i++)
			{
				to[i] += (multiplier * values[i]);
			}
		}


		/// <summary>
		/// We use a single member instance of this so that we don't have to create
		/// a new list (and thus require garbage cleanup) every time we need to use this.
		/// </summary>
		private List<float> _temp = new List<float>();

		/// <summary>
		/// Collects into the shared _temp list, which GetValuesUnderEntityExpensive copies into
		/// results and then empties, so calls must not overlap.
		/// </summary>
		private void _tempAdder(GridPos pos) { _temp.Add(GetValue(pos)); }

		public void GetValuesUnderEntityExpensive(Entity e, GridPos pos, ref List<float> results)
		{
			e.config.placement.ForEachFootprintPosition(Game.ctx.board.grid, pos, _tempAdder, true);
			results.Clear();
			results.AddRange(_temp);
			_temp.Clear();
		}


		/// <summary>
		/// Scans the footprint rectangle from gridpos, skipping positions off the grid, and returns
		/// onempty when none is valid. A 2 by 1 footprint over cells 0.2 and 0.7 returns 0.7.
		/// </summary>
		public float GetMaxValueUnderEntity(GridPos gridpos, EntityTemplate config, float onempty)
		{
			float v = float.NegativeInfinity;
			bool has = false;

			var grid = Game.ctx.board.grid;
			var size = config.placement.size;

			for (int y = gridpos.y, yend = gridpos.y + size.y; y < yend; y++)
			{
				for (int x = gridpos.x, xend = gridpos.x + size.x; x < xend; x++)
				{
					var pos = new GridPos(x, y);
					if (grid.IsGridPosValid(pos))
					{
						float cur = GetValue(pos);

						if (cur > v)
						{
							has = true;
							v = cur;
						}
					}
				}
			}

			return (has) ? (v) : (onempty);
		}
	}


	/// <summary>
	/// Owns every Heatmap and drives their updates from clock ticks and entity placement events.
	/// </summary>
	public class Heatmaps : ISaveLoadProvider, SubManager<BoardManager>
	{
		internal BoardManager board;
		private List<Heatmap> _heatmaps;
		private float[] _temp;

		/// <summary>
		/// A sixth of a calendar hour, so six update passes happen per game hour.
		/// </summary>
		public readonly float updatePeriodGameSeconds = GameClock.SIM_SECONDS_PER_CALENDAR_HOUR / 6f;
		/// <summary>
		/// Map i in _heatmaps has type (HeatmapType)i, so GetHeatmap indexes the list directly by
		/// enum value; one enum member gets no map.
		/// </summary>
		public readonly int countHeatmaps = Enum.GetValues(typeof(HeatmapType)).Length - 1;

		public void Initialize(BoardManager manager)
		{
			board = manager;

			_heatmaps = new List<Heatmap>(countHeatmaps);
			for (var i = 0; i < countHeatmaps; i++)
			{
				var map = new Heatmap();
				map.Initialize(this, (HeatmapType)i, board.grid.mapcellcount, 0f);
				_heatmaps.Add(map);
			}

			// Scratch buffer for SpreadActivation, sized to the grid so indexes line up with the
			// maps.
			_temp = new float[board.grid.mapcellcount];

			// The same delegates have to be removed in Release.
			Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnCreateDestroy);
			Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnCreateDestroy);
			Game.ctx.clock.onClockTick.Add(OnClockTick);
		}


		public void Release()
		{
			Game.ctx.clock.onClockTick.Remove(OnClockTick);
			Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnCreateDestroy);
			Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnCreateDestroy);

			_heatmaps.ForEach((map) => map.Release());
			_heatmaps.Clear();
			_heatmaps = null;

			board = null;
		}


		private void OnClockTick(float previousGameSeconds, float currentGameSeconds)
		{
			// Update heatmaps that rely on write-all operations
			int count = MathUtil.CountIntervals(previousGameSeconds, currentGameSeconds, this.updatePeriodGameSeconds);
			// Runs once per update period that MathUtil.CountIntervals reports inside this tick,
			// so a long tick catches up with several passes.
			for (int i = 0; i < count; i++)
			{
				UpdateHeatmaps();
			}

			// Do the daily copy operation
			if (Game.ctx.clock.DidDayChangeOnLastFrame())
			{
				DoDailyCopies();
			}
		}


		/// <summary>
		/// Events without a position, or with one outside the grid, are logged and dropped.
		/// </summary>
		private void OnCreateDestroy(GameEvent gev)
		{
			if (!gev.pos.HasValue)
			{
				Logger.Error("Invalid heatmap game event: " + gev);
				return;
			}

			var cell = Game.ctx.board.grid.FindGridCellOrNull(gev.pos.Value);

			if (cell == null)
			{
				Logger.Error("Invalid position for create/destroy event: " + gev.pos.Value);
				return;
			}

			OnGridCellChanged(cell);
		}


		/// <summary>
		/// Looks up the entity occupying the cell and returns if none is found. Otherwise, for
		/// every map, it stamps that entity and then runs placementrefresh extra passes of that map
		/// so the change spreads at once; a setting of 0 only stamps.
		/// </summary>
		private void OnGridCellChanged(GridCell cell)
		{
			var entity = Game.ctx.entityman.Find(cell.unitId);
			if (entity == null)
			{
				return;
			}

			for (int i = 0; i < countHeatmaps; i++)
			{
				var map = GetHeatmap((HeatmapType)i);

				AddEntityContributionToHeatmap(entity, map);

				var settings = map.FindSettings();
				for (int c = 0, cend = settings.placementrefresh; c < cend; c++)
				{
					UpdateHeatmap(map.type);
				}
			}
		}


		public Heatmap GetHeatmap(HeatmapType type)
		{
			return _heatmaps[(int)type];
		}


		public void UpdateHeatmaps()
		{
			for (int i = 0; i < countHeatmaps; i++)
			{
				UpdateHeatmap((HeatmapType)i);
			}
		}


		/// <summary>
		/// Missing settings are logged and the map is left alone.
		/// </summary>
		public void UpdateHeatmap(HeatmapType type)
		{
			var map = GetHeatmap(type);
			var settings = map.FindSettings();
			if (settings == null)
			{
				Logger.Error("Missing heatmap definition for " + type);
				return;
			}

			switch (settings.update)
			{
				case HeatmapSettingsUpdateType.Default:

					var values = map.data.values;

					// Spreading runs first and entities are stamped afterwards, so cells under a
					// source end each pass at least at its production value.
					SpreadActivation(values, settings);

					foreach (var e in Game.ctx.entityman.GetCachedHeatmapEntitiesUnsafe())
					{
						AddEntityContributionToHeatmap(e, map);
					}
					break;

				case HeatmapSettingsUpdateType.Special:

					DoSpecialHeatmapUpdate(map);
					break;

				case HeatmapSettingsUpdateType.None:
					// Do nothing
					break;

				default:
					Logger.Warning("Unknown update type: " + settings.update);
					break;
			}
		}


		#region Heatmap updaters



		/// <summary>
		/// Only enabled entities with both heatmap and placement components contribute. Production
		/// is a maximum, not a sum: it raises cells below v to v and never lowers a cell. Special
		/// updates run once for each time the map type appears in the entity's special list.
		/// </summary>
		private void AddEntityContributionToHeatmap(Entity e, Heatmap map)
		{
			if (e.components.heatmap != null && e.components.placement != null && e.enabled)
			{
				var eproduction = e.config.heatmap.FindProductionByType(map.type);
				if (eproduction != null)
				{
					var v = eproduction.value;
					var epos = e.data.placement.gridpos;
					var esize = e.config.placement.size;

					for (int y = epos.y, yend = epos.y + esize.y; y < yend; y++)
					{
						for (int x = epos.x, xend = epos.x + esize.x; x < xend; x++)
						{
							var pos = new GridPos(x, y);
							if (v > map.GetValue(pos))
							{
								map.SetValue(pos, v);
							}
						}
					}
				}

				var specials = e.config.heatmap.special;
				for (int i = 0, x = specials.Count; i < x; i++)
				{
					if (specials[i] == map.type)
					{
						DoSpecialEntityUpdate(e, map);
					}
				}
			}
		}


		/// <summary>
		/// For each inner cell the candidate is the largest of self * mulself + addself, each
		/// vertical neighbour * muly + addy and each horizontal neighbour * mulx + addx. The floor
		/// bonus is added, the result is clamped to [0, 1], and the cell moves halfway to it. Reads
		/// come from values and writes go to _temp, so every cell sees the previous pass. Example:
		/// old 0.2, a neighbour of 0.8 with muly 0.9 and addy 0, no bonus: candidate 0.72, new
		/// value 0.2 + 0.26 = 0.46.
		/// </summary>
		private void SpreadActivation(float[] values, HeatmapSettingsEntry settings)
		{
			var grid = board.grid;
			var width = grid.mapwidth;

			// Ravaage through and get new calculated values
			float settingadjacentx = settings.addx;
			float settingadjacenty = settings.addy;
			float settingmultiplierx = settings.mulx;
			float settingmultipliery = settings.muly;
			float settingmultiplierself = settings.mulself;
			float settingadjacentself = settings.addself;
			// Skipping the outer rows and columns keeps index ± 1 and index ± width inside the
			// array.
			for (int y = grid.mapbottom + 1, yend = grid.maptop - 1; y < yend; y++)
			{
				// Scales linearly with row height and never goes negative.
				float floorbonus = Math.Max(0f, (y + settings.floorbonusoffset) * settings.floorbonus);
				for (int x = grid.mapleft + 1, xend = grid.mapright - 1; x < xend; x++)
				{
					int index = board.grid.GridPosToGridIndex(x, y);

					float center = values[index] * settingmultiplierself + settingadjacentself;
					float adjy0 = (values[index - width] * settingmultipliery + settingadjacenty);
					float adjy1 = (values[index + width] * settingmultipliery + settingadjacenty);
					center = (adjy0 > center) ? adjy0 : center;
					center = (adjy1 > center) ? adjy1 : center;

					float adjx0 = (values[index - 1] * settingmultiplierx + settingadjacentx);
					float adjx1 = (values[index + 1] * settingmultiplierx + settingadjacentx);
					center = (adjx0 > center) ? adjx0 : center;
					center = (adjx1 > center) ? adjx1 : center;

					center += floorbonus;
					center = (center < 0f) ? (0f) : ((center > 1f) ? (1f) : (center));
					float dif = (center - values[index]) / 2f;
					float avg = values[index] + dif;
					_temp[index] = avg;
				}
			}

			// Refresh the heatmap values based on the new values we calculated
			for (int i = 0, x = _temp.Length; i < x; i++)
			{
				values[i] = _temp[i];
			}
		}


		// Handles daily copies
		private void DoDailyCopies()
		{
			for (int i = 0; i < countHeatmaps; i++)
			{
				var type = (HeatmapType)i;
				var heatmap = GetHeatmap(type);
				var settings = heatmap.FindSettings();

				if (settings.dailycopyto != HeatmapType.DISABLED)
				{
					var to = GetHeatmap(settings.dailycopyto);
					to.SetFrom(heatmap);
					heatmap.SetToDefault();
				}
			}
		}


		/// <summary>
		/// Overwrites, rather than taking a maximum over, the entity's footprint with one value
		/// chosen by map type. Trash gives 0 under half full and -2 * fraction otherwise, so 0.75
		/// gives -1.5. Types not listed, or missing components, write nothing.
		/// </summary>
		private void DoSpecialEntityUpdate(Entity e, Heatmap map)
		{
			var pos = e.data.placement.gridpos;
			var size = e.config.placement.size;

			float? value = null;
			switch (map.type)
			{
				case HeatmapType.satisfactionHeatmap:
					value = e.data.unit.satvalue.current;
					break;
				case HeatmapType.profitabilityHeatmap:
					if (e.components.service != null)
					{
						value = MathUtil.Clamp(e.components.service.CalculateProfitabilityFraction(), -1f, 1f);
					}
					break;
				case HeatmapType.grimeHeatmap:
					value = -e.data.unit.grime;
					break;
				case HeatmapType.trashHeatmap:
					if (e.components.collector)
					{
						float frac = e.components.collector.fractionOccupied;
						value = (frac < 0.5) ? 0f : (-frac * 2f);
					}
					break;
			}

			if (value.HasValue)
			{
				var v = value.Value;
				for (int y = pos.y, yend = pos.y + size.y; y < yend; y++)
				{
					for (int x = pos.x, xend = pos.x + size.x; x < xend; x++)
					{
						map.SetValue(new GridPos(x, y), v);
					}
				}
			}
		}


		/// <summary>
		/// Aesthetics is rebuilt from scratch each pass as default + prettiness - ugliness; other
		/// special types are left unchanged.
		/// </summary>
		private void DoSpecialHeatmapUpdate(Heatmap map)
		{
			switch (map.type)
			{
				case HeatmapType.aestheticsHeatmap:

					var ugliness = GetHeatmap(HeatmapType.uglinessHeatmap);
					var prettiness = GetHeatmap(HeatmapType.prettinessHeatmap);

					map.SetToDefault();
					map.AddFrom(prettiness, 1f);
					map.AddFrom(ugliness, -1f);

					break;
			}
		}


		#endregion


		#region Serialization


		/// <summary>
		/// Stores the serialized data of every map, in list order, under the "data" key.
		/// </summary>
		public System.Collections.Hashtable Save()
		{
			var heatmapsData = new ArrayList(_heatmaps
				.Select(map => Game.serv.serializer.Serialize(map.data, false))
				.ToList());

			var ht = new System.Collections.Hashtable();
			ht.Add("data", heatmapsData);
			return ht;
		}


		/// <summary>
		/// A missing or non-list "data" entry leaves the current maps untouched. Each entry
		/// replaces the whole data object of the map whose type it names, so its values array comes
		/// from the save.
		/// </summary>
		public void Load(Hashtable data)
		{
			if (!data.ContainsKey("data"))
			{
				return;
			}

			var heatmapsData = data["data"] as ArrayList;
			if (heatmapsData == null)
			{
				return;
			}

			foreach (var per in heatmapsData)
			{
				var map = (HeatmapData)Game.serv.serializer.Deserialize(per, typeof(HeatmapData));
				var heatmap = GetHeatmap(map.type);
				if (heatmap != null)
				{
					heatmap.data = map;
				}
			}
		}


		#endregion
	}
}
