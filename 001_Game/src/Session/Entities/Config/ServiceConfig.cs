/*
 * Configures a service entity and maps it to ServiceComponent: its scoring type, category, seat
 * and line capacities, service hours and revenue. Revenue is a random range with an optional list
 * of modifiers.
 */
using System;
using Game.AI;
using Game.Session.Entities.Components;
using Game.Session.Sim;
using Game.Systems.Values;
using MideTra.Math;

namespace Game.Session.Entities.Config
{
    public class ServiceRevs : RandomRange {
        public SmartValueList mods;

        public ServiceRevs()
        {
        }

        /// <summary>
        /// Draws a value from this range using the given random source. If mods is set, it applies
        /// the modifiers for entity e before converting the result to Money.
        /// </summary>
        public Money Generate(IRandom rng, Entity e)
        {
            var revs = rng.Generate(this);
            var mod = mods == null ? revs : mods.Apply(revs, e);
            return (Money)mod;
        }
    }

    public class ServiceConfig : BaseConfig {
        public ScoringType servicetype;
        public ServiceRevs servicerevs;
        public string servicecat;
        public int seatcapacity = 5;
        public int linecapacity = 5;
        public float servicehours = 1f;
        public ServiceConfig()
        {
        }

        public override System.Type GetComponentType()
        {
            return typeof(ServiceComponent);
        }
    }
}
