/*
 * Data classes for the economy: loans, move-in tables, services, consultants and ratings, with
 * most numbers held as GameStateModifierConfig. Loans gate their visibility and availability on
 * separate requirement sets, and each treats a missing set as satisfied. Ratings are found by a
 * linear search on id. The list fields start empty, so loops over them work even when a section
 * has no entries.
 */
using System.Collections.Generic;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Systems;
using Game.Systems.Requirements;
using Game.Systems.Values;
using UnityEngine;

namespace Game.Services.Settings
{
    /// <summary>
    /// Describes a loan offer: amount, duration and payment, plus the requirements that control
    /// whether it shows and whether it can be taken.
    /// </summary>
    public class LoanDefinition
    {
        /// <summary>
        /// Since the id is the locname, two loans with the same locname cannot be told apart by id.
        /// </summary>
        public string id
        {
            get { return locname; } // using locname as the an identifier as it's required
        }
        
        public string locname;
        public string locmouseover;
        public GameStateModifierConfig loanamt;
        public GameStateModifierConfig days;
        public GameStateModifierConfig paymentamt;
        public GameStateRequirements reqs;
        public GameStateRequirements visreqs;
        public int imageindex;
        
        public bool IsVisible()
        {
            // Visibility and runnability are checked separately, so a loan can be shown while its
            // own reqs still block it.
            return visreqs == null || visreqs.AllSatisfied();
        }
        
        public bool IsRunnable()
        {
            return reqs == null || reqs.AllSatisfied();
        }
    }
    
    public class EconomySettings
    {
        public float startingHour;
        public GameStateModifierConfig renovatetilecost = new GameStateModifierConfig();
        public GameStateModifierConfig econMaxChangePerDay = new GameStateModifierConfig();
        public GameStateModifierConfig econCheckDelayDays = new GameStateModifierConfig();
        public GameStateModifierConfig maxactiveloans = new GameStateModifierConfig();
        
        public List<LoanDefinition> loans = new List<LoanDefinition>();        
        public List<MoveInsDefinition> moveins = new List<MoveInsDefinition>();
        public List<ServicesDefinition> services = new List<ServicesDefinition>();
        public List<ConsultantDefinition> consultants = new List<ConsultantDefinition>();
        public List<RatingsDefinition> ratings = new List<RatingsDefinition>();
        
        public RatingsDefinition FindRatingOrNull(string id)
        {
            // Returns the first rating whose id matches, or null; a null id matches only a rating
            // whose id is also null.
            for (int i = 0, c = ratings.Count; i < c; i++)
            {
                if (ratings[i].id == id)
                    return ratings[i];
            }
            return null;
        }
    }

    public class MoveInsDefinition 
    {
        /// <summary>
        /// Optional settings attached to a move-in definition: an id, a title and tags.
        /// </summary>
        public class InstantSettings
        {
            public string id;
            public string title;
            public TagList tags;
        }
        
        public string id;
        public EmptySpaceType type;
        public GridPos size;
        public GameStateModifierConfig waithours;
        public GameStateModifierConfig dailyaddprobability;
        public InstantSettings instant;
        public List<MoveInsEntry> entries;
        /// <summary>
        /// These configs give the lower and upper bounds on how many results a move-in produces.
        /// </summary>
        public GameStateModifierConfig minresults;
        public GameStateModifierConfig maxresults;
    }
    
    public class MoveInsEntry
    {
        public string id;
        public string locname;
        public TagList tags;
        public GameStateModifierConfig cost;
        public GameStateRequirements reqs;
    }

    public class ServicesDefinitionDetail
    {
        public string template;
        public string locname;
        /// <summary>
        /// Reqs starts as an empty set rather than null.
        /// </summary>
        public GameStateRequirements reqs = new GameStateRequirements();
    }
    
    public class ServicesDefinition
    {
        public ServiceType servicetype;
        public string locname;
        public List<ServicesDefinitionDetail> entries;
    }

    public class ConsultantDefinition
    {
        public string id;
        public string locname;
        public string locdesc;
        public string locoffice;
        public string template;
        public string templatehint;
        public GameStateRequirements reqs = new GameStateRequirements();
        public List<ConsultantUpgradeDefinition> upgrades = new List<ConsultantUpgradeDefinition>();
    }
    
    public class ConsultantUpgradeDefinition
    {
        public string id;
        public string locname;
        public string locdesc;
        public string mouseover;
        public string action;
        public GameStateRequirements reqs = new GameStateRequirements();
        public GameStateModifierConfig cashcost = new GameStateModifierConfig();
    }
    
    public class RatingsDefinition
    {
        public string id;
        public string reqkey;
        public TagList tags = new TagList();
    }
}
