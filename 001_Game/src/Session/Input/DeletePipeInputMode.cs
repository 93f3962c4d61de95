/*
 * Provides the input mode that removes utility pipes of one range type by painting over grid cells
 * with a red or gray delete cursor. The base paint mode drives each stroke: it asks CanPaint and
 * CanPay, then calls PayAndPaint to remove the pipe under the cursor. While the mode is active,
 * its activation hooks make the infrastructure display show this pipe type.
 */
using UnityEngine;
using Assets.Code.Music;
using Logger = Game.Logger;

using Game.Services;
using Game.Services.Settings;
using Game.Util;
using Game.Systems;
using Game.Systems.Events;
using Game.Session.Sim;
using Game.Session.Board;
using Game.Session.Input;
using Game.Session.Quests;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;


using MideTra.Math;
using MideTra.Util;

namespace Game.Session.Input {
    public class DeletePipeInputMode : AbstractPaintInputMode {
        private InfraPipeDefinition _def;
        private Money defaultcost = 0;

        /// <summary>
        /// Finds the shared pipe cursor template and the pipe definition for the given range type.
        /// Later methods read _def.type, so the range type needs a definition.
        /// </summary>
        public DeletePipeInputMode(RangeType type) {
            _cursortemplate = Game.ctx.entityman.FindTemplate("pipe-cursor");
            _def = Game.serv.globals.settings.infra.FindPipeDef(type);
        }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            // The title names the pipe type through its localization key. A type with no entry
            // gets an empty title and body, and delete is true either way.
            var typename = DictionaryUtil.FindOrNull(InfrastructureManager.UTIL_LOC_STRINGS_PIPES, _def.type);
            if (typename != null) {
                title = Loc.Get("ui.mode.delete", "name", Loc.Get(typename));
                body = Loc.Get("ui.mode.cost", "cost", Loc.Money(defaultcost));
            } else {
                title = string.Empty;
                body = string.Empty;
            }
            delete = true;
        }

        public override void OnHandlerActivated() {
            base.OnHandlerActivated();
            // The override is keyed by this mode instance, so deactivation clears only the
            // override this mode set.
            Game.ctx.sim.infra.display.SetPipeOverride(this, _def.type);
        }

        public override void OnHandlerDeactivated() {
            base.OnHandlerDeactivated();
            Game.ctx.sim.infra.display.ClearPipeOverride(this);
        }

        protected override Color GetCursorColor(bool enabled) {
            return enabled ? Color.red : Color.gray;
        }

        protected override void UpdateCursor() {
            base.UpdateCursor();
            _cursor.components.sprite.SetAnimation("delete", false);
        }

        protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos) {
            // The sprite moves to the world position of the grid cell rather than the raw
            // worldpos, so the cursor stays aligned to cells.
            _cursor.components.sprite.MoveAnimation(_grid.GridPosToWorldPos(gridpos));
        }

        protected override bool CanPaint() {
            return Game.ctx.sim.infra.CanRemovePipe(_def.type, _cursorpos);
        }

        protected override bool CanPay() {
            return Game.ctx.sim.player.CanSpend(defaultcost);
        }

        protected override void PayAndPaint() {
            Game.ctx.sim.infra.DoRemovePipe(_def.type, _cursorpos);
            PlayPaintSound(true);
        }

        protected override void OnFinish(bool successful) {
            base.OnFinish(successful);
            PlayPaintSound(false);
        }

        /// <summary>
        /// Start and end get fixed sounds. Anything in between picks a random bulldozer snap
        /// effect, so repeated removals vary.
        /// </summary>
        protected override UIEffectType GetPaintSound(bool start, bool end) {
            return start ? UIEffectType.BulldozerStart :
                end ? UIEffectType.BulldozerEnd :
                _rng.PickElement(UIEffects.BULLDOZER_SNAP);
        }
    }
}
