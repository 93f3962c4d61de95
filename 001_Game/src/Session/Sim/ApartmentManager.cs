/*
 * Turns rent-status events into updates of the waitlist manager's for-rent sets, and builds
 * resident sets for residences. Initialize creates the WaitListManager and subscribes four
 * handlers, which Release must remove using the same methods. DoHourlyUpdate passes the hourly
 * tick on to the waitlists. A resident set starts from an archetype picked from the residence's
 * waitlist, with per-person counts and templates drawn from the residence's own random source.
 * Only the waitlist data is saved; the for-rent sets are rebuilt after load from the current
 * entities.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Services;
using Game.Services.Settings;
using Game.Systems.Events;
using Game.Util;
using MideTra.Math;
using UnityEngine;

namespace Game.Session.Sim {
    public class ApartmentManager : ISaveLoadProvider, ISaveLoadObserver, SubManager<SimManager> {
        public WaitListManager waitlists { get; private set; }

        public ApartmentManager() {
        }

        public void Initialize(SimManager manager) {
            waitlists = new WaitListManager();
            waitlists.Initialize(this);

            Game.ctx.events.AddListener(GameEventType.ApartmentMoveIn, RemoveFromRentables);
            Game.ctx.events.AddListener(GameEventType.ApartmentMoveOut, AddToRentables);
            Game.ctx.events.AddListener(GameEventType.EntityConstructionFinish, OnConstructionFinish);
            Game.ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, OnDestroyedByPlayer);
        }

        public void Release() {
            Game.ctx.events.RemoveListener(GameEventType.ApartmentMoveIn, RemoveFromRentables);
            Game.ctx.events.RemoveListener(GameEventType.ApartmentMoveOut, AddToRentables);
            Game.ctx.events.RemoveListener(GameEventType.EntityConstructionFinish, OnConstructionFinish);
            Game.ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, OnDestroyedByPlayer);

            waitlists.Release();
            waitlists = null;
        }

        /// <summary>
        /// The "apts" stream is used only to choose archetypes; counts, templates and genders use
        /// the residence's own generator.
        /// </summary>
        private IRandom GetRng() {
            return Game.ctx.sim.player.GetRng("apts");
        }

        public ArchetypeDefinition FindArchetype(string name) {
            return Game.serv.globals.settings.residents.archetypes.FindOrNull(name);
        }

        public void DoHourlyUpdate() {
            waitlists.DoHourlyUpdate();
        }

        /// <summary>
        /// Returns null when no archetype definition matches the picked name or when any resident
        /// cannot be made.
        /// </summary>
        public ResidentSetData MakeResidentSet(Entity residence) {
            string name = FindAppropriateArchetype(residence);
            var def = FindArchetype(name);
            if (def == null) {
                Logger.Error("Missing archetype with name: " + name);
                return null;
            }

            return MakeResidentSet(name, def, residence);
        }

        private string FindAppropriateArchetype(Entity residence) {
            var waitlist = waitlists.FindWaitListForResidence(residence);
            if (waitlist == null) {
                Logger.Error("Can't find waitlist for " + residence.GetUniqueName());
                return null;
            }
            return GetRng().PickElement(waitlist.archetypes);
        }

        /// <summary>
        /// Each people entry adds a random number of residents; the upper bound passed is count.to
        /// + 1, so a range of 1 to 3 calls Generate(1, 4). tospawn grows by each drawn count. A
        /// single failed resident makes the whole set null rather than partial.
        /// </summary>
        private ResidentSetData MakeResidentSet(string archname, ArchetypeDefinition def, Entity residence) {
            var data = new ResidentSetData();
            data.archetype = archname;
            data.peeps = new List<ResidentData>();

            foreach (var ppl in def.people) {
                int from = ppl.count.from;
                int to = ppl.count.to + 1;
                int count = residence.data.ident.rng.Generate(from, to);
                for (int i = 0; i < count; i++) {
                    var resident = MakeResident(archname, ppl, residence);
                    if (resident == null) {
                        return null;
                    }
                    data.peeps.Add(resident);
                }
                data.tospawn += count;
            }

            return data;
        }

        private ResidentData MakeResident(string archname, PeopleDefinition ppl, Entity residence) {
            var rng = residence.data.ident.rng;

            // Choose a template from the library
            var templates = ppl.templategroups.GetCachedTemplates();
            // A null template list returns null. An empty template list only logs and still reaches
            // PickElement.
            if (templates == null) {
                Logger.Error("No cached templates for ppl def " + archname);
                return null;
            }
            if (templates.Count == 0) {
                Logger.Error("Found zero templates for ppl def " + archname);
            }
            var choice = rng.PickElement(templates);

            // Construct the new instance
            var data = new ResidentData();
            data.tmpl = choice.ident.template;
            data.id = 0;
            // A U gender in the definition is replaced by one drawn from the same residence
            // generator.
            data.gender = ppl.gender == Gender.U ? PeepData.MakeRandomGender(rng) : ppl.gender;
            data.adult = ppl.adult;
            return data;
        }

        /// <summary>
        /// A missing entity is logged here, while the move-out handler below ignores it silently.
        /// </summary>
        private void RemoveFromRentables(GameEvent gev) {
            var entity = Game.ctx.entityman.Find(gev.eid);
            if (entity != null) {
                waitlists.OnForRentStatusUpdated(entity, false);
            } else {
                Logger.Error("Failed to process apartment move in for null entity, id = " + gev.eid);
            }
        }

        private void AddToRentables(GameEvent gev) {
            var entity = Game.ctx.entityman.Find(gev.eid);
            if (entity != null) {
                waitlists.OnForRentStatusUpdated(entity, true);
            }
        }

        /// <summary>
        /// A finished building counts as for rent only if it has a residence component that can
        /// accept a move-in now.
        /// </summary>
        private void OnConstructionFinish(GameEvent gev) {
            var entity = Game.ctx.entityman.Find(gev.eid);
            if (entity != null && entity.components.residence != null && entity.components.residence.CanMoveInNow()) {
                waitlists.OnForRentStatusUpdated(entity, true);
            }
        }

        private void OnDestroyedByPlayer(GameEvent gev) {
            // Id 0 is skipped; any other id is removed from every waitlist's set.
            if (gev.eid != 0) {
                waitlists.OnRemoved(gev.eid);
            }
        }

        public void OnBeforeSave() {
        }

        /// <summary>
        /// The for-rent sets are not part of the save, so they are rebuilt here from the loaded
        /// entities.
        /// </summary>
        public void OnAfterLoad() {
            waitlists.RefreshForRentCache();
        }

        /// <summary>
        /// Stores only the serialized WaitListData under "waitlistdata"; Load puts the deserialized
        /// copy in place of the data Initialize made.
        /// </summary>
        public System.Collections.Hashtable Save() {
            var data = new Hashtable();
            data.Add("waitlistdata", Game.serv.serializer.Serialize(waitlists.data));
            return data;
        }

        public void Load(Hashtable data) {
            SaveLoadUtils.DeserializeSingleKey<WaitListData>(data, "waitlistdata", (wld) => {
                waitlists.data = wld;
            });
        }

    }
}
