/*
 * Lets the player paint utility pipes of one RangeType onto the grid and charges a build cost for
 * each placement. The constructor resolves the pipe definition and the localized warning text for
 * that type. While the mode is active, the infrastructure display is overridden, under this
 * instance as the key, to show only this pipe type. Each paint checks affordability and
 * CanPlacePipe, charges the player, then fills a horizontal run of pipes from the connection point
 * the infrastructure manager reports to the cursor. _lastSuccessfulPlacement is cleared on each
 * press and limits the warning popup to presses that have not yet placed anything.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Music;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities.Config;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.UI.Session;
using Game.Util;
using MideTra.Math;
using UnityEngine;

namespace Game.Session.Input {
    public class AddPipeInputMode : AbstractPaintInputMode {
        /// <summary>
        /// Maps each of the five utility pipe types to the localization key of its placement
        /// warning; the constructor reads it with the indexer, so any other RangeType makes
        /// construction throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<RangeType, string> UTIL_WARNING_LOC_KEYS;
        protected InfraPipeDefinition _def;
        private string _warningText;
        /// <summary>
        /// Grid position of the latest paid placement in the current press, or null when nothing
        /// has been placed since the last mouse down.
        /// </summary>
        private GridPos? _lastSuccessfulPlacement;

        static AddPipeInputMode()
        {
            var d = new Dictionary<RangeType, string>(new RangeTypeComparer());
            d.Add(RangeType.UtilGas, "ui.utilgas.pipewarning");
            d.Add(RangeType.UtilCable, "ui.utilcable.pipewarning");
            d.Add(RangeType.UtilPhone, "ui.utilphone.pipewarning");
            d.Add(RangeType.UtilPower, "ui.utilpower.pipewarning");
            d.Add(RangeType.UtilWater, "ui.utilwater.pipewarning");
            UTIL_WARNING_LOC_KEYS = d;
        }

        public AddPipeInputMode(RangeType type) {
            _cursortemplate = Game.ctx.entityman.FindTemplate("pipe-cursor");
            _def = Game.serv.globals.settings.infra.FindPipeDef(type);
            // type must be one of the five keys in UTIL_WARNING_LOC_KEYS, or this lookup throws.
            string locKey = UTIL_WARNING_LOC_KEYS[type];
            _warningText = Loc.Get(locKey);
        }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            var cost = GetBuildCost(_cursorpos);
            var util = _def.type;
            string utilText = InfrastructureManager.UTIL_LOC_STRINGS_PIPES.FindOrNull(util);
            // The title stays empty when the utility has no entry in the pipe name table;
            // otherwise the localized name is put into the "place" template.
            title = utilText == null ? string.Empty : Loc.Get("ui.mode.place", "name", Loc.Get(utilText));
            body = Loc.Get("ui.mode.cost", "cost", Loc.Money(cost));
            delete = false;
        }

        public override void OnHandlerActivated() {
            base.OnHandlerActivated();
            // Registers a display override keyed by this instance, so the board shows only this
            // pipe type; OnHandlerDeactivated must clear it with the same key.
            Game.ctx.sim.infra.display.SetPipeOverride(this, new RangeType[] { _def.type });
        }

        public override void OnHandlerDeactivated() {
            Game.ctx.sim.infra.display.ClearPipeOverride(this);
            Game.instance.ReclaimMemoryAsync(false);
            base.OnHandlerDeactivated();
        }

        /// <summary>
        /// Falls back to RangeType.None when no pipe definition was found for the requested type.
        /// </summary>
        public RangeType type { get { return _def != null ? _def.type : RangeType.None; } }

        protected override void DoMouseDown(Vector2 pos) {
            base.DoMouseDown(pos);
            // Resetting here lets OnFailedPaint show the warning again on the new press.
            this._lastSuccessfulPlacement = null;
        }

        protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos) {
            _cursor.components.placement.MoveWorld(worldpos);
        }

        Money GetBuildCost(GridPos pos) {
            // The cost is evaluated against the cursor entity, not against the pos argument.
            return (Money)(_def.buildcost.Evaluate(_cursor, null));
        }

        protected override bool CanPaint() {
            if (!CanPay()) {
                return false;
            }
            // The connection position is required by the out parameter but is not used; only the
            // yes/no answer matters here.
            GridPos validpos;
            return Game.ctx.sim.infra.CanPlacePipe(_def.type, _cursorpos, out validpos);
        }

        protected override bool CanPay() {
            return Game.ctx.sim.player.CanSpend(GetBuildCost(_cursorpos));
        }

        protected override bool ShouldShowPositiveCursor() {
            return CanPay() && Game.ctx.sim.infra.ShouldShowBuildPipeValidCursor(_def.type, _cursorpos);
        }

        protected override void UpdateCursor() {
            base.UpdateCursor();
            // The sprite switches between the "default" and "error" animations using the same
            // affordability and validity test as the positive cursor.
            bool enabled = ShouldShowPositiveCursor();
            if (enabled) {
                _cursor.components.sprite.SetAnimation("default", false);
            } else {
                _cursor.components.sprite.SetAnimation("error", false);
            }
        }

        protected override void OnFailedPaint(bool dragging) {
            // The warning appears only on a single click that has not placed any pipe since the
            // press began; failures while dragging or after a successful placement stay silent.
            if (!_lastSuccessfulPlacement.HasValue && !dragging) {
                TryShowMouseover(_warningText);
            }
        }

        protected override void PayAndPaint() {
            Money cost = GetBuildCost(_cursorpos);
            // The charge is booked at the cursor position before the pipe is laid.
            Game.ctx.sim.player.DoAdd(cost, Reason.BuildCost, _cursorpos);
            PlacePipe(_def.type, _cursorpos);
            UpdateCursor();
            PlayPaintSound(true);
            // Recording the position suppresses the failure warning for the rest of this press.
            _lastSuccessfulPlacement = _cursorpos;
        }

        private void PlacePipe(RangeType type, GridPos pos) {
            GridPos connPos;
            // CanPlacePipe reports in connPos the existing point the new run attaches to; nothing
            // is placed if it refuses.
            if (!Game.ctx.sim.infra.CanPlacePipe(type, pos, out connPos)) {
                return;
            }
            // Figure out the direction from pos -> connpos, then continue assigning pipes
            // from pos towards connpos - note that both may be in either direction.
            int dir = Math.Sign(pos.x - connPos.x);
            GridPos assigned = connPos;
            do {
                assigned.x += dir;
                Game.ctx.sim.infra.DoPlacePipe(type, assigned);
            } while (dir != 0 && assigned.x != pos.x);
        }

        protected override void OnFinish(bool successful) {
            base.OnFinish(successful);
            PlayPaintSound(false);
        }

        protected override Color GetCursorColor(bool enabled) {
            // Valid placements use the utility's own colour from UTIL_COLORS, and invalid ones are
            // red.
            return enabled ? InfrastructureManager.UTIL_COLORS[_def.type] : Color.red;
        }

        protected override UIEffectType GetPaintSound(bool start, bool end) {
            // start takes precedence over end, and neither flag picks a random snap sound from the
            // type's list; water and any unlisted type share the water sounds.
            switch (_def.type) {
                case RangeType.UtilPower:
                    return start ? UIEffectType.AddPowerStart : end ? UIEffectType.AddPowerEnd : _rng.PickElement(UIEffects.ADDPOWER_SNAP);
                case RangeType.UtilPhone:
                    return start ? UIEffectType.AddPhoneStart : end ? UIEffectType.AddPhoneEnd : _rng.PickElement(UIEffects.ADDPHONE_SNAP);
                case RangeType.UtilCable:
                    return start ? UIEffectType.AddCableStart : end ? UIEffectType.AddCableEnd : _rng.PickElement(UIEffects.ADDCABLE_SNAP);
                case RangeType.UtilGas:
                    return start ? UIEffectType.AddGasStart : end ? UIEffectType.AddGasEnd : _rng.PickElement(UIEffects.ADDGAS_SNAP);
                case RangeType.UtilWater:
                default:
                    return start ? UIEffectType.AddWaterStart : end ? UIEffectType.AddWaterEnd : _rng.PickElement(UIEffects.ADDWATER_SNAP);
            }
        }
    }
}
