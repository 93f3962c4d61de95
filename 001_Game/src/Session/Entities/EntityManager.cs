using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Services;
using Game.Session.Assets;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Util;
using MideTra.SION;
using MideTra.Util;
using UnityEngine;

namespace Game.Session.Entities {
	/// <summary>
	/// Owns the session's entity templates and live entities. Templates are read from the
	/// ENTITIES_RESOURCE file (a table whose "entities" list holds one table per template) and
	/// from each enabled mod's entities; a template naming a parent is the parent's table with the
	/// child's values laid over it. An entity is a game object holding one component per config
	/// its template has, and one data part per component kind that keeps state; the manager
	/// creates, caches, finds, destroys, saves and loads them.
	/// </summary>
	public class EntityManager : BaseManager, ISaveLoadProvider {
		public const string ENTITIES_RESOURCE = "Entities";

		private static readonly FieldInfo[] TEMPLATE_FIELDS = typeof(EntityTemplate).GetFields().Where(f => typeof(BaseConfig).IsAssignableFrom(f.FieldType)).ToArray();

		private Dictionary<string, EntityTemplate> _templates;
		private Dictionary<string, HashSet<EntityTemplate>> _templatesByTag;
		private Dictionary<string, List<EntityTemplate>> _templatesByPrefix;

		private int _nextid;
		private Dictionary<int, Entity> _entities;
		private Dictionary<int, Entity> _units;
		private EntityWithConfigCache<PeepConfig> _peeps;
		private EntityWithConfigCache<DockConfig> _docks;
		private EntityWithConfigCache<HeatmapConfig> _heatmaps;
		private Dictionary<string, HashSet<Entity>> _byTemplate;
		private Dictionary<string, HashSet<Entity>> _unitsByTag;

		public override List<Type> GetManagerDependencies() {
			return new List<Type> { typeof(MaterialManager), typeof(LayoutManager) };
		}

		public override void Initialize(SessionContext ctx) {
			base.Initialize(ctx);
			_nextid = 1;
			_entities = new Dictionary<int, Entity>();
			_units = new Dictionary<int, Entity>();
			_peeps = new EntityWithConfigCache<PeepConfig>();
			_docks = new EntityWithConfigCache<DockConfig>();
			_heatmaps = new EntityWithConfigCache<HeatmapConfig>();
			_byTemplate = new Dictionary<string, HashSet<Entity>>();
			_unitsByTag = new Dictionary<string, HashSet<Entity>>();
			LoadTemplates();
		}

		public override void Release() {
			foreach (var e in _entities.Values.ToList()) {
				DestroyEntity(e, true);
			}
			_templates = null;
			_templatesByTag = null;
			_templatesByPrefix = null;
			base.Release();
		}

		#region Templates

		private void LoadTemplates() {
			var raw = new Dictionary<string, Hashtable>();
			var modids = new Dictionary<string, string>();
			var asset = Resources.Load<TextAsset>(ENTITIES_RESOURCE);
			var file = asset == null ? null : SION.Parse(asset.text) as Hashtable;
			if (file == null) {
				Logger.Error("Failed to load entity templates: " + ENTITIES_RESOURCE);
			} else {
				AddRawTemplates(file["entities"] as ArrayList, null, raw, modids);
			}
			foreach (var mod in Game.serv.mods.GetEnabledMods()) {
				var settings = Game.serv.mods.FindModSettingsOrNull(mod);
				if (settings != null) {
					AddRawTemplates(settings.entities, mod.id, raw, modids);
				}
			}

			_templates = new Dictionary<string, EntityTemplate>();
			_templatesByTag = new Dictionary<string, HashSet<EntityTemplate>>();
			_templatesByPrefix = new Dictionary<string, List<EntityTemplate>>();
			foreach (var name in raw.Keys) {
				var table = Resolve(name, raw, new HashSet<string>());
				var template = table == null ? null : Game.serv.serializer.Deserialize<EntityTemplate>(table);
				if (template == null || template.ident == null) {
					Logger.Error("Failed to make entity template: " + name);
					continue;
				}
				template.ident.modid = modids[name];
				_templates[name] = template;
				if (template.unit != null && template.unit.tags != null) {
					foreach (var tag in template.unit.tags) {
						Bucket(_templatesByTag, tag).Add(template);
					}
				}
			}
		}

		private static void AddRawTemplates(ArrayList list, string modid, Dictionary<string, Hashtable> raw, Dictionary<string, string> modids) {
			if (list == null) {
				return;
			}
			foreach (var item in list) {
				var ident = (item as Hashtable)?["ident"] as Hashtable;
				var name = ident?["template"] as string;
				if (name == null) {
					Logger.Warning("Skipping entity template without ident.template" + (modid == null ? "" : " in mod " + modid));
					continue;
				}
				// A later definition of a name (a mod's) replaces the earlier one.
				raw[name] = (Hashtable)item;
				modids[name] = modid;
			}
		}

		/// <summary>
		/// The template's table laid over its resolved parent's; null for a missing parent or a
		/// parent loop.
		/// </summary>
		private static Hashtable Resolve(string name, Dictionary<string, Hashtable> raw, HashSet<string> seen) {
			Hashtable table;
			if (!raw.TryGetValue(name, out table) || !seen.Add(name)) {
				Logger.Error("Missing or looping entity template parent: " + name);
				return null;
			}
			var parent = (table["ident"] as Hashtable)["parent"] as string;
			if (parent == null) {
				return table;
			}
			var basetable = Resolve(parent, raw, seen);
			return basetable == null ? null : Overlay(basetable, table);
		}

		private static Hashtable Overlay(Hashtable under, Hashtable over) {
			var result = new Hashtable(under);
			foreach (DictionaryEntry kv in over) {
				var a = result[kv.Key] as Hashtable;
				var b = kv.Value as Hashtable;
				result[kv.Key] = (a != null && b != null) ? Overlay(a, b) : kv.Value;
			}
			return result;
		}

		public EntityTemplate FindTemplate(string name) {
			EntityTemplate template = null;
			if (name != null && !_templates.TryGetValue(name, out template)) {
				Logger.Warning("Unknown entity template: " + name);
			}
			return template;
		}

		public IEnumerable<EntityTemplate> FindTemplatesWithConfig<T>() where T : BaseConfig {
			return _templates.Values.Where(t => t.HasConfig<T>());
		}

		public HashSet<EntityTemplate> GetCachedTemplatesByTagUnsafe(string tag) {
			return _templatesByTag.FindOrNull(tag);
		}

		public List<EntityTemplate> GetCachedTemplatesByPrefix(string prefix) {
			List<EntityTemplate> list;
			if (!_templatesByPrefix.TryGetValue(prefix, out list)) {
				list = _templates.Values.Where(t => t.template.StartsWith(prefix, StringComparison.Ordinal)).ToList();
				_templatesByPrefix[prefix] = list;
			}
			return list;
		}

		#endregion

		#region Entities

		public Entity CreateByName(string name, int id = 0) {
			var template = FindTemplate(name);
			if (template == null) {
				Logger.Error("Can't create entity from unknown template: " + name);
				return null;
			}
			return CreateByTemplate(template, id);
		}

		/// <summary>
		/// Makes a new entity with fresh data; id 0 takes the next free id.
		/// </summary>
		public Entity CreateByTemplate(EntityTemplate template, int id = 0) {
			var data = new EntityData();
			FillMissingData(template, data);
			data.ident.id = id != 0 ? id : _nextid++;
			var entity = Create(template, data);
			NotifyAdded(entity, false);
			return entity;
		}

		/// <summary>
		/// Adds a data part for each data kind the template has a config for; identity always.
		/// </summary>
		private static void FillMissingData(EntityTemplate template, EntityData data) {
			if (data.ident == null) {
				data.ident = new IdentityData();
			}
			foreach (var field in typeof(EntityData).GetFields()) {
				var config = typeof(EntityTemplate).GetField(field.Name);
				if (field.GetValue(data) == null && config != null && config.GetValue(template) != null) {
					field.SetValue(data, Activator.CreateInstance(field.FieldType));
				}
			}
		}

		private Entity Create(EntityTemplate template, EntityData data) {
			var entity = new Entity {
				events = new Listeners<EntityEventType>(),
				config = template,
				data = data,
				components = new EntityComponents(),
			};
			entity.go = template.sprite != null ? GameObject.CreatePrimitive(PrimitiveType.Quad) : new GameObject();
			UnityEngine.Object.Destroy(entity.go.GetComponent<Collider>());
			entity.go.name = template.template + "#" + data.ident.id;

			var configs = new List<BaseConfig>();
			foreach (var field in TEMPLATE_FIELDS) {
				var config = field.GetValue(template) as BaseConfig;
				if (config == null) {
					continue;
				}
				var component = (BaseComponent)entity.go.AddComponent(config.GetComponentType());
				typeof(EntityComponents).GetField(field.Name).SetValue(entity.components, component);
				entity.components.all.Add(component);
				configs.Add(config);
			}

			AddToCaches(entity);
			for (int i = 0; i < configs.Count; i++) {
				entity.components.all[i].OnAfterCreated(entity, configs[i]);
			}
			return entity;
		}

		private static void NotifyAdded(Entity entity, bool loaded) {
			foreach (var component in entity.components.all) {
				if (entity.destroyed) {
					break;
				}
				component.OnAfterEntityAdded(loaded);
			}
		}

		/// <summary>
		/// Tells the components, drops the entity from every cache and destroys its game object.
		/// Afterwards entity.destroyed is true and its config is null; its data stays readable.
		/// </summary>
		public void DestroyEntity(Entity entity, bool shutdown) {
			if (entity == null || entity.destroyed) {
				Logger.Warning("Tried to destroy an entity that is " + (entity == null ? "null" : "already destroyed"));
				return;
			}
			foreach (var component in entity.components.all) {
				component.OnBeforeEntityRemoved(shutdown);
			}
			RemoveFromCaches(entity);
			foreach (var component in entity.components.all) {
				component.OnBeforeDestroyed();
			}
			// Inactive, so no component updates between now and the engine's end-of-frame destroy.
			entity.go.SetActive(false);
			UnityEngine.Object.Destroy(entity.go);
			entity.go = null;
			entity.config = null;
			entity.events = null;
		}

		private void AddToCaches(Entity e) {
			var config = e.config;
			_entities[e.id] = e;
			Bucket(_byTemplate, config.template).Add(e);
			_peeps.AddIfConfigPresent(e, config.peep);
			_docks.AddIfConfigPresent(e, config.dock);
			_heatmaps.AddIfConfigPresent(e, config.heatmap);
			if (config.unit != null) {
				_units[e.id] = e;
				if (config.unit.tags != null) {
					foreach (var tag in config.unit.tags) {
						Bucket(_unitsByTag, tag).Add(e);
					}
				}
			}
		}

		private static HashSet<T> Bucket<T>(Dictionary<string, HashSet<T>> cache, string key) {
			HashSet<T> set;
			if (!cache.TryGetValue(key, out set)) {
				set = new HashSet<T>();
				cache[key] = set;
			}
			return set;
		}

		private void RemoveFromCaches(Entity e) {
			var config = e.config;
			_entities.Remove(e.id);
			_byTemplate.FindOrNull(config.template)?.Remove(e);
			_peeps.RemoveIfConfigPresent(e, config.peep);
			_docks.RemoveIfConfigPresent(e, config.dock);
			_heatmaps.RemoveIfConfigPresent(e, config.heatmap);
			if (config.unit != null) {
				_units.Remove(e.id);
				if (config.unit.tags != null) {
					foreach (var tag in config.unit.tags) {
						_unitsByTag.FindOrNull(tag)?.Remove(e);
					}
				}
			}
		}

		/// <summary>
		/// Null when no live entity has this id (0 never has one).
		/// </summary>
		public Entity Find(int id) {
			Entity e;
			return _entities.TryGetValue(id, out e) ? e : null;
		}

		public bool ContainsEntityWithId(int id) {
			return _entities.ContainsKey(id);
		}

		public IEnumerable<Entity> GetAllEntities() {
			return _entities.Values;
		}

		public Dictionary<int, Entity> GetCachedUnitEntitiesUnsafe() {
			return _units;
		}

		public HashSet<Entity> GetCachedPeepEntitiesUnsafe() {
			return _peeps;
		}

		public HashSet<Entity> GetCachedDockEntitiesUnsafe() {
			return _docks;
		}

		public HashSet<Entity> GetCachedHeatmapEntitiesUnsafe() {
			return _heatmaps;
		}

		/// <summary>
		/// Null when no entity of this template was ever made this session.
		/// </summary>
		public HashSet<Entity> GetCachedEntitiesByTemplateUnsafe(string template) {
			return template == null ? null : _byTemplate.FindOrNull(template);
		}

		public HashSet<Entity> GetCachedUnitsByTagUnsafe(string tag) {
			return tag == null ? null : _unitsByTag.FindOrNull(tag);
		}

		/// <summary>
		/// True when an enabled entity of this template exists; disabled ones are build cursors.
		/// </summary>
		public bool UnitExistsByTemplate(string template) {
			var set = GetCachedEntitiesByTemplateUnsafe(template);
			return set != null && set.Any(e => e.enabled);
		}

		#endregion

		#region Save/Load

		/// <summary>
		/// Saves each enabled entity whose template isn't transient, as its template name and data.
		/// </summary>
		public Hashtable Save() {
			var list = new ArrayList();
			foreach (var e in _entities.Values) {
				if (e.enabled && !e.config.ident.transient) {
					var entry = new Hashtable();
					entry["template"] = e.config.template;
					entry["data"] = Game.serv.serializer.Serialize(e.data);
					list.Add(entry);
				}
			}
			var result = new Hashtable();
			result["nextid"] = _nextid;
			result["entities"] = list;
			return result;
		}

		/// <summary>
		/// Recreates the saved entities under their saved ids. Entities made before the load (the
		/// transient ones other managers make while initializing) move to fresh ids if theirs is
		/// taken. Components hear OnAfterEntityAdded(true) once every entity exists.
		/// </summary>
		public void Load(Hashtable data) {
			var list = data == null ? null : data["entities"] as ArrayList;
			if (list == null) {
				return;
			}
			var saved = new List<KeyValuePair<EntityTemplate, EntityData>>();
			foreach (var item in list) {
				var entry = item as Hashtable;
				var template = entry == null ? null : FindTemplate(entry["template"] as string);
				var edata = template == null ? null : Game.serv.serializer.Deserialize<EntityData>(entry["data"]);
				if (edata == null || edata.ident == null || edata.ident.id == 0) {
					Logger.Warning("Skipping unreadable saved entity: " + (entry == null ? null : entry["template"]));
					continue;
				}
				FillMissingData(template, edata);
				saved.Add(new KeyValuePair<EntityTemplate, EntityData>(template, edata));
				_nextid = Math.Max(_nextid, edata.ident.id + 1);
			}
			if (data["nextid"] != null) {
				_nextid = Math.Max(_nextid, Convert.ToInt32(data["nextid"]));
			}

			foreach (var pair in saved) {
				var existing = Find(pair.Value.ident.id);
				if (existing != null) {
					RemoveFromCaches(existing);
					existing.data.ident.id = _nextid++;
					AddToCaches(existing);
				}
			}

			var loaded = saved.Select(pair => Create(pair.Key, pair.Value)).ToList();
			foreach (var e in loaded) {
				NotifyAdded(e, true);
			}
		}

		#endregion
	}
}
