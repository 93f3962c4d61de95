/*
 * Creates and removes peep entities for visitors, residents and workers. Each spawn method builds
 * a callback that is passed to the board's CreateEntity. The callback writes the peep's work,
 * home, workstation, visit and spawner ids, and gives it a gender, a localized first name and a
 * random palette. SpawnHelper resolves the template, creates the entity and starts its default
 * animation. Every removal goes through one lookup that destroys the entity on the board.
 * CollatePeepThoughts counts, across cached peeps, how many distinct peeps logged each thought.
 */
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Util;
using MideTra.Math;

namespace Game.Session.Sim {
	public class PeepManager : SubManager<SimManager> {
		public PeepManager() {
		}

		public void Initialize(SimManager manager) {
		}

		public void Release() {
		}

		/// <summary>
		/// Each call returns the player's rng registered under this same id, so all visitor genders
		/// draw from one shared stream.
		/// </summary>
		private IRandom GetRng() {
			return Game.ctx.sim.player.GetRng("peepmgr");
		}

		/// <summary>
		/// Places the visitor at its spawner's grid position, shifted along x by xGridOffset. The
		/// spawner id must resolve to an entity that has a placement component.
		/// </summary>
		public Entity SpawnVisitor(string template, int spawnerid, int visitid, float xGridOffset = 0f) {
			Entity spawner = Game.ctx.entityman.Find(spawnerid);
			Board.GridPosF gridPos = (Board.GridPosF)spawner.components.placement.GetGridPosition();
			gridPos.x += xGridOffset;
			System.Action<Entity> proc = delegate(Entity e) {
				if (e != null) {
					CustomizeHelper(e, 0, 0, 0, visitid, spawnerid);
					CustomizeAppearance(e, PeepData.MakeRandomGender(this.GetRng()));
				}
				else {
					Logger.Warning("Can't spawn visitor with unknown template " + template);
				}
			};
			return SpawnHelper(template, proc, gridPos);
		}

		public bool RemoveVisitor(int id) {
			// Visitor removals always pass playerInitiated as true.
			return RemovePeep(id, true);
		}

		public bool RemoveVisitor(Entity visitor) {
			return RemovePeep(visitor.id, true);
		}

		public Entity SpawnResident(Entity home, ResidentData res, int index) {
			var template = res.tmpl;
			System.Action<Entity> proc = delegate(Entity e) {
				if (e != null) {
					CustomizeHelper(e, 0, home.id, index);
					CustomizeAppearance(e, res.gender);
				}
				else {
					Logger.Warning("Can't spawn resident with unknown template " + template);
				}
			};
			return SpawnHelper(template, proc);
		}

		public bool RemoveResident(ResidentData data, bool playerInitiated) {
			return RemovePeep(data.id, playerInitiated);
		}

		public Entity SpawnWorker(Entity work, int index) {
			// Workers cycle through the workplace's templates: with 3 templates, index 4 picks
			// template 1. At least one template is required.
			int variantIndex = index % work.config.workplace.workertemplates.Count;
			string template = work.config.workplace.workertemplates[variantIndex];
			System.Action<Entity> proc = delegate(Entity e) {
				if (e != null) {
					CustomizeHelper(e, work.id, 0, index);
					// Gender comes from the workplace's own rng, not the shared peep manager one.
					CustomizeAppearance(e, PeepData.MakeRandomGender(work.data.ident.rng));
				}
				else {
					Logger.Warning("Can't spawn worker with unknown template " + template);
				}
			};
			return SpawnHelper(template, proc);
		}

		public bool FireWorker(WorkerInstance data, bool playerInitiated) {
			return RemovePeep(data.id, playerInitiated);
		}

		/// <summary>
		/// Returns false and does nothing when no entity has this id.
		/// </summary>
		private bool RemovePeep(int id, bool playerInitiated) {
			var peep = Game.ctx.entityman.Find(id);
			if (peep != null) {
				Game.ctx.board.DestroyEntity(peep, playerInitiated);
				return true;
			}
			return false;
		}

		public WorkerInstance MakeWorkerData(Entity peep, Entity workplace, Entity home) {
			var worker = new WorkerInstance();
			worker.id = peep.id;
			// A missing workplace or home is stored as id 0, the same value the spawn helpers use
			// for no workplace or home.
			worker.workid = (workplace == null) ? 0 : workplace.id;
			worker.homeid = (home == null) ? 0 : home.id;
			return worker;
		}

		private Entity SpawnHelper(string template, System.Action<Entity> proc, Board.GridPos? spawnpos = null) {
			// Without a position, the spawners' default spawn point is used; either way the
			// position is converted to fractional grid coordinates.
			return SpawnHelper(template, proc, (Board.GridPosF)((spawnpos == null) ? Game.ctx.sim.spawners.GetDefaultSpawnPoint() : spawnpos.Value));
		}

		private Entity SpawnHelper(string template, System.Action<Entity> proc, Board.GridPosF spawnpos) {
			var temp = Game.ctx.entityman.FindTemplate(template);
			// An unknown template logs an error and returns null, so callers of the spawn methods
			// can get null back.
			if (temp == null) {
				Logger.Error("Unknown peep template: " + template);
				return null;
			}
			Entity entity = Game.ctx.board.CreateEntity(temp, spawnpos, true, proc);
			entity.components.peep.PlayAnimation(PeepAnim.PeepDefault);
			return entity;
		}

		private void CustomizeHelper(Entity peep, int workid, int homeid, int index, int visitid=0, int spawnerid=0) {
			var data = peep.data.peep;
			data.workid = workid;
			data.homeid = homeid;
			// The index passed by residents and workers is stored as the workstation.
			data.workstation = index;
			data.visitid = visitid;
			data.spawnerid = spawnerid;
		}

		private void CustomizeAppearance(Entity peep, Gender gender, int age=0) {
			var data = peep.data.peep;
			data.gender = gender;
			data.age = 0;
			// Any gender other than F reads the male first-name key.
			data.SetNameEscaped(Services.Loc.Get((gender != Gender.F) ? "firstname.m" : "firstname.f"));
			peep.components.peep.RandomizeColorPalette();
		}

		public List<ThoughtEntry> CollatePeepThoughts() {
			Dictionary<PeepThought, HashSet<int>> dict = new Dictionary<PeepThought, HashSet<int>>();
			foreach (Entity peep in Game.ctx.entityman.GetCachedPeepEntitiesUnsafe()) {
				if (peep.components.peep != null) {
					foreach (PeepLogEntry log in peep.data.peep.log) {
						// Because each thought maps to a set of peep ids, a peep that logs the
						// same thought more than once is counted only once.
						DictionaryUtil.Add(dict, log.thought, peep.id);
					}
				}
			}
			List<ThoughtEntry> list = new List<ThoughtEntry>();
			foreach(KeyValuePair<PeepThought, HashSet<int>> kv in dict) {
				if (kv.Value.Count > 0) {
					list.Add(new ThoughtEntry {
						thought = kv.Key,
						count = kv.Value.Count
					});
				}
			}
			list.Sort(ThoughtEntry.Sort);
			return list;
		}
		
		/// <summary>
		/// Thoughts at or above FindBreakfastOK (10) count as positive (1), at or below
		/// FindBreakfastFail (-10) as negative (-1), anything between as neutral (0).
		/// </summary>
		public int GetThoughtCategory(PeepThought thought) {
			if (thought >= PeepThought.FindBreakfastOK) {
				return 1;
			}
			else if (thought <= PeepThought.FindBreakfastFail) {
				return -1;
			}
			return 0;
		}

		public struct ThoughtEntry : System.IEquatable<PeepManager.ThoughtEntry> {
			public PeepThought thought;
			public int count;
			
			/// <summary>
			/// Sorts descending by count: a.count 5 and b.count 2 give -3, so a sorts first.
			/// </summary>
			public static int Sort(ThoughtEntry a, ThoughtEntry b) {
				return b.count - a.count;
			}

			public bool Equals(ThoughtEntry other) {
				return thought == other.thought && count == other.count;
			}

			public override bool Equals(object obj) {
				if (obj == null || !(obj is ThoughtEntry)) {
					return false;
				}
				return Equals((ThoughtEntry)obj);
			}

			public override int GetHashCode() {
				return (int)thought << 8 + count;
			}
		}
	}
}
