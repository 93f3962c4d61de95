/*
 * Every application-wide service, reached as Game.serv.X. Initialize makes and starts them in the
 * order their dependencies need; the callback runs once the services that load asynchronously
 * (localization, scenarios, tutorials) have signalled that they are done. Update reaches each
 * per-frame service, and Release stops them all in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Services.Input;
using Game.Services.Platform;
using Game.Services.Screens;
using Game.Session.Entities.Config;
using MideTra.Serializer;
using MideTra.Services;

namespace Game.Services
{
    public class ServiceContext
    {
        public LoggerService log;
        public Serializer serializer;
        public ResourceService resources;
        public StatsService stats;
        public GlobalSettingsService globals;
        public SaveLoadService saveload;
        public PlatformService platform;
        public GameScreenService screens;
        public LocalizationService loc;
        public ModsService mods;
        public InputService input;
        public KeyboardService keyboard;
        public CameraService camera;
        public DialogService dialogs;
        public MouseOverService mouseovers;
        public SequencerService sequencer;
        public AudioService audio;
        public ScenarioService scenarios;
        public TutorialService tutorial;
        public AchievementsService achievements;
        public PrologService prolog;

        private readonly List<IService> _all = new List<IService>();
        private AsyncBarrier _barrier;

        /// <summary>Calls back when a sender signals.</summary>
        private class Callback : IReceiver
        {
            private readonly Action _action;
            public Callback(Action action) { _action = action; }
            public void OnReceive(ISender sender) { _action(); }
        }

        public void Initialize(Action onInitialized)
        {
            serializer = new Serializer();
            EntityTemplate.RegisterFactories(serializer);
            EntityTemplate.RegisterImplicitNamespaces(serializer);

            // In dependency order: each service may use the ones before it.
            _all.Add(log = new LoggerService());
            _all.Add(resources = new ResourceService());
            _all.Add(stats = new StatsService());
            _all.Add(globals = new GlobalSettingsService());
            _all.Add(saveload = new SaveLoadService());
            _all.Add(platform = new PlatformService());
            _all.Add(screens = new GameScreenService());
            _all.Add(loc = new LocalizationService());
            _all.Add(mods = new ModsService());
            _all.Add(input = new InputService());
            _all.Add(keyboard = new KeyboardService());
            _all.Add(camera = new CameraService());
            _all.Add(dialogs = new DialogService());
            _all.Add(mouseovers = new MouseOverService());
            _all.Add(sequencer = new SequencerService());
            _all.Add(audio = new AudioService());
            _all.Add(scenarios = new ScenarioService());
            _all.Add(tutorial = new TutorialService());
            _all.Add(achievements = new AchievementsService());
            _all.Add(prolog = new PrologService());

            // The barrier listens before any loading starts, so no early signal is missed.
            _barrier = new AsyncBarrier(_all.OfType<IAsyncService>().Cast<ISender>());
            bool waiting = _barrier.HasPendingInputs;
            _barrier.AddReceiver(new Callback(onInitialized));

            foreach (var service in _all) {
                service.Initialize();
            }
            if (!waiting) {
                onInitialized();
            }
        }

        public void Update()
        {
            foreach (var service in _all) {
                var updated = service as IUpdateService;
                if (updated != null) {
                    updated.Update();
                }
            }
        }

        public void Release()
        {
            _barrier.RemoveAllInputs();
            _barrier.RemoveAllReceivers();
            for (int i = _all.Count - 1; i >= 0; i--) {
                _all[i].Release();
            }
            _all.Clear();
        }
    }
}
