/*
 * Configures a closet entity and maps it to ClosetComponent. It holds which utilities the closet
 * provides and how much of each, stored as a list of pairs that all lookups search in order. It
 * also holds a closet type, where Meter is a special case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Session.Board;
using Game.Services;
using Game.Systems.Values;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config {
    // tracks how much of a utility is provided by an entity
    public class UtilityProvidedPair {
        public RangeType type;
        /// <summary>
        /// The amount is a modifier evaluated on demand, not a fixed number.
        /// </summary>
        public GameStateModifierConfig provides = new GameStateModifierConfig();
    }

    public class ClosetConfig : BaseConfig {
        public List<UtilityProvidedPair> provides;
        public ClosetType type;

        public SmartValueConfig opx = new SmartValueConfig();
        public ClosetConfig()
        {
        }

        public override Type GetComponentType()
        {
            return typeof(ClosetComponent);
        }

        /// <summary>
        /// Builds a new array on every read, one entry per pair and in list order, so a type listed
        /// twice appears twice. Select throws ArgumentNullException when provides is null.
        /// </summary>
        public RangeType[] providedUtilities
        {
            get
            {
                return provides.Select((utilityvaluepair) => {return utilityvaluepair.type;} )
                               .ToArray();
            }
        }
        
        public bool IsMeter()
        {
            return type == ClosetType.Meter;
        }

        /// <summary>
        /// A null list counts as providing nothing. Otherwise this returns true at the first pair
        /// whose type matches.
        /// </summary>
        public bool ProvidesUtilityOfType(RangeType type)
        {
            if (provides == null) {
                return false;
            }
            for (var i = 0; i < provides.Count; ++i) {
                if (provides[i].type == type) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Evaluates the first matching pair only. When no pair matches, it logs an error and
        /// returns 0. It expects provides to be non-null.
        /// </summary>
        public float UtilityAmountProvided(RangeType type) {
            foreach (var utilityvaluepair in provides) {
                if (utilityvaluepair.type == type) {
                    return utilityvaluepair.provides.Evaluate();
                }
            }
            Logger.Error("Could not get utility amount provided");
            return 0f;
        }
    }
}
