/*
 * Buys an entity tied to one utility type and shows that utility's pipe overlay while the mode is
 * active. On top of BuyEntityInputMode it only registers and clears the display override under
 * this instance, and brings a newly created cursor's closet to the front when it has one.
 */
using Game.Session.Entities.Config;
using Game.Session.Board;

namespace Game.Session.Input {
    public class BuyUtilityEntityInputMode : BuyEntityInputMode {
        private RangeType _utility;

        public BuyUtilityEntityInputMode(string templateName, RangeType utility, System.Action<bool> finishcallback = null) : base(templateName, finishcallback) {
            _utility = utility;
        }

        public BuyUtilityEntityInputMode(EntityTemplate template, RangeType utility, System.Action<bool> finishcallback = null) : base(template, finishcallback) {
            _utility = utility;
        }

        #region implement BaseInputMode

        public override void OnHandlerActivated() {
            base.OnHandlerActivated();
            // The override is keyed by this instance and is cleared in OnHandlerDeactivated with
            // the same key.
            Game.ctx.sim.infra.display.SetPipeOverride(this, new RangeType[] { _utility });
        }

        public override void OnHandlerDeactivated() {
            base.OnHandlerDeactivated();
            Game.ctx.sim.infra.display.ClearPipeOverride(this);
        }

        #endregion

        protected override void CreateCursor() {
            base.CreateCursor();
            // Not every template has a closet component, so the call is skipped when it is
            // missing.
            if (_cursor.components.closet != null) {
                _cursor.components.closet.PushToFront(true);
            }
        }
    }
}
