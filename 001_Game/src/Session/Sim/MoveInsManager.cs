/*
 * Tracks the advertising state and candidate tenants for each move-in entry id, and performs the
 * move-in itself. Entry lists are built in Initialize from the economy settings' definitions plus
 * enabled mods, and entry lookups go through them. Once an ad is started, it is polled every
 * minute until its wait runs out, and then its candidates are rolled. At the daily add hour each
 * saved entry may gain one more candidate. A new game, or a tutorial after loading, prefills
 * results for every non-instant entry. Instant definitions skip advertising and list every
 * matching template. The whole state is saved under the "state" key.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Game.Session.Entities.Data;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Input;
using Game.Systems;
using Game.UI.Session;
using Game.Systems.Events;
using Game.Session.Entities.Config;
using Game.Session.Board;
using System;
using Game.Util;
using MideTra.Math;
using UnityEngine;
using Game.UI.Session.MoveIns;
using Assets.Code.Music;

namespace Game.Session.Sim
{
	/// <summary>
	/// Initialize must run before any lookup, since _entries is empty until then. Release unhooks
	/// the same three listeners that Initialize adds.
	/// </summary>
	public class MoveInsManager : ISaveLoadProvider, SubManager<SimManager>
	{
		/// <summary>
		/// CanStartAdvertising checks requirements before cost, so an entry that fails both reports
		/// FailedRequirements.
		/// </summary>
		public enum CanStartAdvertisingResult {
			Success,
			FailedCannotAfford,
			FailedRequirements
		}

		public MoveInOutStats stats => _state.stats;

		/// <summary>
		/// Hour of the day at which DoHourlyUpdate triggers ProcessDailyAdds; 0 is the first hour
		/// of each day.
		/// </summary>
		private const int DAILY_ADD_HOUR = 0;

		// Reusable list for checking move-in requirements
		static FeedbackRequirementList tmp_list = new FeedbackRequirementList();

		SimManager _manager = null;
		/// <summary>
		/// Holds one MoveInsEntryStatus per entry id; Load replaces it wholesale.
		/// </summary>
		MoveInsManagerState _state = new MoveInsManagerState();
		/// <summary>
		/// Maps a definition id to its entries: base config entries come first, then mod entries
		/// are appended. FindEntry's backward scan relies on this order.
		/// </summary>
		Dictionary<string, List<MoveInsEntry>> _entries = new Dictionary<string, List<MoveInsEntry>>();

		#region SubManager
		public void Initialize( SimManager manager )
		{
			_manager = manager;

			// We intentionally combine this in Initialize rather than Load/LoadFinished
			// in case we add mods later
			_entries = new Dictionary<string, List<MoveInsEntry>>();
			// RefreshMoveinsEntries uses Dictionary.Add, so the fresh dictionary created just
			// above keeps a repeated Initialize from hitting duplicate keys.
			RefreshMoveinsEntries();

			// The player-created event reaches OnEntityCreated, which reacts only to newly placed
			// empty spaces.
			Game.ctx.events.AddListener( GameEventType.EntityAfterCreatedByPlayer, OnEntityCreated );
			Game.ctx.events.AddListener( GameEventType.GameStartedWithoutLoading, OnFirstInitialization );
			Game.ctx.events.AddListener( GameEventType.GameStartedFinishedLoading, OnLoadedFromFile );
		}

		public void Release()
		{
			Game.ctx.events.RemoveListener( GameEventType.GameStartedFinishedLoading, OnLoadedFromFile );
			Game.ctx.events.RemoveListener( GameEventType.GameStartedWithoutLoading, OnFirstInitialization );
			Game.ctx.events.RemoveListener( GameEventType.EntityAfterCreatedByPlayer, OnEntityCreated );

			DictionaryUtil.Clear( _entries );
			_manager = null;
		}
		#endregion

		/// <summary>
		/// All randomness in this manager draws from the player's RNG fetched under the "moveins"
		/// name.
		/// </summary>
		IRandom GetRng() { return Game.ctx.sim.player.GetRng( "moveins" ); }

		internal void DoMinuteUpdate()
		{
			UpdateAdvertising();
		}

		internal void DoHourlyUpdate()
		{
			// ProcessDailyAdds runs only on the hourly tick that lands on DAILY_ADD_HOUR.
			int curHour = Game.ctx.clock.currentHourOfDay;
			if ( curHour == DAILY_ADD_HOUR ) {
				ProcessDailyAdds();
			}
		}

		void OnEntityCreated( GameEvent gev )
		{
			var created = Game.ctx.entityman.Find( gev.eid );
			// Only templates with an empty-space config are handled; every other created entity is
			// ignored.
			if ( created.config.emptyspace != null ) {
				OnEmptySpaceMoveIn( created );
			}
		}

		void OnFirstInitialization( GameEvent gev )
		{
			// This is when a player is "on deck" and hits new game
			// So we can start the runway of new moveins.
			PrePopulateAdvertising();
		}

		void OnLoadedFromFile( GameEvent gev )
		{
			// Tutorials always start fresh because their scenarios are already pretty deterministic,
			// no need to randomize it.
			if ( Game.serv.tutorial.IsAnyRunning ) {
				// Outside tutorials the loaded _state is kept as-is; in a tutorial the saved
				// results are dropped and re-rolled.
				_state.entries.Clear();
				PrePopulateAdvertising();
			}
		}

		// Shorthand
		EconomySettings settings => Game.serv.globals.settings.economy;

		/// <summary>
		/// Each base definition with a non-null id and entries gets its own list. The entries of
		/// each enabled mod are then appended to the list of the matching definition. A mod whose
		/// movein id has no base definition is skipped, so mods can extend definitions but not add
		/// new ones.
		/// </summary>
		void RefreshMoveinsEntries()
		{
			var settings = this.settings;

			// First add base config
			foreach ( MoveInsDefinition def in settings.moveins ) {
				if ( def != null && def.id != null && def.entries != null ) {
					// The list is copied so that appending mod entries leaves def.entries
					// untouched.
					_entries.Add( def.id, new List<MoveInsEntry>( def.entries ) );
				}
			}

			// Add any mods
			var enabledMods = Game.serv.mods.GetEnabledMods();
			foreach ( var modid in enabledMods ) {
				var modsettings = Game.serv.mods.FindModSettingsOrNull( modid );
				if ( modsettings != null && modsettings.movein != null && modsettings.movein.entries != null
					&& _entries.ContainsKey( modsettings.movein.id ) ) {
					foreach ( MoveInsEntry entry in modsettings.movein.entries ) {
						// Add to end of list so it takes priority when scanning
						DictionaryUtil.Add( _entries, modsettings.movein.id, entry );
					}
				}
			}
		}

		/// <summary>
		/// An instant definition matches only on its instant.id, and its entry list is never
		/// searched. Other definitions match if FindEntry finds the id in their list. The first
		/// match in settings order wins; returns null if none matches.
		/// </summary>
		public MoveInsDefinition FindDefByEntryId( string entryid )
		{
			var settings = this.settings;

			for ( int i = 0, n = settings.moveins.Count; i < n; ++i ) {
				var def = settings.moveins[i];
				if (def.instant != null) {
					if (def.instant.id == entryid) {
						return def;
					}
					continue;
				}

				if (FindEntry(def, entryid) != null) {
					return def;
				}
			}

			return null;
		}

		/// <summary>
		/// Scans definitions in settings order and returns the first entry found. The instant.id
		/// values themselves are not compared here.
		/// </summary>
		public MoveInsEntry FindEntry( string entryid )
		{
			var settings = this.settings;

			for ( int i = 0, n = settings.moveins.Count; i < n; ++i ) {
				var def = settings.moveins[i];
				MoveInsEntry entry = FindEntry( def, entryid );
				if ( entry != null ) {
					return entry;
				}
			}

			return null;
		}

		public MoveInsEntry FindEntry( MoveInsDefinition def, string entryid )
		{
			if ( def == null || def.id == null ) {
				Logger.Error( "Failed to find entry " + entryid + " / " + ( def != null ? "def entries null" : "def null" ) );
				return null;
			}

			var entries = DictionaryUtil.FindOrNull( _entries, def.id );
			if ( entries != null ) {
				for ( int j = entries.Count - 1; j >= 0; --j ) {
					// Scans from the end of the list, so with duplicate ids across base and
					// mods the appended mod entry is found first.
					if ( entries[j].id == entryid ) {
						return entries[j];
					}
				}
			}
			return null;
		}

		public MoveInsEntryStatus FindSavedStatus( string entryid )
		{
			return _state.FindOrMake( entryid );
		}

		/// <summary>
		/// For an instant definition, its candidate list is filled immediately and the tenants
		/// dialog opens for instant.id. Otherwise the ad dialog opens so the player can choose an
		/// entry to advertise.
		/// </summary>
		public void ShowEmptySpaceDialog( Entity e )
		{
			if ( Game.ctx.hud.onetimehints.showing ) {
				Game.ctx.hud.onetimehints.OnCancel();
			}

			// Now see if we're an instant tenant
			var def = FindDefinitionGivenSpaceTypeAndSize( e );
			if ( def.instant != null ) {
				OnEmptySpaceMoveIn( e );
				Game.ctx.hud.tenantsdialog.Show( e, def.instant.id, true );
				return;
			}

			Game.ctx.hud.addialog.Show( e );
		}

		public void HideEmptySpaceDialog( Entity e )
		{
			Game.ctx.hud.tenantsdialog.Hide();
			Game.ctx.hud.addialog.Hide();
		}

		/// <summary>
		/// Matches on the empty space's type and the size of its placement footprint.
		/// </summary>
		public MoveInsDefinition FindDefinitionGivenSpaceTypeAndSize( Entity e )
		{
			EmptySpaceType type = e.config.emptyspace.type;
			GridPos size = e.config.placement.size;
			return FindDefinitionGivenSpaceTypeAndSize( type, size );
		}

		public List<MoveInsEntry> FindMoveInsEntryList( MoveInsDefinition def )
		{
			return def != null ? DictionaryUtil.FindOrNull( _entries, def.id ) : null;
		}

		/// <summary>
		/// Returns the first definition in settings order whose type and size are equal, or null
		/// with a warning.
		/// </summary>
		MoveInsDefinition FindDefinitionGivenSpaceTypeAndSize( EmptySpaceType type, GridPos size )
		{
			var settings = this.settings;

			for ( int i = 0; i < settings.moveins.Count; i++ ) {
				MoveInsDefinition def = settings.moveins[i];
				if ( def.type == type && def.size.Equals( size ) ) {
					return def;
				}
			}

			// Should be setup to not occur ever unless mods destroy the configuration
			Logger.Warning( "Failed to find moveins definition that would match type=" + type + ", size=" + size );
			return null;
		}

		public CanStartAdvertisingResult CanStartAdvertising( string entryid )
		{
			MoveInsEntry entry = FindEntry( entryid );

			// Check requirements
			if (entry.reqs != null && !entry.reqs.AllSatisfied(null)) {
				return CanStartAdvertisingResult.FailedRequirements;
			}

			// Check if we can pay
			Money cost = (Money)entry.cost.Evaluate();
			if ( !_manager.player.CanSpend( cost ) ) {
				return CanStartAdvertisingResult.FailedCannotAfford;
			}

			return CanStartAdvertisingResult.Success;
		}

		/// <summary>
		/// Passes the entry's evaluated cost to the player's DoAdd as a one-time expense tied to e,
		/// then starts the status countdown from the definition's waithours. UpdateAdvertising
		/// rolls the candidates once AdvertisingSecondsLeft reaches zero. No affordability test is
		/// made here; CanStartAdvertising does that.
		/// </summary>
		public void StartAdvertising( string entryid, Entity e )
		{
			MoveInsDefinition def = FindDefByEntryId( entryid );
			MoveInsEntry entry = FindEntry( def, entryid );

			MoveInsEntryStatus pr = FindSavedStatus( entryid );

			Money cost = (Money)entry.cost.Evaluate();
			_manager.player.DoAdd( cost, Reason.OtherOneTimeExpense, e );
			float waithours = def.waithours.Evaluate();
			pr.StartAdvertising( waithours );
		}

		/// <summary>
		/// Only statuses in AdStarted are examined. ComputeAdResults switches them to AdFinished,
		/// so each ad resolves once.
		/// </summary>
		void UpdateAdvertising()
		{
			foreach ( var ps in _state.entries ) {
				MoveInsEntryStatus pr = ps.Value;
				if ( pr.status == MoveInsEntryStatus.AdType.AdStarted ) {
					if ( pr.AdvertisingSecondsLeft() <= 0f ) {
						// Time to compute our results
						ComputeAdResults( pr, ps.Key );
					}
				}
			}
		}

		/// <summary>
		/// Replaces the status of every entry in each non-instant definition with a new one and
		/// rolls its candidates right away, so ads are already finished at game start. An id
		/// repeated in a list is rolled again, and the last roll is kept.
		/// </summary>
		void PrePopulateAdvertising()
		{
			var settings = this.settings;

			// Give every non-instant entry a fresh set of ad results.
			for ( int i = 0, n = settings.moveins.Count; i < n; ++i ) {
				MoveInsDefinition def = settings.moveins[i];
				if ( def.instant != null ) {
					continue;
				}
				var entries = DictionaryUtil.FindOrNull( _entries, def.id );
				if ( entries == null ) {
					continue;
				}
				for ( int j = 0, m = entries.Count; j < m; ++j ) {
					MoveInsEntry e = entries[j];
					MoveInsEntryStatus pr = new MoveInsEntryStatus();
					_state.entries[e.id] = pr;
					ComputeAdResults( pr, e.id );
				}
			}
		}

		/// <summary>
		/// Visits every saved status, including instant ones, which MaybeAddDailyCandidate then
		/// skips.
		/// </summary>
		void ProcessDailyAdds()
		{
			foreach ( KeyValuePair<string, MoveInsEntryStatus> ps in _state.entries ) {
				MoveInsEntryStatus pr = ps.Value;
				MaybeAddDailyCandidate( pr, ps.Key );
			}
		}

		public void OnAdSelected( Entity emptyspace, string entryid )
		{
			Game.ctx.hud.tenantsdialog.Show( emptyspace, entryid, false );
		}

		public void OnReturnToAds( Entity emptyspace )
		{
			Game.ctx.hud.tenantsdialog.Hide();
			Game.ctx.hud.addialog.Show( emptyspace );
		}

		/// <summary>
		/// The cost is the unit template's buildcost evaluated at the empty space's grid position,
		/// so the same unit can cost differently in different spots.
		/// </summary>
		public Money GetMoveInCost( UnitInstanceData unit, Entity emptyspace )
		{
			GridPos gridpos = emptyspace.components.placement.GetGridPosition();
			EntityTemplate template = Game.ctx.entityman.FindTemplate( unit.template );
			return (Money)template.unit.buildcost.Evaluate( gridpos, template, null );
		}

		/// <summary>
		/// Checks affordability first, then requirements. The requirements go through the static
		/// tmp_list, which is cleared after each check so the next caller starts with an empty
		/// list.
		/// </summary>
		public bool CanMoveIn( UnitInstanceData unit, Entity emptyspace )
		{
			Money cost = GetMoveInCost( unit, emptyspace );
			if ( !_manager.player.CanSpend( cost ) ) {
				return false;
			}

			// Check requirements
			MoveInUtil.PopulateMoveInRequirements( unit.FindTemplate(), emptyspace, tmp_list );
			bool valid = tmp_list.AllValid();
			tmp_list.Clear();

			if ( !valid ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// The candidate is removed and the cost charged while the empty space still exists. Then
		/// the space is destroyed, the unit is built on the remembered grid position, and the event
		/// is raised. If CanMoveIn fails, nothing changes and null is returned.
		/// </summary>
		public Entity PerformMoveIn( MoveInsDefinition def, string entryid, UnitInstanceData unit, Entity emptyspace )
		{
			bool valid = CanMoveIn( unit, emptyspace );
			if ( !valid ) {
				Logger.Warning( "No longer possible to move in!" );
				return null;
			}

			// Remove the candidate from our lists
			RemoveFromSavedResults( entryid, unit );

			// Remember area
			GridPos gridpos = emptyspace.data.placement.gridpos;

			EntityTemplate template = Game.ctx.entityman.FindTemplate( unit.template );

			// Spend the money
			Money cost = GetMoveInCost( unit, emptyspace );
			_manager.player.DoAdd( cost, Reason.BuildCost, emptyspace ); // Do before destroying or it will refund to emptyspace
			// The purchase sound plays only for a non-zero cost.
			if ( cost != 0 ) {
				Game.serv.audio.PlayUISFX(UIEffectType.Purchase);
			}

			// Destroy and build the new entity
			Game.ctx.board.DestroyEntity( emptyspace, true );

			// Add new
			Entity built = Game.ctx.board.CreateEntity( template, gridpos, true, null );
			// The unit data comes from the chosen candidate. Its stats are saved at move-in, then
			// building starts, instantly if the placement says it must.
			built.components.unit.PopulateFromRecipe( unit );
			built.components.unit.SaveStatsOnMoveIn();
			built.components.placement.StartBuilding( built.components.placement.NeedsBuiltInstantly() );

			// Raise event
			Game.ctx.events.Send( GameEventType.EntityAfterCreatedByPlayer, built.id, gridpos, null );

			return built;
		}

		/// <summary>
		/// Removal uses List.Remove, so a unit that is not in the list leaves the candidates
		/// unchanged.
		/// </summary>
		void RemoveFromSavedResults( string entryid, UnitInstanceData unit )
		{
			MoveInsEntryStatus pr = _state.FindOrMake( entryid );

			// Remove the candidate from our lists
			pr.candidates.Remove( unit );

			// If we're out of candidates then go back to do not advertising
			if ( pr.candidates.Count == 0 ) {
				pr.status = MoveInsEntryStatus.AdType.NotAdvertising;
			}
		}

		/// <summary>
		/// Resets the entry to NotAdvertising with no candidates and zero ad time, then goes back
		/// from the tenants dialog to the ad dialog for the same space.
		/// </summary>
		public void DeclineAllCandidates( Entity e, string entryid )
		{
			MoveInsEntryStatus pr = _state.FindOrMake( entryid );
			pr.status = MoveInsEntryStatus.AdType.NotAdvertising;
			pr.candidates.Clear();
			pr.adtime = 0f;

			Game.ctx.hud.tenantsdialog.Hide();
			Game.ctx.hud.addialog.Show( e );
		}

		/// <summary>
		/// Compares only footprint size; the space type is matched earlier, when the definition is
		/// chosen.
		/// </summary>
		public static bool CanCandidateOccupyThisSpace( MoveInsDefinition def, EntityTemplate candidate )
		{
			return candidate.placement.size.Equals( def.size );
		}

		/// <summary>
		/// Always ends in AdFinished, even when def or entry is missing and the list stays empty.
		/// </summary>
		public void ComputeAdResults( MoveInsEntryStatus s, string entryid )
		{
			s.candidates.Clear();
			MoveInsDefinition def = FindDefByEntryId( entryid );
			MoveInsEntry entry = FindEntry( def, entryid );
			if ( def != null && entry != null ) {
				s.candidates.AddRange( GenerateCandidatesAll( def, entry ) );
			}
			s.status = MoveInsEntryStatus.AdType.AdFinished;
		}

		/// <summary>
		/// Adds at most one candidate per call, and only while the count is below
		/// floor(maxresults). For example, maxresults 3.7 gives a cap of 3, so a status already
		/// holding 3 candidates is skipped. The add happens when the RNG's float is below
		/// dailyaddprobability (0 if unset). The forceinstantbuild cheat adds regardless of the
		/// roll.
		/// </summary>
		public void MaybeAddDailyCandidate( MoveInsEntryStatus s, string entryid )
		{
			MoveInsDefinition def = FindDefByEntryId( entryid );
			if ( def == null ) {
				Logger.Warning( "Can't find moveins definition for " + entryid );
				return;
			}

			// Skip instant definitions (and those that are somehow missing an entry)
			if ( def.instant != null ) {
				return;
			}
			MoveInsEntry entry = FindEntry( def, entryid );
			if ( def == null || entry == null ) {
				return;
			}

			// If we're full, skip the daily dice roll
			int maxcandidates = (int)Math.Floor( def.maxresults.Evaluate() );
			if ( s.candidates.Count >= maxcandidates ) {
				return;
			}

			// Determin if we have any "MaybeAdd" potential
			float prob = def.dailyaddprobability != null ? def.dailyaddprobability.Evaluate() : 0f;

			// Try a random dice roll to see if we should add
			bool roll = GetRng().GenerateFloat() < prob;
			if (!roll && !Game.serv.globals.settings.cheats.forceinstantbuild) {
				return;
			}

			s.candidates.AddRange( GenerateCandidatesCount( def, entry, 1 ) );
			s.status = MoveInsEntryStatus.AdType.AdFinished;
		}

		/// <summary>
		/// Rolls a count between floor(minresults) and floor(maxresults) inclusive; for example,
		/// min 1.9 and max 3.2 give 1 to 3. If max is below min, a warning is logged and zero
		/// candidates are made.
		/// </summary>
		List<UnitInstanceData> GenerateCandidatesAll( MoveInsDefinition def, MoveInsEntry entry )
		{
			int min = (int)Math.Floor(def.minresults.Evaluate());
			int max = (int)Math.Floor(def.maxresults.Evaluate());
			int genedresults = 0;
			if ( max < min ) {
				Logger.Warning( "Invalid min/max values for " + def.id + " found min=" + min + ", max=" + max );
			} else {
				genedresults = GetRng().Generate( min, max + 1 ); // MideTra range is [min,max)
			}

			return GenerateCandidatesCount( def, entry, genedresults );
		}

		UnitInstanceData MakeInstanceData(EntityTemplate template)
		{
			return UnitInstanceData.Make( template, GetRng() );
		}

		/// <summary>
		/// Picks count templates with replacement, so the same template can appear more than once;
		/// each pick gets its own rolled UnitInstanceData. If there are no templates, the result is
		/// empty whatever the count.
		/// </summary>
		List<UnitInstanceData> GenerateCandidatesCount( MoveInsDefinition def, MoveInsEntry entry, int count )
		{
			List<EntityTemplate> candidatetemplates = PickCandidateTemplates( GetRng(), FindAllCandidateTemplates( def, entry.tags ), count );
			return ListUtil.SelectIntoNewList<EntityTemplate, UnitInstanceData>( candidatetemplates, MakeInstanceData );
		}

		/// <summary>
		/// Instant definitions offer every matching template once, with no random choice among
		/// them.
		/// </summary>
		List<UnitInstanceData> GenerateAllPossibleCandidates( MoveInsDefinition def )
		{
			List<EntityTemplate> alltemplates = FindAllCandidateTemplates( def, def.instant.tags );
			return ListUtil.SelectIntoNewList<EntityTemplate, UnitInstanceData>( alltemplates, MakeInstanceData );
		}

		List<EntityTemplate> PickCandidateTemplates( IRandom rng, List<EntityTemplate> templates, int count )
		{
			List<EntityTemplate> selected = new List<EntityTemplate>();
			if ( templates.Count > 0 ) {
				for ( int i = 0; i < count; ++i ) {
					selected.Add( RandomExtensions.PickElement( rng, templates ) );
				}
			}
			return selected;
		}

		/// <summary>
		/// Unions the templates from each tag, keeping only those whose size fits def. The HashSet
		/// drops templates that carry several of the tags, and the result follows the set's order,
		/// not the tag order.
		/// </summary>
		List<EntityTemplate> FindAllCandidateTemplates( MoveInsDefinition def, TagList tags )
		{
			HashSet<EntityTemplate> found = new HashSet<EntityTemplate>();
			foreach ( string tag in tags ) {
				HashSet<EntityTemplate> templates = Game.ctx.entityman.GetCachedTemplatesByTagUnsafe( tag );
				if ( templates != null ) {
					// Filter non-matches
					IEnumerable<EntityTemplate> filtered = templates.Where( (EntityTemplate tmpl) => { return CanCandidateOccupyThisSpace(def, tmpl); } );

					found.UnionWith( filtered );
				}
			}

			return new List<EntityTemplate>( found );
		}

		/// <summary>
		/// An instant definition with tags gets a rebuilt full candidate list and the
		/// "ui.moveins.hint.c" hint. Everything else, including a missing definition, gets
		/// "ui.moveins.hint.a".
		/// </summary>
		void OnEmptySpaceMoveIn( Entity e )
		{
			// Chance it to find no definition, if it someone got misconfigured due to mods or some sort (e.g., size changed).
			MoveInsDefinition def = FindDefinitionGivenSpaceTypeAndSize( e );
			if ( def != null && def.instant != null && def.instant.tags != null ) {
				RefreshInstantTenantList( def );
				Game.ctx.hud.onetimehints.MaybeShowHintLoc( "ui.moveins.hint.c", 0 );
			} else {
				Game.ctx.hud.onetimehints.MaybeShowHintLoc( "ui.moveins.hint.a", 0 );
			}
		}

		/// <summary>
		/// Overwrites any previous candidates, so the instant list is rebuilt on every call.
		/// </summary>
		void RefreshInstantTenantList( MoveInsDefinition def )
		{
			MoveInsEntryStatus pr = FindSavedStatus( def.instant.id );
			pr.candidates = GenerateAllPossibleCandidates( def );
			pr.status = MoveInsEntryStatus.AdType.AdFinished;
		}

		/// <summary>
		/// Rolls one unit from the template, pushes a MoveInUnitInputMode for it, then hides the
		/// services dialog.
		/// </summary>
		public void StartMovingInService( EntityTemplate template )
		{
			UnitInstanceData unit = UnitInstanceData.Make( template, GetRng() );
			Game.serv.input.Push( new MoveInUnitInputMode( unit, null ) );

			Game.ctx.hud.servicesdialog.Hide();
		}

		#region ISaveLoadProvider

		/// <summary>
		/// Only _state is saved; _entries is rebuilt from settings and mods in Initialize.
		/// </summary>
		public Hashtable Save()
		{
			Hashtable table = new Hashtable();

			table.Add( "state", Game.serv.serializer.Serialize( _state, false ) );

			return table;
		}

		/// <summary>
		/// Without a "state" key the current _state is kept.
		/// </summary>
		public void Load( Hashtable data )
		{
			if ( data.ContainsKey( "state" ) ) {
				_state = Game.serv.serializer.Deserialize<MoveInsManagerState>( data["state"] );
			}
		}

		#endregion
	}
}
