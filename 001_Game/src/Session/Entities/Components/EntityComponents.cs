/*
 * Bundles one entity's behaviour parts into typed public fields, one per kind, plus a single list
 * of base-typed parts. The fields start null and the list starts empty, and nothing here fills
 * either or keeps them in step, so whoever sets a field must also add that part to the list if it
 * should be handled with the rest.
 */
using System.Collections.Generic;
using Game.Components;

namespace Game.Session.Entities.Components {
    public class EntityComponents {
        /// <summary>
        /// Any field never assigned stays null, so check a part before using it.
        /// </summary>
        public IdentityComponent ident;
        public UnitComponent unit;
        public OfficeComponent office;
        public PlacementComponent placement;
        public SelectionComponent selection;
        /// <summary>
        /// Qualified from the global namespace so this always means the Game.Components type, even
        /// if another SpriteComponent is visible here.
        /// </summary>
        public global::Game.Components.SpriteComponent sprite;
        public PathComponent path;
        public NavigationComponent navigation;
        public HeatmapComponent heatmap;
        public ScriptComponent script;
        public PeepComponent peep;
        public WorkplaceComponent workplace;
        public ServiceComponent service;
        public FloorComponent floor;
        public VfxComponent vfx;
        public TrashComponent trash;
        public ResidenceComponent residence;
        public NotifComponent notif;
        public ClosetComponent closet;
        public EmptySpaceComponent emptyspace;
        public SpawnerComponent spawner;
        public PrestigeComponent prestige;
        public SfxComponent sfx;
        public CollectorComponent collector;
        public DockComponent dock;
        public TokenGrantComponent tokens;
        public ReservationsComponent reservations;
        /// <summary>
        /// Contains all components in this entity.
        /// </summary>
        public List<BaseComponent> all = new List<BaseComponent>();
    }
}
