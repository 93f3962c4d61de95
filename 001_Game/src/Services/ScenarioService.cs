/*
 * Loads the scenario definitions from streaming assets at Initialize, deserializes them, and then
 * calls Send so that waiting receivers learn loading has finished. A scenario starts either fresh,
 * from a new-game config built from its definition, or from a parsed file pushed as a load screen.
 * The private session type records which start was used, and screen session events move it through
 * its lifecycle. When the context managers finish initializing, a start from file overrides
 * starting money and economy with the definition's values. Medal progress is read and written
 * through the player save data, and every change is saved at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MideTra.Services;
using Game.Screens;
using Game.Services.Screens;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Quests;
using Game.Systems;
using Game.Systems.Requirements;
using Game.Util;
using UnityEngine;

namespace Game.Services
{
    /// <summary>
    /// Holds every scenario definition plus an optional display order. Find does a linear search
    /// and returns the first scenario with a matching id, or null; scenarios must already be
    /// deserialized.
    /// </summary>
    public class ScenarioSettings
    {
        public List<ScenarioDefinition> scenarios;
        /// <summary>
        /// Ids listed here decide where their scenarios appear in MakeSortedScenarioList; unlisted
        /// scenarios follow them.
        /// </summary>
        public List<string> displayorder = new List<string>();
        
        public ScenarioDefinition Find(string id)
        {
            for (int i = 0, c = scenarios.Count; i < c; i++)
            {
                if (scenarios[i].id == id)
                    return scenarios[i];
            }
            return null;
        }
    }
    
    public class ScenarioDefinition
    {
        public string id;
        public string locname;
        public string locdesc;
        public string buildingname;
        public int rngseed;
        public string filename;
        public BoardSettings board;
        public StartupSettings starting;
        public QuestSettings quests;
        public TagList tags = new TagList();
        public GameStateRequirements reqs;
        public List<MedalDefinition> medals;
    }
    
    /// <summary>
    /// Level constants rank medals from bronze (0) to gold (2); GetMedalDefinition(scenario, level)
    /// looks a medal up by this level.
    /// </summary>
    public class MedalDefinition
    {
        public const int LEVEL_BRONZE = 0;
        public const int LEVEL_SILVER = 1;
        public const int LEVEL_GOLD = 2;
        
        public string id;
        public int level;
        public string locname;
        public string locdesc;
        public List<BaseGoal> goals = new List<BaseGoal>();
    }
        
    public class ScenarioService : AbstractSender, IAsyncService, IService
    {
        /// <summary>
        /// Unknown means no scenario session is active; the other values say how the current
        /// scenario session began.
        /// </summary>
        public enum Type { Unknown, StartedFromScratch, StartedFromFile, ContinuedFromFile }
        
        private ScenarioSettings _settings;
        private Type _type;
        
        public ScenarioSettings settings { get { return _settings; } }
        
        public Type sessionType { get { return _type; } }
        
        public void Initialize()
        {
            _type = Type.Unknown;
            
            // The subscription drives the session type through the session lifecycle, and Release
            // removes it again.
            Game.serv.screens.OnSessionEvent.Add(OnSessionChanged);

            // Loading is asynchronous: _settings stays null until OnLoadedDefinitions runs, so
            // settings-based queries made before then would throw.
            SteamingAssetsUtil.LoadAndParseSION("Scenarios/ScenarioDefinitions", OnLoadedDefinitions);
        }

        public void Release()
        {
            Game.serv.screens.OnSessionEvent.Remove(OnSessionChanged);
            
            _settings = null;
            _type = Type.Unknown;
        }
        
        private void OnLoadedDefinitions(Hashtable data)
        {
            // Receivers are notified only after _settings is assigned, so they can query
            // definitions at once.
            _settings = Game.serv.serializer.Deserialize<ScenarioSettings>(data);
            Done();
        }

        private void Done()
        {
            Send();
        }

        /// <summary>
        /// Worked example: with displayorder [b, a] and scenarios [a, b, c], a gets key 1, b gets
        /// key 0, and unlisted c gets 2 + 2 = 4, so the order is b, a, c. Two scenarios that share
        /// a listed id would get the same key, and SortedDictionary.Add throws on a duplicate key.
        /// </summary>
        public IEnumerable<ScenarioDefinition> MakeSortedScenarioList()
        {
            // build a sorted list
            var temporder = new SortedDictionary<int, ScenarioDefinition>();
            var displayorder = _settings.displayorder;
            for (int i = 0, c = _settings.scenarios.Count; i < c; i++)
            {
                // every settings.scenario should show up once in the displayorder list
                var entry = _settings.scenarios[i];
                var idx = displayorder.IndexOf(entry.id);
                // if we didn't find it, sort unsorted entries by their location in the file
                int sortkey = idx < 0 ? displayorder.Count + i : idx;
                 
                temporder.Add(sortkey, entry);
            }
            
            // The Select is lazy, so the sequence is produced from temporder each time it is
            // enumerated.
            return temporder.Select(pair => pair.Value);
        }

        public string GetCurrentScenarioIdOrNull()
        {
            // While the type is Unknown this returns null, which makes every current-scenario
            // lookup below return null or false.
            return _type != Type.Unknown ? Game.ctx.scenario.scenarioid : null;
        }
        
        public ScenarioDefinition GetCurrentScenarioDefinition()
        {
            return GetScenarioDefinition(GetCurrentScenarioIdOrNull());
        }

        public QuestSettings GetCurrentScenarioQuestSettings()
        {
            var def = GetCurrentScenarioDefinition();
            return def != null ? def.quests : null;
        }

        public List<MedalDefinition> GetCurrentScenarioMedalDefinitions()
        {
            return GetMedalDefinitions(GetCurrentScenarioIdOrNull());
        }

        public bool CurrentScenarioHasMedals()
        {
            // A scenario whose medals list is present but empty still counts as having medals;
            // only a null list does not.
            return GetCurrentScenarioMedalDefinitions() != null;
        }
        
        public bool DoesCurrentScenarioMatchTags(TagList tags)
        {
            var def = GetCurrentScenarioDefinition();
            // True when the two tag lists share at least one tag; any null along the way gives
            // false.
            return def != null && def.tags != null && tags != null && def.tags.ContainsAtLeastOneOf(tags);
        }
        
        public ScenarioDefinition GetScenarioDefinition(string scenarioid)
        {
            return (scenarioid != null) ? _settings.Find(scenarioid) : null;
        }
        
        public List<MedalDefinition> GetMedalDefinitions(string scenarioid)
        {
            var def = GetScenarioDefinition(scenarioid);
            return def != null ? def.medals : null;
        }
        
        public void StartScenarioFromScratch(string id)
        {
            var def = _settings.Find(id);
            if (def == null)
            {
                Logger.Warning("Invalid scenario id: " + id);
                return;
            }

            // A negative seed wraps in the uint cast; for example, -1 becomes 4294967295.
            var config = ScenarioConfig.MakeForNewGame(
                    Loc.Get(def.buildingname),
                    Game.serv.serializer.Clone(def.starting),
                    Game.serv.serializer.Clone(def.board),
                    (uint)def.rngseed,
                    def.id
                );
            // The type is set before the screen is pushed, so the later
            // ContextManagersInitStarting event finds it set and does not relabel the session as
            // ContinuedFromFile.
            _type = Type.StartedFromScratch;
            Game.serv.screens.Push(new GSStartSession(config));
        }

        public void StartScenarioFromFile(string id)
        {
            var def = _settings.Find(id);
            if (def != null)
            {
                LoadScenario(def);
            }
            else
            {
                Logger.Warning("Invalid scenario id: " + id);
            }
        }
        
        private void LoadScenario(ScenarioDefinition def)
        {
            // Only this path refuses to start while a session type is set;
            // StartScenarioFromScratch and LoadDemoScenario do not check it.
            if (_type != Type.Unknown)
            {
                Logger.Warning("Tried to start an already running scenario");
                return;
            }
            SteamingAssetsUtil.LoadAndParseSION(def.filename, OnFileLoaded);
        }

        public void LoadDemoScenario(string subpath)
        {
            // No definition lookup happens here; the scenario id inside the loaded file decides
            // which definition applies later.
            SteamingAssetsUtil.LoadAndParseSION(subpath, OnFileLoaded);
        }
        
        private void OnFileLoaded(Hashtable data)
        {
            // The file must contain a "scenario" table with a string "scenarioid"; otherwise a
            // warning is logged, nothing is pushed, and the type stays unchanged.
            var scenariodata = data["scenario"] as Hashtable;
            if (scenariodata == null || !scenariodata.ContainsKey("scenarioid") || !(scenariodata["scenarioid"] is string))
            {
                Logger.Warning("You don't have a scenario id in this save file.");
                return;
            }

            // This is set before the push, for the same ordering reason as in
            // StartScenarioFromScratch.
            _type = Type.StartedFromFile;
            Game.serv.screens.Push(new GSLoadGame(data));
        }
        
        private void OnSessionChanged(GameScreenService.SessionEvent evt)
        {
            switch (evt)
            {
                // The events arrive in the order InitStarting, InitCompleted, ReleaseCompleted for
                // each session.
                case GameScreenService.SessionEvent.ContextManagersInitStarting:
                    // if we get this event and we are not LoadFromScratch, 
                    // we know that we are LoadFromSave
                    if (_type == Type.Unknown && Game.ctx.scenario != null && Game.ctx.scenario.scenarioid != null)
                    {
                        _type = Type.ContinuedFromFile;
                    }    
                    break;
                
                case GameScreenService.SessionEvent.ContextManagersInitCompleted:
                    // Sessions without a scenario stay Unknown and get no scenario setup.
                    if (_type != Type.Unknown)
                    {
                        OnScenarioGameStartedOrLoaded(_type);
                    }
                    break;
                    
                case GameScreenService.SessionEvent.ContextManagersReleaseCompleted:
                    // Resetting here lets the next scenario start, since LoadScenario rejects a
                    // set type.
                    _type = Type.Unknown;
                    break;
            }
        }
        
        private void OnScenarioGameStartedOrLoaded(Type type)
        {
            var def = GetCurrentScenarioDefinition();
            if (def == null)
            {
                Logger.Error("Failed to load scenario definition for " + GetCurrentScenarioIdOrNull());
                return;
            }
            
            // only override the initial settings from Game.ctx if loading from file
            if (type == Type.StartedFromFile)
            {
                Game.ctx.sim.player.InitializeMoneyAtStartup(def.starting.startingMoney);
                Game.ctx.sim.economy.InitializeEconomy(def.starting.startingEconomy);
            }
        }
        
        public void SetGlobalMedalAchieved(MedalDefinition medaldef)
        {
            // Medals are keyed by medal id; the stored value is never read back, and presence
            // alone means achieved.
            Game.serv.saveload.player.progress.medals[medaldef.id] = true;
            Game.serv.saveload.player.SaveProgress();
        }

        public bool GetGlobalMedalAchieved(MedalDefinition medaldef)
        {
            return GetGlobalMedalAchieved(medaldef.id);
        }        
        
        public bool GetGlobalMedalAchieved(string medalid)
        {
            return Game.serv.saveload.player.progress.medals.ContainsKey(medalid);
        }

        public void ClearAllGlobalMedalAchieved()
        {
            Game.serv.saveload.player.progress.medals.Clear(); 
            Game.serv.saveload.player.SaveProgress();
        }  
        
        public MedalDefinition GetMedalDefinition(string scenario, int level)
        {
            var defs = GetMedalDefinitions(scenario);
            // If several medals share a level, the first in list order is returned; an unknown
            // scenario gives null.
            return (defs != null) ? defs.FirstOrDefault(cond => cond.level == level) : null;
        }

        public MedalDefinition GetMedalDefinition(string scenario, string medalid)
        {
            var defs = GetMedalDefinitions(scenario);
            return (defs != null) ? defs.FirstOrDefault(cond => cond.id == medalid) : null;
        }
    }
}
