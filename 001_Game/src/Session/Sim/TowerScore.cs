using Game.Session.Board;
using System.Collections.Generic;
using UnityEngine;
using Game.Systems.Events;
using Game.Components;
using Game.Session.Entities;
using Game.Session.Assets;
using Game.Entities.Config;
using Game.Util;

namespace Game.Session.Sim 
{

    public class TowerScore
    {
        // a dictionary of all the scores by name:score
        public Dictionary<string, float> scores = new Dictionary<string, float>();

        public TowerScore()
        {
        }

        /** get the score for the specified object, or 0 if it doesn't exist. */
        public float GetScore(string name)
        {
            return global::Game.Util.DictionaryUtil.FindOrDefault<string, float>(scores, name, 0f);
        }
    }




    public class LoadingDockAllocation
    {
        public int totalBays = 0;
        public int totalClaimed = 0;
        public int totalFailed = 0;

        /// <summary>
        /// This is false when there are no bays; claims beyond the total also count as none
        /// available.
        /// </summary>
        public bool areBaysAvailable {get { return totalClaimed < totalBays; } }

        public void Reset()
        {
            totalBays = totalClaimed = totalFailed = 0;
        }
    }
}
