/*
 * Data holders for starting a new game: NewGameDefinitions pairs a list of boards with a list of
 * startup scenarios, each with name and description keys, starting money and economy, a default
 * flag and a difficulty.
 */
using System.Collections.Generic;
using Game.Util;

namespace Game.Services.Settings
{
    public class StartupSettings
    {
        public string locname;
        public string locdesc;
        
        public int startingMoney;
        public float startingEconomy;
        public bool defaultChoice;
        public Difficulty difficulty = Difficulty.Standard;
    
        public enum Difficulty
        {
            Easy = 200, Standard = 100, Harder = 75, Hard = 50
        }
    }
    
    public class NewGameDefinitions
    {
        public List<BoardDefinition> boards;
        public List<StartupSettings> startup;
    }
}
