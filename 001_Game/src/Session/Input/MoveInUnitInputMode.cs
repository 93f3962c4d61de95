/*
 * Places a previously saved unit back into the building, reusing the purchase placement flow with
 * the unit's template. The cursor carries the saved unit settings from the moment it is created.
 * On placement the unit component records its stats for the move-in. The info panel shows the
 * unit's name and build cost.
 */
using System;
using UnityEngine;
using Assets.Code.Music;
using Logger = Game.Logger;

using Game.Util;
using Game.Session.Sim;
using Game.Session.Board;
using Game.Services;
using Game.Systems;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;

using Terrain = Game.Session.Board.Terrain;

using MideTra.Math;
using Assets.Code;
using MideTra.Util;

namespace Game.Session.Input {
    /// <summary>
    /// A move in unit input mode is a build input mode that will
    /// stamp an entity with its saved unit settings.
    /// </summary>
    public class MoveInUnitInputMode : BuyEntityInputMode {
        protected UnitInstanceData unitdata;

        /// <summary>
        /// The saved unit's template drives the base build mode, and finishCallback is passed
        /// straight through.
        /// </summary>
        public MoveInUnitInputMode(UnitInstanceData unit, Action<bool> finishCallback = null) : base(unit.template, finishCallback) {
            unitdata = unit;
        }

        protected override void CreateCursor() {
            base.CreateCursor();

            // Runs after the base has created the cursor entity, so the saved settings fill its
            // unit component before the player places it.
            _cursor.components.unit.PopulateFromRecipe(unitdata);
        }

        protected override void NotifyEntityComponentsOnPlacement() {
            base.NotifyEntityComponentsOnPlacement();
            // Without a unit component no move-in stats are saved, and only a warning is logged.
            if(_cursor.components.unit != null) {
                _cursor.components.unit.SaveStatsOnMoveIn();
            } else {
                Logger.Warning("Can't move in entity without unit definition: " + _cursor.GetUniqueName());
            }
        }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            string name = _cursor.components.unit.GetInstanceOrCategoryName();
            Money cost = _cursor.components.unit.GetBuildCost();

            title = Loc.Get("ui.mode.movein", "name", name);
            body = Loc.Get("ui.mode.cost", "cost", Loc.Money(cost));
            delete = false;
        }
    }
}
