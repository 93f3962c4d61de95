/*
 * Places one entity built from a template, charging its unit build cost, and then either offers
 * another cursor of the same template or returns to the default mode. A valid placement charges
 * the player, plays effects, inserts the cursor entity into the grid and starts its construction.
 * It then announces the new entity and gives up the cursor reference. Failed placements collect
 * the cost and grid reasons into one mouseover message. An optional callback reports how the mode
 * finished.
 */
using Assets.Code.Music;
using Game.Services;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Systems.Events;
using System;
using Game.UI.Session;
using MideTra.Utils;

namespace Game.Session.Input {
    public class BuyEntityInputMode : AbstractPaintInputMode {

		/// <summary>
		/// Called from OnFinish with the success flag; may be null.
		/// </summary>
		protected Action<bool> _finishCallback;

        public BuyEntityInputMode(string templateName, Action<bool> finishCallback = null) {
            var template = Game.ctx.entityman.FindTemplate(templateName);
            Init(template, finishCallback);
        }

        public BuyEntityInputMode(EntityTemplate template, Action<bool> finishCallback = null) {
            Init(template, finishCallback);
        }

        private void Init(EntityTemplate template, Action<bool> finishCallback)
        {
            _cursortemplate = template;
            _finishCallback = finishCallback;
        }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            string objName = Loc.Get(_cursortemplate.unit.locname);
            // The cost is read from the live cursor entity, so it reflects that entity's own unit
            // component.
            var cost = _cursor.components.unit.GetBuildCost();
            title = Loc.Get("ui.mode.place", "name", objName);
            body = Loc.Get("ui.mode.cost", "cost", Loc.Money(cost));
            delete = false;
        }

        public override void OnHandlerActivated() {
            base.OnHandlerActivated();
        }

        public override void OnHandlerDeactivated() {
            base.OnHandlerDeactivated();
        }

		protected override void OnFinish(bool successful) {
			base.OnFinish(successful);
			if (_finishCallback != null) {
				_finishCallback(successful);
			}
		}

        protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos) {
            _cursor.components.sprite.MoveAnimation(_grid.GridPosToWorldPos(gridpos));
        }

        protected override bool CanPaint() {
            // The allowplacementanywhere cheat skips all grid checks, though not the payment check
            // in CanPay.
            if (Game.serv.globals.settings.cheats.allowplacementanywhere) {
                return true;
            }
            return _grid.CanInsertIntoFootprint(_cursorpos, _cursor.config, _cursor.config.placement.reqs) == GridCell.GridAddResult.Success;
        }

        protected Money GetBuyCost() {
            return _cursor.components.unit.GetBuildCost();
        }

        protected override bool CanPay() {
            return Game.ctx.sim.player.CanSpend(GetBuyCost());
        }

        protected override void PayAndPaint() {
            // Read before _cursor is cleared below, because the decision comes after the placed
            // entity has been handed off.
            bool multiplace = _cursor.config.placement.multiplace;

            Game.ctx.sim.player.DoAdd(GetBuyCost(), Reason.BuildCost, _cursor);
            PlayPaintSound(true);

            VfxUtil.MaybeSpawnBuildFx(_cursor.config, _cursorpos);

            // Placement must happen before the event, so listeners see the entity already inserted
            // and enabled.
            NotifyEntityComponentsOnPlacement();

            Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, _cursor.id, _cursorpos);
            // The cursor entity now lives on the board, so the reference is dropped; a multiplace
            // template gets a fresh cursor, otherwise the default mode takes over.
            _cursor = null;

            if (multiplace) {
                CreateCursor();
            } else {
                DefaultInputMode.Start();
            }
        }

        protected override UIEffectType GetPaintSound(bool start, bool end) {
            // The end of an action plays Purchase; otherwise a nonzero cost plays
            // ConstructionStart and a free item plays ConstructionSnap1.
            return !end ? (((int)GetBuyCost() != 0) ? UIEffectType.ConstructionStart : UIEffectType.ConstructionSnap1) : UIEffectType.Purchase;
        }

        protected virtual void NotifyEntityComponentsOnPlacement()
        {
            PlacementComponent placement = _cursor.components.placement;
            placement.Insert(_cursorpos);
            _cursor.enabled = true;
            // The entity is enabled before construction starts, and the build is instant whenever
            // the placement component says it needs to be.
            placement.StartBuilding(placement.NeedsBuiltInstantly());
        }

        protected override void OnFailedPaint(bool dragging) {
            // The builder is pooled and must not be touched after ProduceValueAndFree returns it.
            var sb = StringBuilderPool.Instance.Allocate();
            PlayPaintSound(false);

            if (!CanPay()) {
                Money cost = _cursor.components.unit.GetBuildCost();
                sb.AppendLine(Loc.Get("ui.mohint.cost"));
                sb.AppendLine(Loc.Get("ui.iconcostline", "text", cost, "icon", Loc.Get("ui.icon.cross")));
            }

            // Success and any result not listed below add nothing, so the message may contain only
            // the cost lines or nothing at all.
            var result = _grid.CanInsertIntoFootprint(_cursorpos, _cursor.config, _cursor.config.placement.reqs);
            switch (result) {
                case GridCell.GridAddResult.FailAnyFloorNeeded:
                    sb.AppendLine(Loc.Get("ui.mohint.floorneeded"));
                    break;

                case GridCell.GridAddResult.FailFinishedFloorNeeded:
                    sb.AppendLine(Loc.Get("ui.mohint.floorfinished"));
                    break;

                case GridCell.GridAddResult.FailUnitExists:
                    sb.AppendLine(Loc.Get("ui.mohint.unitexists"));
                    break;

                case GridCell.GridAddResult.FailRequirements:
                    FeedbackUtil.AppendRequirementsFeedback(sb, _cursor.config.placement.reqs, _cursor.config, _cursorpos, true);
                    break;
            }
            var desc = StringBuilderPool.Instance.ProduceValueAndFree(sb);
            // An empty message, with cost affordable and no listed grid failure, shows no
            // mouseover.
            if (desc.Length > 0) {
                TryShowMouseover(desc);
            }
        }
    }
}
