/*
 * Groups every per-entity config slot of a template, each a BaseConfig subclass or null. The
 * reflection helpers in TypeUtils find these slots by type. RegisterFactories tells the serializer
 * to create each slot type through ScriptableObject.CreateInstance. RegisterImplicitNamespaces
 * adds the namespaces the serializer can resolve type names from without a full qualifier.
 */
using Game.Entities.Config;
using MideTra.Serializer;
using UnityEngine;

namespace Game.Session.Entities.Config {
    public class EntityTemplate
    {
        public IdentityConfig ident;
        public UnitConfig unit;
        public OfficeConfig office;
        public PlacementConfig placement;
        public SelectionConfig selection;
        public SpriteConfig sprite;
        public PathConfig path;
        public NavigationConfig navigation;
        public HeatmapConfig heatmap;
        public ScriptConfig script;
        public PeepConfig peep;
        public WorkplaceConfig workplace;
        public ServiceConfig service;
        public Session.Entities.Config.FloorConfig floor;
        public VfxConfig vfx;
        public TrashConfig trash;
        public ResidenceConfig residence;
        public NotifConfig notif;
        public ClosetConfig closet;
        public EmptySpaceConfig emptyspace;
        public SpawnerConfig spawner;
        public PrestigeConfig prestige;
        public SfxConfig sfx;
        public CollectorConfig collector;
        public DockConfig dock;
        public TokenGrantConfig tokens;
        public ReservationsConfig reservations;

        /// <summary>
        /// Reads ident without a null check, so a template without an identity config throws here
        /// and in ToString.
        /// </summary>
        public string template { get { return ident.template; } }

        /// <summary>
        /// True when the reflection lookup returns at least one instance of T among the template's
        /// members. A null or empty result counts as absent.
        /// </summary>
        public bool HasConfig<T>() where T : BaseConfig
        {
            var instances = TypeUtils.GetMemberInstances<T>(this);
            return instances != null && instances.Count > 0;
        }

        /// <summary>
        /// Registers one factory per BaseConfig-typed member. Unity ScriptableObjects must be
        /// created through CreateInstance rather than a constructor. Each lambda captures its own
        /// loop-local type, so every factory builds the type it was registered for.
        /// </summary>
        public static void RegisterFactories(Serializer serializer)
        {
            var members = TypeUtils.GetMembersByType<BaseConfig>(typeof(EntityTemplate));
            foreach (var member in members) {
                var type = TypeUtils.GetMemberType(member);
                serializer.RegisterFactory(type, () => {
                    return ScriptableObject.CreateInstance(type);
                });
            }
        }

        public static void RegisterImplicitNamespaces(Serializer serializer)
        {
            var namespaces = new string[] {
                "Game.Systems.Requirements",
                "Game.Systems.Values",
                "Game.Systems.Grants",
                "Game.Session.Quests",
                "Game.AI.Actions",
                "Game.Services.Settings",
            };
            // The second argument, true, is passed for every namespace in the list.
            foreach (var ns in namespaces) {
                serializer.AddImplicitNamespace(ns, true);
            }
        }

        public override string ToString()
        {
            return "[Template " + ident.template + "]";
        }
    }

}
