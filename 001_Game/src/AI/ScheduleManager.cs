/*
 * Turns a peep's schedule task names into runnable GameScript instances. CreateScriptsInto looks
 * each task up in the static s_gens table. The chosen generator checks the peep's state (location,
 * home, workplace, memories, visit target) and picks a named script definition. MakeScriptInstance
 * then copies that definition out of the schedule settings, with an optional point-of-interest id.
 * Restaurant tasks also score every cached unit entity by tags, favourite status, age and opening
 * hours, then pick one with the peep's own random generator. The scoring fills two static scratch
 * lists, which FindUsingFavorites empties again after each pick.
 */
using MideTra.AI;
using MideTra.Math;
using System;
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Session.Board;
using Game.Session;
using Game.Systems;
using Game.Services;
using Game.Services.Settings;
using Game.Util;
using Action = MideTra.AI.Action;

namespace Game.AI {

    public class ScheduleManager : BaseManager {

        public bool debug;

        /// <summary>
        /// Pairs the peep with the task name, so one generator shared by several tasks, such as the
        /// five meal and drink tasks, can still tell which task it is serving.
        /// </summary>
        private struct TaskContext {
            public Entity entity;
            public string taskname;
            public static TaskContext Make(Entity entity, string taskname) { TaskContext ctx; ctx.entity = entity; ctx.taskname = taskname; return ctx; }
        }

        /// <summary>
        /// Maps each task name to its generator; a name missing here makes CreateScript log an
        /// error and return null. The five food and drink keys all share GoToRestaurant, which
        /// later branches on the task name.
        /// </summary>
        private static readonly Dictionary<string, Func<TaskContext, GameScript>> s_gens = new Dictionary<string, Func<TaskContext, GameScript>>() {
            { "go-sleep-at-home",            GoSleepAtHome },
            { "go-putter-at-home",           GoPutterAtHome },
            { "go-work-at-workstation",      GoWorkAtWorkstation },
            { "go-work-tasks",               GoWorkTasks },
            { "go-get-coffee",               GoToRestaurant },
            { "go-get-breakfast",            GoToRestaurant },
            { "go-get-lunch",                GoToRestaurant },
            { "go-get-dinner",               GoToRestaurant },
            { "go-get-drink",                GoToRestaurant },
            { "go-visit-target",             GoVisitTarget },
            { "go-visit-retail",             GoVisitRetail },
            { "go-visit-civic",              GoVisitCivic },
            { "go-end-visit",                GoEndVisit },
            { "go-stay-offsite",             GoStayOffsite },
            { "go-run-errand-1h",            GoStayOffsite1H },
            { "go-run-errand-2h",            GoStayOffsite2H },
        };

        /// <summary>
        /// Parallel scratch lists shared by all calls: tmp_weights[i] is the weight of
        /// tmp_entities[i]. UpdateScores appends to both, and FindUsingFavorites clears both after
        /// picking, so they are empty between calls.
        /// </summary>
        private static List<Entity> tmp_entities = new List<Entity>();
        private static List<float> tmp_weights = new List<float>();

        //
        // LIFECYCLE
        //

        public ScheduleManager() : base() {
        }

        /// <summary>
        /// Declares the clock, entity manager and board as prerequisites; the task code reads all
        /// three through Game.ctx.
        /// </summary>
        public override List<Type> GetManagerDependencies() {
            List<Type> deps = new List<Type>();
            deps.Add(typeof(GameClock));
            deps.Add(typeof(EntityManager));
            deps.Add(typeof(BoardManager));
            return deps;
        }

        /// <summary>
        /// Read from the global services on each access rather than cached.
        /// </summary>
        public static ScheduleSettings settings {
            get { return Game.serv.globals.settings.schedules; }
        }

        public override void Initialize(SessionContext ctx) {
            base.Initialize(ctx);
        }

        public override void Release() {
            base.Release();
        }

        //
        // CREATION
        //

        public void CreateScriptsInto(Entity peep, List<string> tasks, List<GameScript> output) {
            // Keeps the order of tasks in output. Any task whose script can't be built is dropped
            // with a warning, so output can end up shorter than tasks.
            for (int i = 0, iend = tasks.Count; i < iend; ++i) {
                GameScript script = CreateScript(peep, tasks[i]);
                if (script == null) {
                    Logger.Warning("Null task script: " + tasks[i]);
                } else {
                    output.Add(script);
                }
            }
        }

        private GameScript CreateScript(Entity peep, string task) {
            // A null result can also come later, when the generator asks for a script name the
            // settings don't define.
            Func<TaskContext, GameScript> gen = DictionaryUtil.FindOrNull(s_gens, task);
            if (gen == null) {
                Logger.Error("Missing implementation for task: " + task);
                return null;
            }
            TaskContext ctx = TaskContext.Make(peep, task);
            return gen(ctx);
        }

        private static List<Action> MakeActionList() {
            return new List<Action>();
        }

        public static GameScript MakeScriptInstance(string name, string task, int poi = 0) {
            ScriptDefinition def = settings.FindScriptDefinition(name);
            if (def == null) {
                Logger.Error("Can't find script named: " + name);
                return null;
            }
            // Each instance gets its actions from CloneActions on the definition's list rather
            // than the definition's list itself. poi defaults to 0, which equals Game.INVALID_ID,
            // for scripts that have no target.
            List<Action> actions = GameActionUtil.CloneActions(def.actions);
            GameScriptContext runtimectx = GameScriptContext.Make(poi);
            return new GameScript(name, task, actions, runtimectx);
        }

        //
        // PEEP PREDICATES
        //

        private static bool InBuilding(Entity entity) {
            // A hidden peep counts as outside the building; a visible one is inside only when it
            // stands on a known grid cell that has a floor.
            if (entity.components.sprite.vis.IsVisible == false) {
                return false;
            }
            GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(entity);
            return (cell != null) && cell.hasFloor;
        }

        private static bool IsVisitor(Entity entity) {
            return (entity.components.peep != null) && (entity.components.peep.FindPeepType() == PeepType.Visitor);
        }

        private static bool AtUnit(Entity entity, int unitid) {
            GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(entity);
            return cell != null && cell.unitId == unitid;
        }

        //
        // TASK IMPLEMENTATIONS
        //

        // TASK: go to your apartment and sleep
        private static GameScript GoSleepAtHome(TaskContext ctx) {
            Entity entity = ctx.entity;
            PeepData data = entity.data.peep;
            // Without a home in this building the peep leaves to sleep elsewhere, or keeps pausing
            // if it is already offsite.
            if (!data.HasHomeHere) {
                return GoOffsite(ctx, script_out: "script-exit-and-sleep-offsite", script_stay: "script-pause-offsite");
            }
            return GoToUnit(ctx, data.homeid, script_go: "script-go-home-onsite", script_stay: "script-rest-at-home");
        }

        // TASK: go to your apartment and wander around aimlessly
        private static GameScript GoPutterAtHome(TaskContext ctx) {
            Entity entity = ctx.entity;
            PeepData data = entity.data.peep;
            if (!data.HasHomeHere) {
                return GoOffsite(ctx, script_out: "script-exit-and-sleep-offsite", script_stay: "script-pause-offsite");
            }
            // Unlike GoSleepAtHome there is no location check here: the putter script starts
            // wherever the peep is.
            return MakeScriptInstance("script-putter-at-home", ctx.taskname);
        }

        // TASK: go to your workstation and do some work there
        private static GameScript GoWorkAtWorkstation(TaskContext ctx) {
            Entity entity = ctx.entity;
            PeepData data = entity.data.peep;
            if (data.HasWorkHere == false) {
                return GoOffsite(ctx, script_out: "script-exit-and-work-offsite", script_stay: "script-pause-offsite");
            }
            return GoToUnit(ctx, data.workid, script_go: "script-go-to-workstation-onsite", script_stay: "script-do-work-at-workstation");
        }

        // TASK: go to your workstation and ask for assignments from the Work Manager
        private static GameScript GoWorkTasks(TaskContext ctx) {
            Entity entity = ctx.entity;
            PeepData data = entity.data.peep;
            if (data.HasWorkHere == false) {
                // With no workplace here this falls back to GoWorkAtWorkstation, which sends the
                // peep offsite.
                return GoWorkAtWorkstation(ctx);
            }
            List<SupportTaskType> types = entity.config.peep.tasktypes;
            // A peep type with no task types is logged and treated as plain workstation work.
            if (types == null) {
                Logger.Error("This peep type doesn't support any tasks, shouldn't be in their schedule: " + entity.GetUniqueName());
                return GoWorkAtWorkstation(ctx);
            }
            bool hastask = Game.ctx.sim.support.HasAssignedTask(entity.id);
            // The || short-circuits, so a waiting task is assigned only when the peep doesn't
            // already hold one.
            hastask = hastask || Game.ctx.sim.support.AssignWaitingTask(types, entity.id);
            if (hastask) {
                return MakeScriptInstance("src-do-task-at-location", ctx.taskname);
            } else {
                return GoWorkAtWorkstation(ctx);
            }
        }

        // TASK: go somewhere offsite and stay there
        private static GameScript GoStayOffsite(TaskContext ctx) {
            return GoOffsite(ctx, script_out: "script-exit-and-stay-offsite", script_stay: "script-pause-offsite");
        }

        // TASK: go somewhere offsite, stay there for an hour, and then come back
        private static GameScript GoStayOffsite1H(TaskContext ctx) {
            return GoOffsite(ctx, script_out: "script-exit-offsite-for-1h", script_stay: "script-pause-offsite");
        }

        // TASK: go somewhere offsite, stay there for two hours, and then come back
        private static GameScript GoStayOffsite2H(TaskContext ctx) {
            return GoOffsite(ctx, script_out: "script-exit-offsite-for-2h", script_stay: "script-pause-offsite");
        }

        /// <summary>
        /// Coffee and breakfast map to the takeaway script; lunch, dinner and drinks map to the
        /// sit-down one. Any other name logs an error and falls back to takeaway.
        /// </summary>
        private static string GetRestaurantScript(string task) {
            switch (task) {
                case "go-get-coffee":
                case "go-get-breakfast":
                    return "script-go-to-takeaway-restaurant";
                case "go-get-lunch":
                case "go-get-dinner":
                case "go-get-drink":
                    return "script-go-to-sit-down-restaurant";
            }

            Logger.Error("Don't know which restaurant script to use with task name " + task);
            return "script-go-to-takeaway-restaurant";
        }

        // TASK: use one of your subscribed restauraunts (or look for one)
        private static GameScript GoToRestaurant(TaskContext ctx) {
            Entity entity = ctx.entity;
            // Peeps who are not in the building pause offsite, except visitors, who go on to look
            // for a restaurant.
            if (!InBuilding(entity) && !IsVisitor(entity)) return MakeScriptInstance("script-pause-offsite", ctx.taskname);
            // Each task remembers its own failures; for example go-get-lunch gives the memory
            // cant-find-go-get-lunch.
            string memory = "cant-find-" + ctx.taskname;
            bool hasmemory = HasMemory(entity, memory, true);
            // While that memory is held, the peep just pauses onsite instead of rescanning every
            // unit.
            if (hasmemory) {
                return MakeScriptInstance("script-pause-onsite", ctx.taskname);
            }
            Entity poi = FindUsingFavorites(entity, ctx.taskname, onlyopen: true);
            if (poi == null) {
                // A failed search is remembered for 3 calendar hours (see SetMemory) before the
                // next search is tried.
                SetMemory(entity, memory, true, hours: 3);
                return MakeScriptInstance("fail-find-restaurant", ctx.taskname);
            }
            int poiid = poi.id;
            string script = GetRestaurantScript(ctx.taskname);
            // The chosen unit's id becomes the script's point of interest.
            return MakeScriptInstance(script, ctx.taskname, poiid);
        }

        // TASK: visit a building
        private static GameScript GoVisitTarget(TaskContext ctx) {
            return GoVisitTargetHelper(ctx, "script-go-visit-target");
        }

        // TASK: visit a store
        private static GameScript GoVisitRetail(TaskContext ctx) {
            return GoVisitTargetHelper(ctx, "script-go-visit-retail");
        }

        // TASK: visit a civic building
        private static GameScript GoVisitCivic(TaskContext ctx) {
            return GoVisitTargetHelper(ctx, "script-go-visit-civic");
        }

        private static GameScript GoVisitTargetHelper(TaskContext ctx, string visitscript) {
            Entity entity = ctx.entity;
            // With no visit target set the task fails without further notice. A target id that no
            // longer resolves to an entity uses a different failure script.
            if (entity.data.peep.visitid == Game.INVALID_ID) {
                return MakeScriptInstance("fail-quietly", ctx.taskname);
            }
            Entity poi = Game.ctx.entityman.Find(entity.data.peep.visitid);
            if (poi == null) {
                return MakeScriptInstance("fail-go-poi", ctx.taskname);
            }
            int poiid = poi.id;
            return MakeScriptInstance(visitscript, ctx.taskname, poiid);
        }

        // TASK: finish formal business with your host and go home
        private static GameScript GoEndVisit(TaskContext ctx) {
            return MakeScriptInstance("script-go-end-visit", ctx.taskname);
        }

        //
        // HELPERS
        //

        private static GameScript GoOffsite(TaskContext ctx, string script_out, string script_stay) {
            Entity entity = ctx.entity;
            // Inside the building the peep runs the exit script; otherwise it is taken to be
            // offsite already and runs the stay script.
            string script = InBuilding(entity) ? script_out : script_stay;
            return MakeScriptInstance(script, ctx.taskname);
        }

        private static GameScript GoToUnit(TaskContext ctx, int unitid, string script_go, string script_stay) {
            Entity entity = ctx.entity;
            // Standing in the unit's cell means staying there. Anywhere else, including off the
            // grid, means going to it.
            bool atunit = AtUnit(entity, unitid);
            string script = atunit ? script_stay : script_go;
            return MakeScriptInstance(script, ctx.taskname);
        }

        private static void SetMemory(Entity entity, string memory, bool value, float hours) {
            // The expiry is kept on the sim clock: hours are converted with
            // SIM_SECONDS_PER_CALENDAR_HOUR and added to the current elapsed sim seconds. For
            // example, hours = 3 gives now + 3 × SIM_SECONDS_PER_CALENDAR_HOUR.
            float simsec = hours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
            float calsec = Game.ctx.clock.elapsedSimSeconds + simsec;
            entity.data.peep.memory.AddMemory(calsec, memory, value);
        }

        private static bool HasMemory(Entity entity, string memory, bool expected) {
            return entity.data.peep.memory.HasMemory(memory, expected);
        }

        // Find building matching some amenity Tags, with some level of random for fun
        public static Entity FindUsingFavorites(Entity peep, string task, bool onlyopen) {

            // A task with no defaults or no tags can never match a unit, so this returns null
            // before touching the scratch lists.
            TaskDefault def = settings.FindTaskDefaults(task);
            if (def == null || def.tags == null) {
                Logger.Warning("Missing tags for task " + task + " - it can never be satisfied!");
                return null;
            }

            int favid = peep.components.peep.FindCurrentFavoriteForTask(task);
            // UpdateScores fills tmp_entities and tmp_weights and reports whether any weight is
            // positive. When every weight is zero, no pick is attempted.
            bool hastargets = UpdateScores(peep, def.tags, favid, onlyopen);

            // PickElement gets both parallel lists and the peep's own rng, so the pick depends on
            // that peep's random state.
            Entity poi = !hastargets ? null : RandomExtensions.PickElement<Entity>(peep.data.ident.rng, tmp_entities, tmp_weights, false);
            // Cleared on every path that filled them, so the shared lists start empty for the next
            // caller.
            tmp_entities.Clear();
            tmp_weights.Clear();
            return poi;
        }

        private static bool UpdateScores(Entity peep, TagList tasktags, int favid, bool onlyopen) {
            PeepFavConfig config = peep.config.peep.favs;
            float total = 0;
            foreach (Entity unit in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values) {

                bool hasunitconfig = unit.config.unit != null;
                if (!hasunitconfig) continue;

                // make sure the unit supports this task (e.g. restaurant, theater, etc)
                TagList unittags = unit.config.unit.tags;
                // A unit qualifies only when its tags share at least one tag with the task's tags.
                if (unittags == null || !unittags.ContainsAtLeastOneOf(tasktags)) continue;

                // skip units whose utility needs are not all satisfied
                bool hasthirstyneeds = !unit.components.unit.AreAllUtilityNeedsSatisfied();
                if (hasthirstyneeds) continue;

                bool isfav = unit.id == favid;
                bool isnew = unit.data.unit.GetUnitAgeInDays() < config.newageindays;
                // The current favourite gets favvotes; otherwise a unit younger than newageindays
                // gets newvotes; otherwise it gets defaultvotes. Example: with favvotes 10,
                // newvotes 5, defaultvotes 1 and newageindays 7, a favourite, a two-day-old unit
                // and an older unit get 10, 5 and 1.
                float value = isfav ? config.favvotes : ( isnew ? config.newvotes : (hasunitconfig ? config.defaultvotes : 0) );
                // With onlyopen set, a workplace outside business hours or still waiting to be
                // built drops to weight 0 but stays in the lists. Units with no workplace
                // component keep their weight.
                if (onlyopen && unit.components.workplace != null) {
                    if (!unit.components.workplace.IsDuringBusinessHoursNow() || unit.components.placement.NeedsToBeBuilt()) {
                        value = 0;
                    }
                }

                tmp_weights.Add(value);
                tmp_entities.Add(unit);

                total += value;
            }
            // Only a positive total lets FindUsingFavorites pick; all-zero weights return false.
            return total > 0;
        }

    }

}
