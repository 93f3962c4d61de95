/*
 * Owns the simulation sub-managers, creating and releasing them by reflection and driving their
 * periodic work from the game clock. Initialize finds the members typed as SubManager<SimManager>,
 * builds each with Activator.CreateInstance, initializes it and then stores it, and Release walks
 * the same members in reverse. Update checks the clock each frame and sends minute, hour and day
 * ticks to particular sub-managers in a fixed order. Save, load and the save/load observer
 * callbacks are passed on to members through SaveLoadUtils.
 */
using Game.Services;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Game.Session.Assets;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Board;
using Game.Util;
using MideTra.Serializer;
using Game.Systems.Events;
using MideTra.Math;
using MideTra.Utils;
using Game.Systems;

namespace Game.Session.Sim {
    /// <summary>Manages all low-level facets of the simulation.</summary>
    public class SimManager : BaseManager, ISaveLoadProvider, ISaveLoadObserver {

        /// <summary>
        /// Fields whose types implement SubManager&lt;SimManager&gt;, as PrestigeManager and
        /// SpawnerManager do, are assigned by Initialize through reflection, not here.
        /// </summary>
        public BusinessManager biz;
        public MoveInsManager moveins;
        public Player player;
        public PeepManager peeps;
        public SupportTaskManager support;
        public ApartmentManager apts;
        public InfrastructureManager infra;
        public SpawnerManager spawners;
        public PrestigeManager prestige;
        public GoldenAgeManager goldenage;
        public ConsultantManager consultants;
        public EconomyManager economy;

        public override void Initialize( SessionContext ctx ) {
            base.Initialize( ctx );

            // A member is set only after its own Initialize returns, so that sub-manager's field
            // on this manager is still null while it initializes. A type that does not cast to
            // SubManager<SimManager> is logged and left unset.
            List<MemberInfo> members = TypeUtils.GetMembersByType<SubManager<SimManager>>(this);
            foreach ( MemberInfo member in members ) {
                SubManager<SimManager> mgr = Activator.CreateInstance(TypeUtils.GetMemberType(member)) as SubManager<SimManager>;
                if ( mgr != null ) {
                    mgr.Initialize( this );
                    TypeUtils.SetValue(member, this, mgr);
                } else {
                    Logger.Error("Failed to initialize sub-manager " + member.Name );
                }
            }
        }

        public override void Release() {
            List<MemberInfo> members = TypeUtils.GetMembersByType<SubManager<SimManager>>(this);
            // Reversing the list releases the last-created sub-manager first. Each field is set to
            // null once its Release has run.
            members.Reverse();
            foreach ( MemberInfo member in members ) {
                SubManager<SimManager> mgr = TypeUtils.GetValue(member, this) as SubManager<SimManager>;
                if ( mgr != null ) {
                    mgr.Release();
                    TypeUtils.SetValue(member, this, null);
                } else {
                    Logger.Error("Failed to release sub-manager " + member.Name );
                }
            }
            // The base release runs only after all sub-managers have been released.
            base.Release();
        }

        public override void Update() {
            base.Update();

            // Update some low intensity things on the minute mark.
            GameClock clock = Game.ctx.clock;
            // The minute, hour and day checks are independent. On a frame where several flags are
            // set, the minute calls run before the hourly ones, and the hourly ones before the
            // daily one.
            if (clock.DidMinuteChangeOnLastFrame()) {
                // Construction progress updates (if open) happen every minute.
                this.infra.DoMinuteUpdate();

                // Update golden age state (if changed) occur once a minute
                this.goldenage.DoMinuteUpdate();

                this.moveins.DoMinuteUpdate();
            }

            // Update some things on the hour mark
            if (clock.DidHourChangeOnLastFrame()) {
                this.apts.DoHourlyUpdate();

                this.moveins.DoHourlyUpdate();

                // Run the economy loop.
                this.economy.DoHourlyUpdate();
            }

            // Prestige is recalculated once a day and its penalty decays toward zero.
            // SpawnerManager rolls its spawn history over through clock.onDayChange instead of
            // here.
            if (clock.DidDayChangeOnLastFrame()) {
                // Recalculate and decay prestige
                prestige.DoDailyUpdate();
            }
        }

        /// <summary>
        /// These managers must be ready before this one, because sub-managers use Game.ctx.clock,
        /// entityman and board during Initialize and in their updates.
        /// </summary>
        public override List<Type> GetManagerDependencies() {
            List<Type> result = new List<Type>();
            result.Add( typeof( GameClock ) );
            result.Add( typeof( EntityManager ) );
            result.Add( typeof( BoardManager ) );
            return result;
        }

        /// <summary>fired on game save</summary>
        public void OnBeforeSave() {
            // Forwards the call to every member that implements ISaveLoadObserver. For example,
            // PrestigeManager does nothing before a save.
            SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, (MemberInfo member, ISaveLoadObserver observer) => {
                observer.OnBeforeSave();
            });
        }

        /// <summary>fired when a game completes loading</summary>
        public void OnAfterLoad() {
            // PrestigeManager responds with Refresh(false), which recomputes its unit and
            // population totals from the loaded world without applying decay.
            SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, (MemberInfo member, ISaveLoadObserver observer) => {
                observer.OnAfterLoad();
            });
        }

        /// <summary>Serialization entry point.</summary>
        public Hashtable Save() {
            // Each sub-manager's saved table is keyed by its member name, and Load gives each one
            // back its table by that same name.
            return SaveLoadUtils.SaveMembersByName(this);
        }

        /// <summary>Deserialization entry point.</summary>
        public void Load(Hashtable data) {
            SaveLoadUtils.LoadMembersByName(this, data);
        }
    }
}
