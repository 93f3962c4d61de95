/*
 * Configures peeps and maps them to PeepComponent: their schedule, goals, support task types,
 * favourite-vote weights and a child flag. Shared happiness thresholds sit beside it.
 */
using System;
using System.Collections.Generic;
using Game.AI;
using Game.Session.Entities.Components;
using Game.Session.Sim;

namespace Game.Session.Entities.Config
{
    public static class PeepConstants
    {
        /// <summary>
        /// Thresholds in increasing order: bad at -0.5, ok at -0.1 and good at 0.5.
        /// </summary>
        public static readonly float HappinessBad = -0.5f;
        public static readonly float HappinessOk = -0.1f;
        public static readonly float HappinessGood = 0.5f;
    }

    /// <summary>
    /// Every vote weight and the age in days default to 1.
    /// </summary>
    public class PeepFavConfig {
        public float favvotes = 1f;
        public float newvotes = 1f;
        public float defaultvotes = 1f;
        public float newageindays = 1f;
    }

    public class PeepConfig : BaseConfig {
        public string schedule;
        public List<string> goals = new List<string>();
        public List<SupportTaskType> tasktypes;
        public PeepFavConfig favs;
        public bool child;

        public PeepConfig()
        {
        }

        public override System.Type GetComponentType()
        {
            return typeof(PeepComponent);
        }
    }
}
