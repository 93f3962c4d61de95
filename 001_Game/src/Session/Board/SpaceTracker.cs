/*
 * Keeps building stats for the board: floor tile count, lowest and highest floor rows, ground-row
 * floor tiles, and plaza tiles on row 0. A floor change, a start without loading, a load, or a cap
 * upgrade only marks the stats dirty. Update then rebuilds them from every grid cell and notifies
 * listeners and achievements. The caps are read from and written into the scenario's lot, and the
 * upgrade methods raise them to the configured maximums. Release undoes the subscriptions made in
 * Initialize.
 */
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Assets;
using Game.Systems.Events;
using MideTra.Util;
using Game.Services;
using Game.Systems;

namespace Game.Session.Board {
public class BuildingStats
{
	public int maxFloor;
	public int minFloor;
	public int floorTilesGround;
	public int floorTiles;
	public int plazaTiles;
}

public class SpaceTracker : ISaveLoadObserver, SubManager<BoardManager>
{
	private BoardManager _board;
	/// <summary>
	/// Set by event handlers and cleared in Update, so several changes in one frame cause a single
	/// recalculation.
	/// </summary>
	private bool _dirty;
	private static readonly TagList PLAZA_TAGS = new TagList() {"plaza"};

	public BuildingStats stats { get; private set; }
	public Listeners onBuildingStatsChanged;
	public Listeners onLotBoundsChanged;

	public void Initialize(BoardManager board)
	{
		_board = board;
		_board.grid.onFloorChanged.Add(OnFloorChanged);
		stats = new BuildingStats();
		onBuildingStatsChanged = new Listeners();
		onLotBoundsChanged = new Listeners();

		Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnGameStarted);
	}

	public void Release()
	{
		Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnGameStarted);
		onLotBoundsChanged.Clear();
		onBuildingStatsChanged.Clear();
		_board.grid.onFloorChanged.Remove(OnFloorChanged);
		_board = null;
	}

	public void Update()
	{
		if (_dirty)
		{
			_dirty = false;
			RecalculateBuildingStats();
		}
	}

	private void OnGameStarted(GameEvent gev = null)
	{
		UpdateBuildingStats();
	}

	private void OnFloorChanged(GridCell cell)
	{
		UpdateBuildingStats();
	}

	private void UpdateBuildingStats()
	{
		_dirty = true;
	}

	private void RecalculateBuildingStats()
	{
		// A fresh object starts minFloor and maxFloor at 0. With floors only on rows 2 to 5, the
		// result is minFloor 0 and maxFloor 5.
		stats = new BuildingStats();
		_board.grid.ForEachGridCell(UpdateFloorCallback);
		onBuildingStatsChanged.Invoke();
		Game.serv.achievements.OnAfterFloorStatsChange();
	}

	private void UpdateFloorCallback(GridCell cell)
	{
		int y = cell.pos.y;
		if (cell.hasFloor)
		{
			stats.floorTiles++;
			if (y < stats.minFloor)
				stats.minFloor = y;
			if (y > stats.maxFloor)
				stats.maxFloor = y;
			if (y == 0)
				stats.floorTilesGround++;
		}
		// Counted per cell, so a plaza unit covering several row-0 cells adds one for each.
		if (y == 0 && cell.hasUnit)
		{
			Entity entity = Game.ctx.entityman.Find(cell.unitId);
			if (entity.config.unit != null && entity.config.unit.tags != null && entity.config.unit.tags.ContainsAtLeastOneOf(PLAZA_TAGS))
				stats.plazaTiles++;
		}
	}
	
	public int lotHeightCapCurrent
	{
		get { return Game.ctx.scenario.board.lot.top; }
	}

	public int lotHeightCapUpgraded
	{
		get { return _board.grid.maptop; }
	}

	/// <summary>
	/// Sets the lot's top to the grid's map top, tells bounds listeners, and always returns true.
	/// </summary>
	public bool UpgradeHeightCap()
	{
		Game.ctx.scenario.board.lot.top = _board.grid.maptop;
		onLotBoundsChanged.Invoke();
		UpdateBuildingStats();
		return true;
	}

	public int plazaCurrentTiles
	{
		get { return stats.plazaTiles; }
	}

	public int plazaUpgradeTiles
	{
		get { return Game.ctx.scenario.board.caps.plazaupgradetiles; }
	}

	public int lotFloorSpaceCapCurrent
	{
		get { return Game.ctx.scenario.board.lot.floorspacecap; }
	}

	public int lotFloorSpaceCapUpgraded
	{
		get { return Game.ctx.scenario.board.caps.floorspacemax; }
	}

	/// <summary>
	/// Strict comparison: 100 floor tiles with a cap of 100 gives false. The result can lag until
	/// the next Update.
	/// </summary>
	public bool IsFloorSpaceUnderCap
	{
		get { return stats.floorTiles < lotFloorSpaceCapCurrent; }
	}

	public bool UpgradeFloorSpaceCap()
	{
		Game.ctx.scenario.board.lot.floorspacecap = Game.ctx.scenario.board.caps.floorspacemax;
		UpdateBuildingStats();
		return true;
	}
	
	public void OnBeforeSave() { }

	/// <summary>
	/// Loading is handled like a fresh start: it marks the stats for rebuilding.
	/// </summary>
	public void OnAfterLoad()
	{
		OnGameStarted();
	}
}

}
