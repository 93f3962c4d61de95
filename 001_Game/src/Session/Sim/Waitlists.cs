/*
 * Tracks two things for each waitlist definition in the residents settings: how many applicants
 * are waiting and which residence ids are for rent. Each hour it moves applicants in. WaitListData
 * holds the waiting counts by definition name and is the part that gets saved; _forrent holds
 * vacant ids by definition and lives only in memory. DoHourlyUpdate first lets each list gain an
 * applicant. It then tries one move-in per list that has both a vacancy and a waiting applicant.
 */
using System.Collections.Generic;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Util;
using MideTra.Math;
using UnityEngine;

namespace Game.Session.Sim {
    public class WaitListData {
        public Dictionary<string, WaitListEntry> waiting = new Dictionary<string, WaitListEntry>();

        public WaitListData() {
        }

        /// <summary>
        /// Stores a new empty entry when the name is absent, so the result is never null.
        /// </summary>
        public WaitListEntry GetOrMakeEntry(WaitListDefinition def) {
            var wlist = waiting.FindOrNull(def.name);
            if (wlist == null) {
                wlist = new WaitListEntry();
                waiting[def.name] = wlist;
            }
            return wlist;
        }
        
    }

    public class WaitListEntry {
        public int waitingcount;

        public WaitListEntry() {
        }
    }

    public class WaitListManager {
        /// <summary>
        /// Vacant residence ids per definition; repeated adds or removes of one id have no extra
        /// effect.
        /// </summary>
        private Dictionary<WaitListDefinition, HashSet<int>> _forrent;
        public WaitListData data;

        public WaitListManager() {
        }

        /// <summary>
        /// Shared scratch list that lets TryMoveIn pick from a set by index; it is emptied right
        /// after each pick.
        /// </summary>
        private static List<int> tmp_ids = new List<int>(64);
        public static ResidentsSettings settings { get { return Game.serv.globals.settings.residents; } }

        public void Initialize(ApartmentManager manager) {
            _forrent = new Dictionary<WaitListDefinition, HashSet<int>>();
            data = new WaitListData();
            // Dictionary.Add throws on a repeated key, so definition names must be unique.
            foreach (var def in settings.waitlists) {
                _forrent.Add(def, new HashSet<int>());
                data.waiting.Add(def.name, new WaitListEntry());
            }
        }

        public void Release() {
            DictionaryUtil.Clear(_forrent);
            _forrent = null;
            data = null;
        }

        private IRandom GetRng() {
            return Game.ctx.sim.player.GetRng("waitlist");
        }

        /// <summary>
        /// At most one applicant joins and one move-in happens per waitlist each hour.
        /// </summary>
        internal void DoHourlyUpdate() {
            // Update the waitlists with our new 'applicants'
            foreach (var kvp in data.waiting) {
                TryAddApplicantToWaitlist(kvp.Key, kvp.Value);
            }

            // Try to move people in to the available units
            foreach (var kvp in _forrent) {
                var def = kvp.Key;
                var ids = kvp.Value;

                if (ids.Count > 0) {
                    var waitlist = data.GetOrMakeEntry(def);
                    if (waitlist.waitingcount > 0) {
                        bool success = TryMoveIn(ids);
                        if (success) {
                            // The count drops only on a successful move-in, so a failed pick keeps
                            // the applicant waiting.
                            waitlist.waitingcount--;
                        }
                    }
                }
            }
        }

        internal WaitListDefinition FindWaitListForResidence(Entity entity) {
            return settings.FindWaitlistByTags(entity);
        }

        private void TryAddApplicantToWaitlist(string name, WaitListEntry waitlist) {
            var def = settings.FindWaitlistByName(name);
            if (def == null) {
                Logger.Warning("Can't find waitlist named " + name);
                return;
            }

            // With maxwaiting 3 and hourlyprob 0.25 and 2 waiting, a roll of 0.1 adds a third; at
            // 3 no roll is made. forceinstantbuild skips the roll but not the cap.
            int max = (int)def.maxwaiting.Evaluate();
            if (waitlist.waitingcount < max) {
                float roll = GetRng().GenerateFloat();
                float chance = def.hourlyprob.Evaluate();
                if (roll < chance || Game.serv.globals.settings.cheats.forceinstantbuild) {
                    waitlist.waitingcount++;
                }
            }
        }

        internal void OnForRentStatusUpdated(Entity e, bool addforrent) {
            var def = settings.FindWaitlistByTags(e);
            if (def == null) {
                // Just not a relevant entity
                return;
            }

            var rooms = _forrent.FindOrNull(def);
            if (rooms == null) {
                Logger.Error("Residence is missing a valid waitlist definition: " + e.GetUniqueName());
                return;
            }

            if (addforrent) {
                rooms.Add(e.id);
            } else {
                rooms.Remove(e.id);
            }
        }

        internal void OnRemoved(int id) {
            foreach (var rooms in _forrent.Values) {
                rooms.Remove(id);
            }
        }

        /// <summary>
        /// Returns false and leaves the set alone when the picked entity no longer exists. The id
        /// is dropped when the entity has no residence or DoMoveIn fails, and on success.
        /// </summary>
        private bool TryMoveIn(HashSet<int> ids) {
            tmp_ids.AddRange(ids);
            int picked = GetRng().PickElement(tmp_ids);
            tmp_ids.Clear();

            var picked_entity = Game.ctx.entityman.Find(picked);
            if (picked_entity == null) {
                return false;
            }

            if (picked_entity.components.residence == null) {
                ids.Remove(picked);
                return false;
            }

            if (!picked_entity.components.residence.DoMoveIn()) {
                ids.Remove(picked);
                return false;
            }

            ids.Remove(picked);
            return true;
        }

        /// <summary>
        /// Existing ids are kept, and re-adding one changes nothing.
        /// </summary>
        internal void RefreshForRentCache() {
            foreach (var entity in Game.ctx.entityman.GetAllEntities()) {
                if (entity.components.residence != null && entity.components.residence.CanMoveInNow()) {
                    var def = settings.FindWaitlistByTags(entity);
                    var ids = _forrent.FindOrNull(def);
                    if (ids != null) {
                        ids.Add(entity.id);
                    } else {
                        Logger.Error("Residence is missing a waitlist definition: " + entity.GetUniqueName());
                    }
                }
            }
        }

    }
}
