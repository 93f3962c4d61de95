/*
 * Two session managers live here. StartupLevelGenerator waits for a game that starts without
 * loading and lays out a starting board: two rows of floor cells, then five prebuilt entities,
 * each created, started building and announced as if the player placed it. KeyboardShortcutManager
 * builds two lists of key bindings in its constructor. Initialize always registers the first list
 * and adds the cheat list only when cheats are enabled, wraps them in one handler and pushes
 * itself onto the keyboard service. Release undoes these steps in reverse; the static cheat
 * helpers act directly on the global Game context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Session;
using Game.Systems.Events;
using UnityEngine;
using Game.Services.Input;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Util;
using Game.UI.Session;
using Game.UI.Session.HUD;
using Game.Session.Entities.Config;
using Game.Session.Assets;
using Game.Services.Platform;
using Type = System.Type;

namespace Game.Session.Entities {
	public class StartupLevelGenerator : BaseManager {
		public StartupLevelGenerator() {
		}

		/// <summary>
		/// The board is the manager InitNewGameBoard writes floors and entities into.
		/// </summary>
		public override List<Type> GetManagerDependencies() {
			List<Type> retval = new List<Type>();
			retval.Add(typeof(MaterialManager));
			retval.Add(typeof(BoardManager));
			retval.Add(typeof(HUDManager));
			return retval;
		}

		public override void Initialize(SessionContext ctx) {
			base.Initialize(ctx);
			// Only games started without loading get this layout; the listener is removed in
			// Release so it cannot fire after this manager is released.
			Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, InitNewGameBoard);
		}

		public override void Release() {
			Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, InitNewGameBoard);
			base.Release();
		}

		/// <summary>
		/// The outer loop counts down, so y takes 0 then -1; x runs -9 to 7, giving 17 cells per
		/// floor and 34 in all, and the floors exist before any entity is placed on them.
		/// </summary>
		private void InitNewGameBoard(GameEvent gev) {
			// create floor

			for (int y = 0; y >= -1; y--) {
				for (int x = -9; x < 8; x++) {
					GridPos gp = new GridPos(x: x, floor: y);
					Game.ctx.board.grid.AddFloor(gp, true);
				}
			}

			GridPos gp1 = new GridPos(-9,-1);
			string stairstype = "path-stairs";
			// Each entity goes through the same three steps as InsertIntoBuilding: create it, call
			// StartBuilding, then send EntityAfterCreatedByPlayer with its id and position.
			Entity stairs = Game.ctx.board.CreateEntity(stairstype, gp1, true);
			stairs.components.placement.StartBuilding();
			Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, stairs.id, gp1);

			GridPos gp2 = new GridPos(-5, -1);
			string supporttype = "support-construction";
			Entity support = Game.ctx.board.CreateEntity(supporttype, gp2, true);
			support.components.placement.StartBuilding();
			Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, support.id, gp2);

			GridPos gp3 = new GridPos(6, -1);
			string gentype = "closet-powermeter-l1";
			Entity gen = Game.ctx.board.CreateEntity(gentype, gp3, true);
			gen.components.placement.StartBuilding();
			Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, gen.id, gp3);

			GridPos gp4 = new GridPos(7, 0);
			string pipe = "closet-electrical";
			Entity pipent = Game.ctx.board.CreateEntity(pipe, gp4, true);
			pipent.components.placement.StartBuilding();
			Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, pipent.id, gp4);

			// Unlike the fixed coordinates above, the bus stop sits one cell in from the grid's
			// mapleft, on floor 0.
			GridPos gp7 = new GridPos(Game.ctx.board.grid.mapleft + 1, 0);
			string start = "spawner-busstop";
			Entity startent = Game.ctx.board.CreateEntity(start, gp7, true);
			startent.components.placement.StartBuilding();
			Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, startent.id, gp7);
		}
	}

	/// <summary>
	/// Holds the game's keyboard shortcuts and, when enabled, its debug cheats; the keyboard
	/// service reaches the bindings through GetKeyHandler.
	/// </summary>
	public class KeyboardShortcutManager : BaseManager, IKeyboardHandler {
		private bool _cheatsEnabled;
		private BasicKeyboardHandler _keyhandler;

		private List<KeyInput> _inhibitable;
		private List<KeyInput> _cheats;

		public KeyboardShortcutManager() {
			// These bindings are registered on every Initialize, whatever the cheat setting.
			_inhibitable = new List<KeyInput>() {
				new KeyInput(KeyCode.Escape, () => Game.ctx.hud.OnEscape(), KeyInput.PressType.Pressed),
				new KeyInput(KeyAction.SpeedPauseToggle, () => Game.ctx.clock.ToggleSpeedPaused(), KeyInput.PressType.Pressed),
				new KeyInput(KeyAction.SpeedStandard, () => Game.ctx.clock.SetSpeedNormal(), KeyInput.PressType.Pressed),
				new KeyInput(KeyAction.SpeedFast, () => Game.ctx.clock.SetSpeedFast(), KeyInput.PressType.Pressed),
				new KeyInput(KeyAction.HideUI, () => {
					// Flips the enabled flag of the Canvas on the object FindCanvas returns, so a
					// second press shows the UI again.
					Canvas uicanvas = UIUtil.FindCanvas().GetComponent<Canvas>();
					uicanvas.enabled = !uicanvas.enabled;
				}, KeyInput.PressType.Pressed),
				new KeyInput(KeyAction.ShowGround, () => Game.serv.camera.ToggleResetCamera(), KeyInput.PressType.Pressed),
				new KeyInput(KeyAction.Quicksave, () => Game.ctx.AutosaveGame()),
			};

			// Registered only if cheatsEnabled was true when Initialize ran.
			_cheats = new List<KeyInput> {
				new KeyInput(KeyCode.Alpha3, () => Game.ctx.clock.SetSpeedDebug(), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.RightBracket, () => {
					Game.ctx.backdrop.rain.debugRainGoal = 1f;
					Game.ctx.hud.tickers.Add(new TickerEntryText("DBG set rain to 1", 2f));
				}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.LeftBracket, () => {
					Game.ctx.backdrop.rain.debugRainGoal = 0f;
					Game.ctx.hud.tickers.Add(new TickerEntryText("DBG set rain to 0", 2f));
				}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.F8, () => Game.serv.loc.DebugDumpLoc(), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.F9, () => DebugToggleCameraBits(), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.F10, () => DebugEnableScreenshotMode(), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.F11, () => {
					// Walks the canvas children and logs a warning for each transform whose local
					// z, or RectTransform world z, is not zero.
					GameObject canvas = UIUtil.FindCanvas();
					UIUtil.WalkChildren(canvas, (tr) => {
						if (tr.localPosition.z != 0f) {
							Logger.Warning("Found localpos z = " + tr.localPosition.z + " object " + tr.gameObject);
						}
						RectTransform rt = tr.GetComponent<RectTransform>();
						if (rt != null) {
							if (rt.position.z != 0f) {
								Logger.Warning("Found rpos z = " + rt.position.z + " object " + tr.gameObject);
							}
						}
					});
				}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.F12, () => {if (shift) { MakeFloorForBenchmarking(); }}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.C, () => {
					Game.ctx.board.grid.DebugUpdateAllEndcaps();
				}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.F, () => {
					// Holding shift passes -1 instead of 1.
					Game.ctx.sim.economy.DebugSetEconomyTarget(shift ? -1f : 1f);
				}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.G, () => { Game.ctx.board.debug.shownav = !Game.ctx.board.debug.shownav; }, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.I, () => {
					// Shift lowers grime by 0.1 instead of raising it, and only units whose config
					// has grimeenabled are touched.
					float mod = shift? -0.1f : 0.1f;
					foreach (Entity e in Game.ctx.entityman.GetAllEntities()) {
						if (e.components.unit != null) {
							if (e.components.unit.config.grimeenabled) {
								e.components.unit.SetGrime(e.data.unit.grime + mod);
							}
						}
					}
				}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.M, () => {Game.ctx.sim.player.DoAdd(shift?-1000:1000, shift?Reason.Debug_remove_Money:Reason.Debug_give_Money);}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.P, () => {Game.ctx.sim.prestige.ApplyPrestigeGrant(shift?-1f:1f);}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.R, () => {
					// Grants 50 of each of the two token types.
					Game.ctx.sim.player.IncrementTokens(TokenType.Buzz, 50);
					Game.ctx.sim.player.IncrementTokens(TokenType.Favors, 50);
					}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.X, () => {CheatBreakElevator(false);}, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.Z, () => {
					// With shift it clears achievements; without, it starts the monsters if
					// CanStart allows, otherwise calls Escape.
					if (shift) {
						Game.serv.platform.handler.DebugClearAllAchievements();
						Game.ctx.hud.tickers.Add(new TickerEntryText("CLEARED ACHIEVEMENTS!", 5f));
					} else {
						if (Game.ctx.backdrop.monsters.CanStart) {
							Game.ctx.backdrop.monsters.Start();
						} else {
							Game.ctx.backdrop.monsters.Escape();
						}
					}

				}, KeyInput.PressType.Pressed)
			};
		}

		/// <summary>
		/// Post-incremented per benchmarking floor: the first call builds floor -2, the next -1,
		/// then 0, 1 and so on.
		/// </summary>
		public static int floor = -2;
		/// <summary>
		/// Serves only as the key ToggleUnits shows and hides the overlay with.
		/// </summary>
		static object testObject = new object();

		/// <summary>
		/// With justone true the loop stops after the first elevator; the X binding passes false,
		/// so all elevators break.
		/// </summary>
		private static void CheatBreakElevator(bool justone) {
			IEnumerable<Entity> elevators = Game.ctx.entityman.GetAllEntities().Where(e => e.components.path != null && e.config.path.type == PathModType.Elevator);
			foreach (Entity elev in elevators) {
				elev.components.path.DebugBreak();
				if (justone) {
					break;
				}
			}
		}

		public static void MakeFloorForBenchmarking() {
			// generate an 80 wide floor for path-finding benchmarking

			int _floor = floor++;
			// Covers x from -40 to 39, 80 cells; a floor is added only where the cell lacks one,
			// and a power pipe only where none is active.
			for (int x = -40; x < 40; x++) {
				GridPos gp = new GridPos(x: x, floor: _floor);
				GridCell cell = Game.ctx.board.grid.FindGridCell(gp);
				if (!cell.hasFloor) {
					Game.ctx.board.grid.AddFloor(gp, true);
				}
				if (!Game.ctx.sim.infra.DoesHaveActivePipe(RangeType.UtilPower, gp)) {
					Game.ctx.sim.infra.DoPlacePipe(RangeType.UtilPower, gp);
				}
			}

			// drop in some building parts
			if (_floor == -2) {
				InsertIntoBuilding("support-maintenance", new GridPos(-20, _floor));
			}
			for (int x = -10; x < 10; x += 4) {
				if (_floor == -2) {
					InsertIntoBuilding("closet-powermeter-l3", new GridPos(x, _floor));
				}
			}

			// inlby and outlby
			InsertIntoBuilding("path-elevator", new GridPos(-40, _floor));

			InsertIntoBuilding("closet-electrical", new GridPos(-37, _floor));
			InsertIntoBuilding("closet-electrical", new GridPos(36, _floor));
			InsertIntoBuilding("path-elevator", new GridPos(37, _floor));

			// right there's offices
			if (_floor > 0) {
				string type = _floor == 1 ? "restaurant-level-one-c" : "office-level-one-b";
				for (int x = -30; x < 33; x += 4) {
					Entity off = InsertIntoBuilding(type, new GridPos(x, _floor));
					UnitInstanceData test = UnitInstanceData.MakeDebug("TEST", type);
					off.components.unit.PopulateFromRecipe(test);
				}
			}
		}

		/// <summary>
		/// Same create, StartBuilding and event sequence as the startup layout, returning the
		/// entity so callers can populate it.
		/// </summary>
		private static Entity InsertIntoBuilding(string template, GridPos pos) {
			Entity ent = Game.ctx.board.CreateEntity(template, pos, true);
			ent.components.placement.StartBuilding();
			Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, ent.id, pos);
			return ent;
		}

		/// <summary>
		/// Toggles the infrastructure overlay owned by testObject.
		/// </summary>
		public static void ToggleUnits() {
			InfrastructureManager im = Game.ctx.sim.infra;
			if (im.display.ShowingOverlay(testObject)) {
				im.display.HideOverlay(testObject);
			} else {
				im.display.ShowOverlay(testObject);
			}
		}

		private static void DebugEnableScreenshotMode() {
			Game.ctx.hud.tickers.Add(new TickerEntryText("DEBUG: placement requirements disabled, happiness updated.", 5f));
			// These cheat flags are set here and not cleared by DebugToggleCameraBits when it
			// turns off.
			Game.serv.globals.settings.cheats.forcehappy = true;
			Game.serv.globals.settings.cheats.forceinstantbuild = true;
			Game.serv.globals.settings.cheats.forceinstantdestroy = true;
			Game.serv.globals.settings.cheats.ignoreallrequirements = true;
			Game.serv.globals.settings.cheats.ignoremodifiers = true;
			float prestlev = Game.ctx.sim.prestige.GetPrestigeCurrent();
			// Raises prestige to at least 10: at 7 it grants 3; at 10 or more nothing changes.
			if (prestlev<10f) {
				Game.ctx.sim.prestige.ApplyPrestigeGrant(10f-prestlev);
			}
			// Every cached unit gets full satisfaction with its reasons and notifications cleared;
			// every cached peep gets full happiness.
			foreach (Entity e in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values) {
				e.data.unit.ClearSatReasons();
				e.data.unit.satvalue.SetGoalAndCurrent(1f);
				if (e.components.notif != null) {
					e.components.notif.RemoveAll();
				}
			}
			foreach (Entity e in Game.ctx.entityman.GetCachedPeepEntitiesUnsafe()) {
				e.data.peep.happiness.SetGoalAndCurrent(1f);
			}
		}

		/// <summary>
		/// Null means the camera extras are off; being static, the state outlives any one manager
		/// instance.
		/// </summary>
		private static DebugCameraHandler _extras; // persist globally

		/// <summary>
		/// Both directions defer the handler swap to the next frame; turning on also runs
		/// DebugEnableScreenshotMode.
		/// </summary>
		public static void DebugToggleCameraBits() {
			if (_extras == null) {
				DebugEnableScreenshotMode();
				TimerUtil.RunNextFrame(() => {
					Game.ctx.hud.tickers.Add(new TickerEntryText("TRAILER CHEATS ON", 2f));
					_extras = new DebugCameraHandler();
					Game.serv.keyboard.PushHandler(_extras);
				});
			} else {
				TimerUtil.RunNextFrame(() => {
					Game.serv.keyboard.RemoveHandler(_extras);
					_extras.Reset();
					_extras = null;
					Game.ctx.hud.tickers.Add(new TickerEntryText("TRAILER CHEATS OFF", 2f));
				});
			}
		}

		public override List<Type> GetManagerDependencies() {
			return new List<Type>();
		}

		public override void Initialize(SessionContext ctx) {
			base.Initialize(ctx);
			// The setting is read once here, so a later change takes effect only on the next
			// Initialize.
			_cheatsEnabled = Game.settings.cheatsEnabled;
			var basics = new List<KeyInput>();
			foreach(var item in _inhibitable) {
				basics.Add(item);
			}
			if (_cheatsEnabled) {
				foreach(var item in _cheats) {
					basics.Add(item);
				}
			}
			_keyhandler = new BasicKeyboardHandler(KeyboardHandler.Priority.LowKeyboardShortcuts, basics, KeyboardHandler.Fallthrough.Always);
			// The service receives this manager, not _keyhandler; the bindings are reached through
			// GetKeyHandler.
			Game.serv.keyboard.PushHandler(this);
		}

		public override void Release() {
			// The handler is removed from the service before _keyhandler is reset and nulled.
			Game.serv.keyboard.RemoveHandler(this);
			_keyhandler.Reset();
			_keyhandler = null;
			base.Release();
		}

		/// <summary>
		/// Read at the moment a binding fires, so either shift key held during the press changes
		/// that cheat's effect.
		/// </summary>
		private static bool shift => UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift);

		public KeyboardHandler GetKeyHandler() {
			return _keyhandler;
		}
	}
}
