/*
 * Groups every subsystem's global settings under one root object. Each section is created by its
 * field initializer, so a freshly constructed instance never holds a null section. The static
 * method exists only to reference a generic list type, for the reason given in its comment.
 */
using System.Collections.Generic;
using Game.Entities.Config;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Systems;
using Game.Systems.Requirements;
using Game.Systems.Values;
using Game.Util;
using UnityEngine;

namespace Game.Services.Settings
{
    public class GlobalSettings
    {
        public CheatSettings cheats = new CheatSettings();
        public AchievementSettings achievements = new AchievementSettings();
        public HeatmapSettings heatmaps = new HeatmapSettings();
        public NotifSettings notifs = new NotifSettings();
        public InfraSettings infra = new InfraSettings();
        public EconomySettings economy = new EconomySettings();
        public NewGameDefinitions newgame = new NewGameDefinitions();
        public TagSettings tags = new TagSettings();
        public ResidentsSettings residents = new ResidentsSettings();
        public ScheduleSettings schedules = new ScheduleSettings();
        public QuestSettings quests = new QuestSettings();
        public PrestigeSettings prestige = new PrestigeSettings();
        public CurrenciesSettings currencies = new CurrenciesSettings();
        public AudioSettings audio = new AudioSettings();
        public WorldSettings world = new WorldSettings();
        public UISettings ui = new UISettings();
        public InfoDialogSettings infodialog = new InfoDialogSettings();

        // HACK: List of types ensures that the AOT compiler actually compiles this type,
        // which is required for FullInspector to work on the iOS/AOT platform.
        // It's not done automatically/correctly itself because of some bugs in the AOT compiler.
        public static void KlugeForMonoAOTIdiocies()
        {
            // The local is unused on purpose; removing it as dead code would remove the PeepAnim
            // list reference that the comment above relies on.
            var types = new List<PeepAnim>(); // don't actually need to add anything
        }
    }
}
