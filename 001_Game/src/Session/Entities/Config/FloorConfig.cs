/*
 * Configures a floor entity and maps it to FloorComponent. It holds lists of piece names above and
 * below, a build cost that depends on location, and the wallpapers on offer, which FindWallpaper
 * searches by id.
 */
using System;
using System.Collections.Generic;
using Game.Session.Entities.Components;
using Game.Systems.Values;

namespace Game.Session.Entities.Config {
    public class FloorConfig : BaseConfig {
        public List<string> piecesabove = new List<string>();
        public List<string> ucabove = new List<string>();
        public List<string> piecesbelow = new List<string>();
        public List<string> ucbelow = new List<string>();
        /// <summary>
        /// The cost is a location-based value, so it is evaluated per location rather than stored
        /// as a single number.
        /// </summary>
        public SmartValueLocationBasedConfig floorbuildcost = new SmartValueLocationBasedConfig();
        public List<WallpaperConfig> wallpapers = new List<WallpaperConfig>();

        public FloorConfig() {}

        public override System.Type GetComponentType()
        {
            return typeof(FloorComponent);
        }

        /// <summary>
        /// A linear scan that returns the first wallpaper whose id equals the argument, or null
        /// when none matches. Passing null, the value of NO_WALLPAPER_ID, matches only a wallpaper
        /// whose own id is null.
        /// </summary>
        public WallpaperConfig FindWallpaper(string id)
        {
            for (int i = 0, c = wallpapers.Count; i < c; ++i) {
                if (wallpapers[i].id == id) {
                    return wallpapers[i];
                }
            }
            return null;
        }
    }
}
