/*
 * Binds debug keys that start build, add-floor and delete input modes, cycle the backdrop
 * green-screen colour, and cycle which entities stay visible. The constructor maps each key to an
 * action and wraps the list in a nested keyboard handler, which the input system gets from
 * GetKeyHandler. Letter keys that list several templates step through them on repeated presses.
 * They share the last chosen name in _last, which Tab builds again. Reset drops the handler, so
 * GetKeyHandler returns null afterward.
 */
namespace Game.Session.Entities {
	using System;
	using System.Collections.Generic;
	using MideTra;
	using MideTra.Math;
	using global::Game.Session.Assets;
	using global::Game.Session.Board;
	using global::Game.Session.Input;
	using global::Game.Session.Entities.Config;
	using global::Game.Session.Entities.Components;
	using global::Game.Components;
	using global::Game.Services.Input;
	using global::Game.Util;

	using UnityEngine;

	internal class DebugCameraHandler : IKeyboardHandler {
		private DebugKeyHandler _keyhandler;

		/// <summary>
		/// Template name chosen by the latest Build call. It stays null until a template key is
		/// pressed, so Tab does nothing before that.
		/// </summary>
		private string _last;

		public DebugCameraHandler() {
			// Every Build call below passes at least one name, which Build's modulo needs to avoid
			// a division by zero.
			var debugHandlers = new List<KeyInput>() {
				new KeyInput(KeyCode.Tab, BuildLast, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.Q, () => Game.serv.input.Push(new AddFloorInputMode()), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.A, () => Build("path-elevator"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.Z, () => Game.serv.input.Push(new DeleteEntityMode()), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.W, () => Build("office-level-one-a", "office-level-one-b", "office-level-one-c", "office-level-one-d", "office-level-one-e"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.S, () => Build("office-level-two-a", "office-level-two-b-dentist", "office-level-two-b-doctor", "office-level-two-c", "office-level-two-d"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.X, () => Build("office-level-three-a", "office-level-three-b", "office-level-three-c", "office-level-three-d", "office-level-three-e"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.E, () => Build("restaurant-level-one-a", "restaurant-level-one-b", "restaurant-level-one-c", "restaurant-level-one-d", "restaurant-level-one-e"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.D, () => Build("restaurant-level-two-a", "restaurant-level-two-b", "restaurant-level-two-c", "restaurant-level-two-d", "restaurant-level-two-e"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.C, () => Build("restaurant-level-three-a", "restaurant-level-three-b-italian", "restaurant-level-three-b-mexican", "restaurant-level-three-c-brunch"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.R, () => Build("retail-level-one-a", "retail-level-one-b", "retail-level-one-c", "retail-level-one-d", "retail-level-one-e-flowers", "retail-level-one-e-bottle"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.F, () => Build("retail-level-two-a", "retail-level-two-b", "retail-level-two-c-shoes", "retail-level-two-c-purses", "retail-level-two-d"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.V, () => Build("retail-level-three-a", "retail-level-three-b", "retail-level-three-c", "retail-level-three-d"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.T, () => Build("residence-level-one-studio-med", "residence-level-one-studio-high", "residence-level-one-studio-lux"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.G, () => Build("residence-level-one-low", "residence-level-one-med", "residence-level-one-high"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.B, () => Build("residence-level-two-low", "residence-level-two-high"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.Y, () => Build("deco-plaza-double-hedge", "deco-plaza-bench-double", "deco-plaza-tree-medium", "statue-outdoor-one"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.H, () => Build("painting-medium-one", "painting-medium-two", "painting-medium-three", "sculpture-medium-one", "sculpture-medium-two"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.N, () => Build("deco-seating-blue", "deco-seating-green", "deco-seating-orange",
					"deco-furniture-cabinet-darkbrown", "deco-furniture-cabinet-lightbrown", "deco-furniture-cabinet-twodrawers"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.U, () => Build("support-maintenance", "support-construction"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.J, () => Build("path-stairs"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.M, () => Build("closet-electrical", "closet-plumbing"), KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.Comma, ToggleGreenScreen, KeyInput.PressType.Pressed),
				new KeyInput(KeyCode.Period, ToggleVisibility, KeyInput.PressType.Pressed),
			};
			_keyhandler = new DebugKeyHandler(debugHandlers);
		}

		public KeyboardHandler GetKeyHandler() {
			return this._keyhandler;
		}

		/// <summary>
		/// Resets the nested handler, which drops its key list, then releases it.
		/// </summary>
		public void Reset() {
			_keyhandler.Reset();
			_keyhandler = null;
		}

		/// <summary>
		/// Picks the template after the last one built, wrapping around. With five names and _last
		/// at index 4, (4 + 1) % 5 gives 0. If the search yields -1, (-1 + 1) gives index 0, so the
		/// first name is used.
		/// </summary>
		private void Build(params string[] templates) {
			int index = 0;
			int found = ArrayUtil.IndexOf(templates, _last);
			index = (found + 1) % templates.Length;
			_last = templates[index];
			BuildLast();
		}

		private void BuildLast() {
			if (_last != null) {
				Game.serv.input.Push(new BuyEntityInputMode(_last, null));
			}
		}

		/// <summary>
		/// ToggleGreenScreen cycles through these in order. The clear entry is the off state, so
		/// the fourth press hides the green screen and the fifth shows green again.
		/// </summary>
		private readonly Color32[] GREENSCREENS = new Color32[] {
			new Color32(0, 255, 0, 255),
			new Color32(0, 255, 255, 255),
			new Color32(255, 0, 255, 255),
			Color.clear,
		};

		/// <summary>
		/// Starts at -1 so the first press selects index 0, pure green.
		/// </summary>
		private int _gsindex = -1;
		private void ToggleGreenScreen() {
			_gsindex = (_gsindex + 1) % GREENSCREENS.Length;
			Color greenScreen = GREENSCREENS[_gsindex];
			// Only the clear entry turns the screen off; any other entry also recolours it.
			bool greenscreenbool = greenScreen != Color.clear;
			Game.ctx.backdrop.ShowGreenScreen(greenscreenbool);
			if (greenscreenbool) {
				Game.ctx.backdrop.ColorizeGreenScreen(greenScreen);
			}
		}

		/// <summary>
		/// Each test decides per entity whether its sprite stays visible: true clears the
		/// GreenScreenMacheen constraint and false hides the sprite. In order, the tests keep
		/// entities with a peep component, then entities without one, then sprites on the Backdrop,
		/// BackdropBuildings or Sky atlases, then non-floor entities plus floors whose cell has no
		/// endcap, and finally everything, which restores all sprites.
		/// </summary>
		private readonly Predicate<Entity>[] VISIBILITY_TESTS = new Predicate<Entity>[] {
			_ => _.components.peep != null,
			_ => _.components.peep == null,
			_ => {
				var mat = _.config.sprite.atlas;
				return mat == MaterialName.Backdrop
					|| mat == MaterialName.BackdropBuildings
					|| mat == MaterialName.Sky;
			},
			_ => {
				// A floor passes when no grid cell is found for it or its cell reports no endcap.
				if (_.config.floor == null) { return true; }
				var cell = Game.ctx.board.grid.FindGridCellOrNull(_);
				return cell == null || !cell.hasEndcapAny;
			},
			_ => true,
		};

		/// <summary>
		/// Indexed with the same _visindex as VISIBILITY_TESTS, so both arrays must keep the same
		/// length or the call below goes out of range.
		/// </summary>
		private readonly Action[] ADDITIONAL_CALLBACKS = new Action[] {
			() => {},
			() => {},
			() => {},
			() => {},
			() => {},
		};
		/// <summary>
		/// Starts at -1 so the first Period press applies the peep-only test.
		/// </summary>
		private int _visindex = -1;
		private void ToggleVisibility() {
			_visindex = (_visindex + 1) % VISIBILITY_TESTS.Length;
			var test = VISIBILITY_TESTS[_visindex];
			foreach (var entity in Game.ctx.entityman.GetAllEntities()) {
				var sprite = entity.components.sprite;
				if (sprite != null) {
					bool shouldInclude = test(entity);
					if (shouldInclude) {
						sprite.vis.Clear(entity, VisibilityConstraint.GreenScreenMacheen);
					} else {
						sprite.vis.Set(entity, VisibilityConstraint.GreenScreenMacheen, false);
					}
				}
			}
			ADDITIONAL_CALLBACKS[_visindex]();
		}

		/// <summary>
		/// Supplies the key list at HighNonModalDialog priority and decides whether input passes on
		/// to other handlers.
		/// </summary>
		private class DebugKeyHandler : KeyboardHandler {
			private List<KeyInput> _handlers;

			public DebugKeyHandler(List<KeyInput> handlers) {
				this._handlers = handlers;
			}

			public override Priority priority {
				get {
					return Priority.HighNonModalDialog;
				}
			}

			public override List<KeyInput> keyhandlers {
				get {
					return _handlers;
				}
			}

			/// <summary>
			/// If a camera-movement key is held, input stops here instead of passing on. Those
			/// keys overlap Q, W, E, A, S and D used above.
			/// </summary>
			public override Fallthrough fallthrough {
				get {
					return wasCameraMovement ? Fallthrough.Never : Fallthrough.Always;
				}
			}

			public override void Reset() {
				this._handlers = null;
			}

			/// <summary>
			/// Reads live key state on each call, so fallthrough follows whatever is held at the
			/// moment it is asked.
			/// </summary>
			private static bool wasCameraMovement {
				get {
					return
						UnityEngine.Input.GetKey(KeyCode.Q) ||
						UnityEngine.Input.GetKey(KeyCode.W) ||
						UnityEngine.Input.GetKey(KeyCode.E) ||
						UnityEngine.Input.GetKey(KeyCode.A) ||
						UnityEngine.Input.GetKey(KeyCode.S) ||
						UnityEngine.Input.GetKey(KeyCode.D);
				}
			}

		}
	}
}
