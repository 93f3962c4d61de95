/*
 * With probability prob, either tries to add the current point of interest as a favorite for
 * taskname or removes that specific favorite. The action finishes with success either way.
 */
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using MideTra.AI;
using UnityEngine;

namespace Game.AI.Actions {
    public class ActionUpdateFavorites : GameAction {
        public enum Order { TrySet, Reset }
        public Order action;

        public float prob = 1f;

        public override GameAction Clone() {
            var clone = new ActionUpdateFavorites();
            clone.action = action;
            clone.prob = prob;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();

            // A single draw from the agent's rng decides. For example, with prob 0.25 a draw of
            // 0.4 skips the change, while the default prob of 1 lets through every draw below 1.
            float rng = agent.data.ident.rng.GenerateFloat();
            if (rng < prob) {
                switch (action) {
                    case Order.TrySet:
                        TrySet();
                        break;
                    case Order.Reset:
                        Reset();
                        break;
                }        
            }
            Stop(true);            
        }
        
        private void Reset() {
            int poi = gamescript.ctx.poi;
            agent.components.peep.TryRemoveSpecificFavorite(taskname, poi);
        }
        
        private void TrySet() {
            int poi = gamescript.ctx.poi;
            // A poi of 0 means none is set, so no lookup is made; targets without unit config are
            // ignored.
            Entity target = poi == 0 ? null : Game.ctx.entityman.Find(poi);

            if(target == null || target.config.unit == null) {
                return;
            }
            
            agent.components.peep.TryAddAsFavoriteIfAppropriate(taskname, target);
        }
    }
}
