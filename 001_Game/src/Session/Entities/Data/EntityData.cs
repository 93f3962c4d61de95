/*
 * Gathers one entity's data facets into public fields on a single object, so any code holding the
 * entity reads or replaces whichever facet it needs directly.
 */
using UnityEngine;

namespace Game.Session.Entities.Data
{
    public class EntityData
    {
        public IdentityData ident;
        public UnitData unit;
        public PlacementData placement;
        public PathData path;
        public PeepData peep;
        public WorkplaceData workplace;
        public ServiceData service;
        public ResidenceData residence;
        public CivicData civic;
        public FloorData floor;
        public CollectorData collector;
        public SpawnerData spawner;
    }
}
