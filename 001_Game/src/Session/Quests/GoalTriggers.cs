/*
 * Defines goal kinds that measure the live game state: units with given tags, floors above or
 * below ground, floor tiles, cash on hand, and one token type. Each goal subscribes to its event
 * source in OnAdded and reports the current value at once with the startup flag set. Every later
 * recount goes to RegisterProgress with the flag cleared. OnRemoved detaches the same handlers.
 */
using System.Collections.Generic;
using MideTra.Serializer;
using Game.Session.Sim;
using Game.Services;
using Game.Systems;
using Game.Systems.Events;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using UnityEngine;

namespace Game.Session.Quests {
    public class GoalCountUnits : BaseGoal {
        public TagList tags;

        public GoalCountUnits() { }

        public override void OnAdded() {
            Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, this.OnEntityAdded);
            Game.ctx.events.AddListener(GameEventType.EntityConstructionFinish, this.OnEntityAdded);
            Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, this.OnEntityRemoved);

            this.RecountUnits(true);
        }

        public override void OnRemoved() {
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, this.OnEntityAdded);
            Game.ctx.events.RemoveListener(GameEventType.EntityConstructionFinish, this.OnEntityAdded);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, this.OnEntityRemoved);
        }

        private void OnEntityAdded(GameEvent gev) {
            var ent = Game.ctx.entityman.Find(gev.eid);
            if (ent != null)
                this.ProcessChange(ent.config);
        }

        private void OnEntityRemoved(GameEvent gev) {
            // After destruction the entity can no longer be found, so the event context is read as
            // a template name. Events without one are ignored.
            if (gev.context == null)
                return;

            var template = Game.ctx.entityman.FindTemplate(gev.context);
            if (template != null) {
                this.ProcessChange(template);
            }
        }

        /// <summary>
        /// Scratch space shared by all instances. It is a set so that a unit found under several
        /// tags counts once.
        /// </summary>
        static HashSet<Entity> s_ents = new HashSet<Entity>(); 
        
        private void ProcessChange(EntityTemplate config) {
            if (config.unit != null) {
                var unit_tags = config.unit.tags;
                if (unit_tags != null) {
                    // Only changes to units sharing a tag with this goal trigger a recount.
                    if (tags.ContainsAtLeastOneOf(unit_tags)) {
                        RecountUnits(false);
                    }
                }
            }
        }

        private void RecountUnits(bool startup) {
            s_ents.Clear();
            foreach (var tag in this.tags) {
                var cache = Game.ctx.entityman.GetCachedUnitsByTagUnsafe(tag);
                if (cache != null) {
                    foreach (var ent in cache) {
                        // Counts enabled entities with a placement component that no longer needs
                        // building, so sites under construction count only after
                        // EntityConstructionFinish. For example, with tags shop and food, one unit
                        // tagged both plus one tagged shop gives 2.
                        if (ent.enabled && ent.components.placement != null && ent.components.placement.NeedsToBeBuilt()==false) {
                            s_ents.Add(ent);
                        }
                    }
                }
            }
            var units = s_ents.Count;
            // Cleared again so the static set keeps no entity references between calls.
            s_ents.Clear();

            this.RegisterProgress(units, startup);
        }
    }

    public class GoalCountFloors : BaseGoal {
        public bool aboveground = true;
        public GoalCountFloors() { }

        public override void OnAdded() {
            Game.ctx.board.space.onBuildingStatsChanged.Add(OnBuildingChanged);

            this.RecountUnits(true);
        }

        public override void OnRemoved() {
            Game.ctx.board.space.onBuildingStatsChanged.Remove(OnBuildingChanged);
        }

        private void OnBuildingChanged() {
            this.RecountUnits(false);
        }

        private void RecountUnits(bool startup) {
            var building = Game.ctx.board.space.stats;
            // Below ground the floor number is negated, so a minFloor of -3 reports 3.
            var floors = aboveground ? building.maxFloor : -building.minFloor;
            this.RegisterProgress(floors, startup);
        }
    }

    public class GoalCountFloorTiles : BaseGoal {
        public GoalCountFloorTiles() { }

        public override void OnAdded() {
            Game.ctx.board.space.onBuildingStatsChanged.Add(OnBuildingChanged);

            this.RecountUnits(true);
        }

        public override void OnRemoved() {
            Game.ctx.board.space.onBuildingStatsChanged.Remove(OnBuildingChanged);
        }

        private void OnBuildingChanged() {
            this.RecountUnits(false);
        }

        private void RecountUnits(bool startup) {
            var floors = Game.ctx.board.space.stats.floorTiles;
            this.RegisterProgress(floors, startup);
        }
    }

    public class GoalHaveCash : BaseGoal {
        public GoalHaveCash() { }

        public override void OnAdded() {
            Game.ctx.sim.player.OnCashChange.Add(this.OnCashChange);
            // Cash is cast to int for progress, here and in OnCashChange.
            RegisterProgress((int)Game.ctx.sim.player.cash, true);
        }

        public override void OnRemoved() {
            Game.ctx.sim.player.OnCashChange.Remove(this.OnCashChange);
        }

        private void OnCashChange(Money previous, Money current) {
            RegisterProgress((int)current, false);
        }
    }

    public class GoalHaveTokens : BaseGoal {
        public TokenType token;

        public GoalHaveTokens() { }

        public override void OnAdded() {
            Game.ctx.sim.player.OnTokenChange.Add(OnTokenChange);
            this.Recount(true);
        }

        public override void OnRemoved() {
            Game.ctx.sim.player.OnTokenChange.Remove(OnTokenChange);
        }

        private void OnTokenChange(TokenType type, int previous, int current) {
            // Events for other token types are ignored, and the count is read fresh from the
            // player rather than taken from current.
            if (type == this.token) {
                this.Recount(false);
            }
        }

        private void Recount(bool startup) {
            var count = Game.ctx.sim.player.GetTokens(this.token);
            this.RegisterProgress(count, startup);
        }
    }
}
