/*
 * Loads and serves the rendering materials and sprite atlases for a session. Initialize builds the
 * lookup tables, creates a fallback material, then loads the built-in table and the atlas images
 * of each enabled mod. GetMaterial, GetAtlas and GetSprite read those tables afterwards, so they
 * depend on Initialize having run. Built-in content is keyed by MaterialName. Mod content, chosen
 * when the name is MaterialName.Mod, is keyed first by mod id and then by atlas image name.
 * Release destroys the materials made at runtime and empties every table.
 */
using Game.Services.Platform;
using Game.Session.Entities.Config;
using Game.Util;
using MideTra.Utils;
using System.Collections.Generic;

namespace Game.Session.Assets {
	public class MaterialManager : BaseManager {
		/// <summary>
		/// Resource name of the base material that both the fallback material and every mod
		/// material are copied from.
		/// </summary>
		private const string MODS_MATERIAL_PREFAB = "Mods Material";

		// Material are always pulled from the main game resources bundle. Preview materials do not go here,
		// only content that may appear in-game while it shares a resource bundle with the preview that must
		// appear in the previews.
		//
		// Preview Bundles do not typically need to appear in this list even if they use the same
		// materials & atlases as in-game content.
		private static Dictionary<MaterialName, ResourceConfig> BUILTIN_ATLASES = new Dictionary<MaterialName, ResourceConfig> (new MaterialNameComparer ()) {
			{ MaterialName.HDCom, new ResourceConfig {
				material = "HDComMaterial",
				atlasjson = "HDCom_Config",
				scale = 2
			} },
			{ MaterialName.HDRes, new ResourceConfig {
				material = "HDResMaterial",
				atlasjson = "HDRes_Config",
				scale = 2
			} },
			{ MaterialName.HDGrime, new ResourceConfig {
				material = "HDGrimeMaterial",
				atlasjson = "HDGrime_Config",
				scale = 2
			} },
			{ MaterialName.HDWalls, new ResourceConfig {
				material = "HDWallsMaterial",
				atlasjson = "HDWalls_Config",
				scale = 2
			} },
			{ MaterialName.HDDecos, new ResourceConfig {
				material = "HDDecosMaterial",
				atlasjson = "HDDecos_Config",
				scale = 2
			} },
			{ MaterialName.HDPeeps, new ResourceConfig {
				material = "HDPeepsMaterial",
				atlasjson = "HDPeeps_Config",
				scale = 2
			} },
			{ MaterialName.HDPeepsRes, new ResourceConfig {
				material = "HDPeepsResMaterial",
				atlasjson = "HDPeepsRes_Config",
				scale = 2
			} },
			{ MaterialName.HDTwoFloors, new ResourceConfig {
				material = "HDTwoFloorsMaterial",
				atlasjson = "HDTwoFloors_Config",
				scale = 2
			} },
			{ MaterialName.Backdrop, new ResourceConfig {
				material = "BackdropsMaterial",
				atlasjson = "Backdrops_Config",
				scale = 2
			} },
			{ MaterialName.BackdropBuildings, new ResourceConfig {
				material = "BackdropBuildingsMaterial",
				atlasjson = "Backdrops_Config",
				scale = 2
			} },
			{ MaterialName.Sky, new ResourceConfig {
				material = "SkyMaterial",
				atlasjson = "Sky_Config"
			} },
			{ MaterialName.Preorder, new ResourceConfig {
				material = "PreorderMaterial",
				atlasjson = "Preorder_Config",
				scale = 2,
				pack = PackID.Preorder
			} }
		};

		/// <summary>
		/// Created and initialized in Initialize, then released and nulled in Release; nothing else
		/// in this class reads it.
		/// </summary>
		public MideTra.Utils.ObjectPool<AnimationState> animStates;
		private Dictionary<MaterialName, UnityEngine.Material> _materials;
		private Dictionary<MaterialName, Atlas> _atlases;
		/// <summary>
		/// Outer key is the mod id and inner key is the atlas image name; _modatlases uses the same
		/// two-level layout.
		/// </summary>
		private Dictionary<string, Dictionary<string, UnityEngine.Material>> _modmaterials;
		private Dictionary<string, Dictionary<string, Atlas>> _modatlases;
		/// <summary>
		/// Returned by GetMaterial whenever a lookup misses.
		/// </summary>
		private UnityEngine.Material _fallbackMaterial;

		public override List<System.Type> GetManagerDependencies() {
			// No dependencies are declared, so base.Initialize has nothing to verify for this
			// manager.
			return new List<System.Type> { };
		}

		public override void Initialize(SessionContext ctx) {
			base.Initialize(ctx);
			_materials = new Dictionary<MaterialName, UnityEngine.Material>(new MaterialNameComparer());
			_atlases = new Dictionary<MaterialName, Atlas>(new MaterialNameComparer());
			_modmaterials = new Dictionary<string, Dictionary<string, UnityEngine.Material>>();
			_modatlases = new Dictionary<string, Dictionary<string, Atlas>>();
			animStates = new ObjectPool<AnimationState>();
			animStates.Initialize();
			// The fallback is created before the built-in and mod loads, so it exists before any
			// lookup can miss.
			InitializeFallbackAssets(ref _fallbackMaterial);
			LoadBuiltins();
			LoadMods();
		}

		/// <summary>
		/// The fallback and mod materials were created here rather than loaded, so they are destroyed
		/// explicitly; the built-in materials are only dropped from the dictionaries.
		/// </summary>
		public override void Release() {
			UnityEngine.Object.Destroy(_fallbackMaterial);
			_fallbackMaterial = null;
			animStates.Release();
			animStates = null;
			foreach (var modmats in _modmaterials.Values) {
				foreach (var modmat in modmats.Values) {
					UnityEngine.Object.Destroy(modmat);
				}
			}
			DictionaryUtil.Clear(_modmaterials);
			DictionaryUtil.Clear(_modatlases);
			_materials.Clear();
			_atlases.Clear();
			base.Release();
		}

		private void LoadBuiltins() {
			foreach (var pair in BUILTIN_ATLASES) {
				var name = pair.Key;
				var rc = pair.Value;

				// Only load this content if the corresponding pack is installed
				if (rc.pack != PackID.None && !Game.serv.platform.handler.IsPackInstalled(rc.pack)) {
					continue;
				}

				// Load the material
				if (rc.material != null) {
					var mat = UnityEngine.Resources.Load(rc.material) as UnityEngine.Material;
					// On failure nothing is stored under this name, so GetMaterial will hand out
					// the fallback material for it.
					if (mat != null)
						_materials[name] = mat;
					else
						Logger.Error("Failed to load material: " + name);
				}

				// Load the atlas
				if (rc.atlasjson != null) {
					var atlas = ResourceUtil.LoadParseAndDeserialize<Atlas>(rc.atlasjson, ResourceType.JSONFile);
					if (atlas != null) {
						// Scale comes from the table; the Sky entry sets none and keeps whatever
						// default ResourceConfig gives. Backdrop and BackdropBuildings name the
						// same atlas file, which is loaded once for each entry.
						atlas.scale = rc.scale;
						_atlases[name] = atlas;
					} else
						Logger.Error("Failed to load atlas: " + name);
				}
			}
		}

		/// <summary>
		/// For a Mod name the lookup keys are the entity's mod id and the sprite name, which for
		/// mod content is the atlas image name. A miss logs a warning and yields the fallback;
		/// Preorder misses are silent because that entry is absent when its pack is not installed.
		/// </summary>
		public UnityEngine.Material GetMaterial(MaterialName name, EntityTemplate config, string spritename) {
			UnityEngine.Material m = null;
			if (name != MaterialName.Mod) {
				m = _materials.FindOrNull(name);
			} else {
				m = _modmaterials.FindOrNull(config.ident.modid, spritename);
			}

			//always return a valid material
			if (m == null) {
				if (name != MaterialName.Preorder) {
					Logger.Warning("Can't find material named " + name + "/" + config.template + "/" + spritename);
				}
				m = _fallbackMaterial;
			}

			return m;
		}

		/// <summary>
		/// Same lookup as GetMaterial, but there is no fallback atlas, so a miss returns null and
		/// callers must check for it.
		/// </summary>
		public Atlas GetAtlas(MaterialName name, EntityTemplate config, string spritename) {
			Atlas a = null;

			if (name != MaterialName.Mod) {
				a = _atlases.FindOrNull(name);
			} else {
				a = _modatlases.FindOrNull(config.ident.modid, spritename);
			}

			if (a == null && name != MaterialName.Preorder) {
				Logger.Warning("Can't find atlas named " + name + "/" + config.template + "/" + spritename);
			}

			return a;
		}

		public SpriteDefinition GetSprite(MaterialName atlasname, EntityTemplate config, string spritename) {
			Atlas atlas = GetAtlas(atlasname, config, spritename);
			// A mod atlas holds one frame keyed by its image name, so the sprite name that
			// selected the atlas also finds its frame.
			return atlas == null ? null : atlas.frames.FindOrWarn (spritename, "Can't find sprite named");
		}

		private void InitializeFallbackAssets(ref UnityEngine.Material material) {
			// 8x8 RGBA32 texture without mipmaps; its pixels are never written here.
			UnityEngine.Texture2D texture = new UnityEngine.Texture2D(8, 8, UnityEngine.TextureFormat.RGBA32, false);
			UnityEngine.Material prefab = UnityEngine.Resources.Load(MODS_MATERIAL_PREFAB) as UnityEngine.Material;
			// Copying the prefab keeps the mainTexture assignment off the shared resource.
			material = new UnityEngine.Material(prefab);
			material.mainTexture = texture;
		}

		private void LoadMods() {
			// Loaded once and copied for each atlas image below.
			var basemat = UnityEngine.Resources.Load(MODS_MATERIAL_PREFAB) as UnityEngine.Material;
			var mods = Game.serv.mods.GetEnabledMods();
			foreach (var mod in mods) {
				// Gets this mod's inner table, creating it on first use.
				var materials = _modmaterials.FindOrMakeSubDictionary(mod.id);
				var atlases = _modatlases.FindOrMakeSubDictionary(mod.id);

				var atlases_images = Game.serv.mods.LoadAllAtlases(mod);
				foreach (var atlasimg in atlases_images) {
					// Load the material
					var mat = new UnityEngine.Material(basemat);
					mat.mainTexture = atlasimg.texture;
					// A second image with the same name in one mod replaces the earlier entry.
					materials[atlasimg.name] = mat;

					// Load the atlas.  The classback assumes that textures have a 1x scale
					// and doesn't need atlases, so just use a trivial atlas here.
					var bounds = new Bounds {
						x = 0,
						y = 0,
						w = atlasimg.texture.width,
						h = atlasimg.texture.height
					};
					var def = new SpriteDefinition { frame = bounds };
					// Scale 2 matches the HD built-in entries.
					var atlas = new Atlas { 
						frames = new Dictionary<string, SpriteDefinition> { { atlasimg.name, def } },
						scale = 2
					};
					atlases[atlasimg.name] = atlas;
				}
			}
		}
	}
}
