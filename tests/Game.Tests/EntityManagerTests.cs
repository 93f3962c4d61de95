/*
 * Entity templates and entities: a template naming a parent is the parent's data with its own laid
 * over it (a missing parent gives no template); entities are made by name under fresh ids, found by
 * id and cached by template, config and tag until destroyed; a save skips transient and disabled
 * entities, and a load brings the rest back under their ids, moving any entity already there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Assets;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test gets a fresh instance with its own session context, and Dispose releases every
    /// manager the test made.
    /// </summary>
    public class EntityManagerTests : IDisposable
    {
        readonly SessionContext _savedCtx = Game.ctx;
        readonly SessionContext _ctx = new SessionContext { scenario = new ScenarioConfig { startup = new StartupSettings() } };
        /// <summary>
        /// Every manager NewManager makes is listed here, including any a test replaces, so Dispose
        /// can release each one.
        /// </summary>
        readonly List<EntityManager> _made = new List<EntityManager>();

        public EntityManagerTests() {
            TestGame.Start();
            Game.ctx = _ctx;
            (_ctx.clock = new GameClock()).Initialize(_ctx);
            (_ctx.materials = new MaterialManager()).Initialize(_ctx);
            (_ctx.layouts = new LayoutManager()).Initialize(_ctx);
            _ctx.entityman = NewManager();
        }

        public void Dispose() {
            _made.ForEach(manager => manager.Release());
            Game.ctx = _savedCtx;
        }

        // Templates come from Data/EntityManager/Resources/Entities.sion beside this file.
        EntityManager NewManager([CallerFilePath] string here = "") {
            // CallerFilePath supplies this source file's path, which points GAME_APP_DIR at the
            // test data. The finally block restores the old value so other tests are not affected.
            var saved = Environment.GetEnvironmentVariable("GAME_APP_DIR");
            Environment.SetEnvironmentVariable("GAME_APP_DIR", Path.Combine(Path.GetDirectoryName(here), "Data", "EntityManager"));
            try {
                var manager = new EntityManager();
                manager.Initialize(Game.ctx);
                _made.Add(manager);
                return manager;
            } finally {
                Environment.SetEnvironmentVariable("GAME_APP_DIR", saved);
            }
        }

        [Fact]
        public void ChildTemplatesAreLaidOverTheirParentAndEntitiesAreCachedUntilDestroyed() {
            var entities = _ctx.entityman;
            var big = entities.FindTemplate("dock.big");
            // The child's amount and type override the parent's, and it adds a heatmap.
            Assert.Equal((5, DockConfig.Type.Consumes), (big.dock.amount, big.dock.type));
            Assert.NotNull(big.heatmap);
            // The parent keeps its own amount of 2; laying the child over it did not change it.
            Assert.Equal(2, entities.FindTemplate("dock.base").dock.amount);
            // This template names a parent that does not exist, so no template is produced.
            Assert.Null(entities.FindTemplate("orphan"));

            var dock = entities.CreateByName("dock.big");
            var shop = entities.CreateByName("shop");
            Assert.NotEqual(dock.id, shop.id);
            Assert.Same(dock, entities.Find(dock.id));
            Assert.Contains(dock, entities.GetCachedDockEntitiesUnsafe());
            Assert.Contains(dock, entities.GetCachedHeatmapEntitiesUnsafe());
            Assert.Contains(shop, entities.GetCachedUnitsByTagUnsafe("retail"));
            Assert.True(entities.UnitExistsByTemplate("shop"));

            entities.DestroyEntity(dock, false);
            entities.DestroyEntity(shop, false);
            Assert.True(dock.destroyed);
            Assert.Null(entities.Find(dock.id));
            // Destroying both entities emptied every cache they were in.
            Assert.Empty(entities.GetCachedDockEntitiesUnsafe());
            Assert.Empty(entities.GetCachedUnitsByTagUnsafe("retail"));
            Assert.Empty(entities.GetCachedUnitEntitiesUnsafe());
        }

        [Fact]
        public void SaveSkipsTransientAndDisabledEntitiesAndLoadKeepsIds() {
            // These get ids 1 to 4 in order: dock.base, dock.big, cursor, dock.base. The cursor at
            // id 3 is transient and is not saved.
            foreach (var name in new[] { "dock.base", "dock.big", "cursor", "dock.base" }) _ctx.entityman.CreateByName(name);
            // Entity 4 is disabled, so the save skips it too.
            _ctx.entityman.Find(4).enabled = false;
            var saved = _ctx.entityman.Save();

            var loaded = _ctx.entityman = NewManager();
            // This cursor is made before the load so it sits under an id the save uses. The load
            // moves it to id 5.
            var early = loaded.CreateByName("cursor");
            loaded.Load(saved);
            Assert.Equal("dock.base", loaded.Find(1).config.template);
            Assert.Equal("dock.big", loaded.Find(2).config.template);
            Assert.Null(loaded.Find(3));
            Assert.Null(loaded.Find(4));
            Assert.Same(early, loaded.Find(5));
            // The count is the two loaded docks plus the moved cursor.
            Assert.Equal(3, loaded.GetAllEntities().Count());
        }
    }
}
