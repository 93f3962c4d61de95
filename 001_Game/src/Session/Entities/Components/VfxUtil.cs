using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Util;
using UnityEngine;

namespace Game.Session.Entities.Components {
    /// <summary>
    /// Utilities for particle effects attached to entities or particular areas of the board.
    /// </summary>
    public static class VfxUtil {
        /// <summary>
        /// Maps vfx type to the name of the prefab to load.
        /// </summary>
        private static string GetPrefabName(VfxType type)
        {
            // Only the three listed types have prefabs; any other value logs a warning and yields
            // null, which MakeVfxEmitter then passes straight to Resources.Load.
            switch (type)
            {
                case VfxType.BrokenSmoke: return "Broken FX";
                case VfxType.BuildSmoke: return "Build FX";
                case VfxType.ConstructionSparks: return "Construction FX";
                default:
                    Logger.Warning("Unknown vfx type: " + type);
                    return null;
            }
        }
        /// <summary>
        /// Loads a prefab of a particle system of a particular type, which can be dropped into the game world wherever,
        /// for the purpose of behind-the-scenes visual effects for a subsystem.
        /// To activate it, play it, like so:
        /// ps.Play();
        /// To check if it's still alive, check isPlaying:
        /// if (ps.isPlaying) { ... }
        /// </summary>
        public static GameObject MakeVfxEmitter(VfxType type)
        {
            var res = Resources.Load(GetPrefabName(type));
            // The cast gives null if the loaded prefab is not a GameObject, so callers that use
            // the result directly will fail on a missing or mistyped prefab.
            return Object.Instantiate(res) as GameObject;
        }
        public static void DisableEmitter(ParticleSystem emitter)
        {
            // The emission module is a struct that forwards to the particle system, so setting
            // enabled on this copy still takes effect; live particles are left to finish rather
            // than cleared.
            var m = emitter.emission;
            m.enabled = false;
        }
        private static void SpawnBuildFx(GridPosF pos)
        {
            var worldPos = Game.ctx.board.grid.GridPosFToWorldPos(pos);
            var obj = VfxUtil.MakeVfxEmitter(VfxType.BuildSmoke);
            // Z is forced to 0 whatever the grid gives, so the smoke sits at a fixed depth.
            obj.transform.localPosition = new Vector3(worldPos.x, worldPos.y, 0f);
            var fx = obj.GetComponent<ParticleSystem>();
            fx.Play();
            // The object is destroyed after 2 seconds, so the build smoke effect needs to finish
            // within that time or it is cut off.
            Object.Destroy(obj, 2f);
        }
        /// <summary>
        /// Spawns build FX if the template is configured to insert them, and inserts them in the appropriate positions.
        /// </summary>
        public static void MaybeSpawnBuildFx(EntityTemplate template, GridPos pos)
        {
            if (!template.placement.insertvfx) {
                return;
            }
            var width = template.placement.size.x;
            // One puff every two tiles, centred across the width. Width 4 gives x = 1 and 3; width
            // 3 gives x = 0.5 and 2.5.
            var startx = MathUtil.IsEven(width) ? 1f : 0.5f;
            var x = startx;
            for (; x < width; x += 2f) {
                // The 0.05 vertical offset lifts the smoke slightly off the floor line.
                SpawnBuildFx(((GridPosF)pos).Add(x, 0.05f));
            }
        }
    }
}
