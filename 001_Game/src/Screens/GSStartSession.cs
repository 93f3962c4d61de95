using System;
using Game.UI;
using Game.Services;
using Game.Services.Input;
using Game.Services.Screens;
using Game.Services.Filesystem;
using Game.Session;
using Game.Session.Input;
using Game.Util;

namespace Game.Screens {
    public class GSStartSession : GSBase
    {
        SaveFile savefile;
        ScenarioConfig scenario;
        bool _initialized = false;

        public GSStartSession(ScenarioConfig scenario) {
            this.scenario = scenario;
        }

        public GSStartSession(SaveFile savefile) {
            this.savefile = savefile;
        }

        public override void OnActivated() {
            base.OnActivated();
            bool fromsaved = (this.savefile != null);
            // The new context is set globally before Initialize, because managers reach it through
            // Game.ctx.
            Game.instance.SetSessionContext(new SessionContext());
            try {
                if (fromsaved) {
                    scenario = Game.ctx.LoadConfig(this.savefile.data);
                    Game.ctx.Initialize(scenario, fromsaved: true);
                } else {
                    Game.ctx.Initialize(scenario, fromsaved: false);
                }
            } catch (Exception e) {
                Logger.Error("GSStartSession error: " + e.ToString());
                // On failure this screen pops itself. _initialized stays false, so OnDeactivated
                // does not release a half-built context.
                Game.serv.screens.Pop();
                return;
            }

            // Set before the managers' async setup, so the context is released in OnDeactivated
            // even if the screen leaves before managers finish.
            var ctx = Game.ctx;
            _initialized = true;
            Game.ctx.StartInitializeManagers(savefile, () => {
                // The screen left before managers finished; this context is no longer current.
                if (ctx != Game.ctx) return;
                // Tell input mode to start listening for events
                DefaultInputMode.Start(false);
            });
            
        }

        public override void OnDeactivated() {
            Game.serv.input.Flush();
            if (_initialized)
            {
                Game.ctx.Release();
            }
            _initialized = false;
            Game.instance.SetSessionContext(null);
            base.OnDeactivated();
        }

    }

} // namespace Game.Screens
