/*
 * Grants player tokens from a building on a schedule and through random buzz. Each Update asks the
 * clock whether an hour changed, using a per-entity offset derived from the id when the entity is
 * added. On such an hour, every configured grant whose hour of day matches the current hour rolls
 * against its probability. A matching grant then pays its value times a multiplier based on
 * residents. Buzz is triggered from outside through MaybeGenerateBuzz, which rolls with the
 * visitor's own random generator.
 */
using System;
using System.Collections.Generic;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;
using Game.Session.Sim;

namespace Game.Session.Entities.Components
{
    public class TokenGrantComponent : BaseComponent
    {
        private float _updateOffset;

        public TokenGrantConfig config { get { return _baseConfig as TokenGrantConfig; } }

        public override void OnAfterEntityAdded(bool loaded)
        {
            base.OnAfterEntityAdded(loaded);

            _updateOffset = entity.components.ident.ConvertIdToHashFloat(121);
        }

        public void Update()
        {
            // The offset is set in OnAfterEntityAdded, so the hourly check expects that call to
            // have happened first.
            if (Game.ctx.clock.DidHourChangeOnLastFrame(_updateOffset))
            {
                DoHourlyUpdate();
            }
        }

        private void DoHourlyUpdate()
        {
            // has we existed for the last hour? apply scheduled token grants
            if (config.tokengrants != null)
            {
                AttemptTokenGrants();
            }
        }

        /// <summary>
        /// A happy roll adds one buzz and an unhappy roll removes one. Example: happybuzzprob 0.3
        /// with a roll of 0.2 grants +1. Unhappy buzz is skipped while the player has no buzz left,
        /// so the total does not drop below zero through this path.
        /// </summary>
        public void MaybeGenerateBuzz(Entity peep, bool happy)
        {
            float prob = (!happy) ? config.upsetbuzzprob : config.happybuzzprob;
            int amount = (!happy) ? -1 : 1;

            // confirm we can afford an upset buzz.
            bool proceed = (amount >= 0) || Game.ctx.sim.player.GetTokens(TokenType.Buzz) > 0;

            // let's generate a happy or sad buzz!
            if (proceed) {
                float rand = peep.data.ident.rng.GenerateFloat();
                if (rand < prob) {
                    Game.ctx.sim.player.IncrementTokens(TokenType.Buzz, amount, _entity);

                    // also track buzz generation
                    this.entity.data.service.today.buzz += amount;
                }
            }
        }

        private void AttemptTokenGrants()
        {
            // do we do this yet? condition that building is done.

            if (_entity.components.placement.NeedsToBeBuilt())
            {
                return;
            }

            // The hour is floored to an integer so it can match grant.hourofday exactly. Every
            // grant for that hour is processed, even when several share it.
            int hourofday = (int)Math.Floor(GameClock.FindHourOfDayF(Game.ctx.clock.elapsedSimSeconds));

            List<SingleTokenGrant> grants = config.tokengrants;
            for (int i = 0, count = grants.Count; i < count; ++i)
            {
                SingleTokenGrant grant = grants[i];

                if (grant.hourofday == hourofday)
                {
                    ProcessGrant(grant);
                }
            }
        }

        private void ProcessGrant(SingleTokenGrant grant)
        {
            float rand = _entity.data.ident.rng.GenerateFloat();

            if (rand < grant.probability) {
                int multiplier = GetCustomMultiplier(grant);
                int val = grant.value * multiplier;

                Game.ctx.sim.player.IncrementTokens(grant.type, val, _entity);
            }
        }

        /// <summary>
        /// Without a residence the multiplier stays 1. With a residence but no residents it is 0,
        /// which cancels the grant. With residents and peradult it equals the number of adults: 3
        /// adults and a value of 5 give 15.
        /// </summary>
        private int GetCustomMultiplier(SingleTokenGrant grant)
        {
            // by default the multiplier is 1
            int mult = 1;

#region Custom Token Multiplier Computations

            // potentially uses a multiplier based on number of residents.
            if (this._entity.components.residence != null) {
                ResidenceComponent homecomponent = _entity.components.residence;
                bool haveResidents = homecomponent.HasResidents;

                if (!haveResidents) {
                    mult = 0;
                }

                if (haveResidents && grant.peradult)
                {
                    mult = (_entity.data.residence.residents.CountAdults());
                }
            }

#endregion // token multiplier definitions

            return mult;
        }

    } // TokenGrantComponent
} // Game.Session.Entities.Components
