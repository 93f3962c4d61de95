/*
 * A person's scripts (ScriptComponent on a GameScriptQueue): scripts made from their definitions
 * run one after another, each action in order and taking its time, on copies of the definition's
 * actions; an action that fails ends its script and the failure handler that script named runs
 * next, a later script not inheriting it; an abort stops every script without running a handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.AI;
using Game.AI.Actions;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Assets;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using UnityEngine;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    /// <summary>
    /// Each test gets a fresh instance with its own entity manager and script definitions; Dispose
    /// restores the global schedules and Game.ctx.
    /// </summary>
    public class GameScriptTests : IDisposable
    {
        readonly SessionContext _savedCtx = G.ctx;
        readonly ScheduleSettings _savedSchedules;
        readonly SessionContext _ctx = new SessionContext { scenario = new ScenarioConfig { startup = new StartupSettings() } };
        readonly Entity _peep;

        public GameScriptTests() {
            TestGame.Start();
            G.ctx = _ctx;
            (_ctx.clock = new GameClock()).Initialize(_ctx);
            (_ctx.materials = new MaterialManager()).Initialize(_ctx);
            (_ctx.layouts = new LayoutManager()).Initialize(_ctx);
            (_ctx.entityman = new EntityManager()).Initialize(_ctx);
            _peep = NewPeep();
            _savedSchedules = G.serv.globals.settings.schedules;
            // In "fails", the handler is set first and f1 is recorded, then the seated wait fails,
            // so f2 is never reached. "fails-plain" fails without naming a handler.
            G.serv.globals.settings.schedules = new ScheduleSettings { scripts = new List<ScriptDefinition> {
                Def("walk", Remember("a1"), new ActionPause(10f), Remember("a2")),
                Def("then", Remember("b1")),
                Def("fails", new ActionSetOnFailure { handler = "recover" }, Remember("f1"), new ActionWaitSeated(), Remember("f2")),
                Def("fails-plain", new ActionWaitSeated()),
                Def("recover", Remember("recovered")),
                Def("long", new ActionSetOnFailure { handler = "recover" }, new ActionPause(100f)),
            } };
        }

        public void Dispose() {
            _ctx.entityman.Release();
            G.serv.globals.settings.schedules = _savedSchedules;
            G.ctx = _savedCtx;
        }

        Entity NewPeep() {
            // The script config gives the entity the script component the tests queue onto.
            var peep = _ctx.entityman.CreateByTemplate(new EntityTemplate { ident = new IdentityConfig { template = "walker" }, script = new ScriptConfig() });
            // PeepData supplies the memory that Count reads.
            peep.data.peep = new PeepData();
            return peep;
        }

        static ActionSetMemory Remember(string name) => new ActionSetMemory { name = name, value = true };

        static ScriptDefinition Def(string name, params GameAction[] actions) => new ScriptDefinition { name = name, actions = actions.ToList() };

        static void Run(Entity peep, params string[] names) {
            foreach (var name in names) peep.components.script.AddScript(ScheduleManager.MakeScriptInstance(name, "task"));
        }

        /// <summary>
        /// This steps one-second frames and updates the clock after each one, so the script actions
        /// see time pass.
        /// </summary>
        void Step(int seconds) {
            for (int i = 0; i < seconds; i++) {
                EngineHost.RunFrame(1f);
                _ctx.clock.Update();
            }
        }

        /// <summary>
        /// This counts memory entries with the given name; repeated runs of a script add one entry
        /// each time.
        /// </summary>
        int Count(string name, Entity peep = null) => (peep ?? _peep).data.peep.memory.data.Count(m => m.prop == name);

        [Fact]
        public void ScriptsRunTheirActionsInOrderOneAfterAnother() {
            Run(_peep, "walk", "then");
            // After one second "walk" has recorded a1 and started its 10-second pause.
            Step(1);
            Assert.Equal((1, 0), (Count("a1"), Count("a2")));
            // Nine seconds in the pause is still running, so neither a2 nor the next script's b1
            // exists.
            Step(8);
            Assert.Equal((0, 0), (Count("a2"), Count("b1")));
            // By 13 seconds the pause has ended, a2 is recorded, and "then" has run.
            Step(4);
            Assert.Equal((1, 1), (Count("a2"), Count("b1")));
            Assert.False(_peep.components.script.IsScriptRunning);

            // Two people walk at once, each on their own copy of the actions.
            var other = NewPeep();
            Run(_peep, "walk");
            // Our peep's second walk starts at 0 and the other's at 5. At 12 seconds ours has
            // finished (a2 twice in all) and the other is 7 seconds in. At 17 seconds the other
            // finishes too, so each pause ran on its own copy.
            Step(5);
            Run(other, "walk");
            Step(7);
            Assert.Equal((2, 0), (Count("a2"), Count("a2", other)));
            Step(5);
            Assert.Equal(1, Count("a2", other));
        }

        [Fact]
        public void AFailedActionEndsItsScriptAndRunsItsHandlerAndAnAbortStopsAll() {
            var scripts = _peep.components.script;
            Run(_peep, "fails", "fails-plain");
            Step(5);
            // f1 was recorded but f2 never was, so the failure ended the script at the wait.
            Assert.Equal((1, 0), (Count("f1"), Count("f2")));
            // The handler ran once: the later script that failed named none.
            Assert.Equal(1, Count("recovered"));
            Assert.False(scripts.IsScriptRunning);

            // The 100-second pause keeps "long" running well past the two steps taken.
            Run(_peep, "long", "then");
            Step(2);
            Assert.True(scripts.IsScriptRunning);
            // The abort ends "long" and drops the queued "then" without running the handler, so b1
            // stays 0 and recovered stays at its earlier 1.
            scripts.Abort(false);
            Step(3);
            Assert.False(scripts.IsScriptRunning);
            Assert.Equal((0, 1), (Count("b1"), Count("recovered")));
        }
    }
}
