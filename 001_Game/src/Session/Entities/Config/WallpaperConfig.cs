/*
 * Describes one wallpaper choice: its id, front and side animations, localization key, cost and
 * solid flag. NO_WALLPAPER_ID is null.
 */
namespace Game.Session.Entities.Config {
    public class WallpaperConfig {
        public static readonly string NO_WALLPAPER_ID = null;

        public string id;
        public string animfront;
        public string animside;
        public string lockey;
        public int cost;
        public bool solid = true;
    }
}
