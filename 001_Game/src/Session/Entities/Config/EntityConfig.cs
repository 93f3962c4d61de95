/*
 * Configuration enums for closets, empty spaces and scoring, and records for token grants and
 * visitor requests.
 */
using Game.Entities.Config;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Sim;
using Game.Services.Filesystem;
using Game.Systems.Requirements;
using Game.Util;
using UnityEngine;

namespace Game.Session.Entities.Config {
    public enum ClosetType
    {
        Unknown, Closet, Meter
    }

    public enum EmptySpaceType
    {
        None, Office, Residential, Restaurant, Retail
    }

    public enum ScoringType
    {
        Service, Restaurant, Retail
    }

    /// <summary>
    /// One token grant: value tokens of the given type at hourofday with the given probability;
    /// peradult marks a grant made per adult.
    /// </summary>
    public struct SingleTokenGrant
    {
        public TokenType type;
        public int value;
        public int hourofday;
        public float probability;
        public bool peradult;
    }

    /// <summary>
    /// Requests visitors of a template, with a probability and a daily interval, and hourlycount
    /// for each hour.
    /// </summary>
    public struct VisitorRequestConfig
    {
        public string template;
        public float probability;
        public DailyInterval time;
        public int hourlycount;
    }
}
