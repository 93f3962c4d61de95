/*
 * Achievement categories, from daily play, ratings and contracts to loans, mods, template counts
 * and special goals; None is zero, the default.
 */
namespace Game.Services.Settings {
    public enum AchievementType
    {
        None,
        Daily,
        Ratings,
        BoardStats,
        Buzz,
        Contracts,
        Consultants,
        GoldMedals,
        Loans,
        Renovate,
        Mods,
        CountEachTemplate,
        CountTagged,
        SpecialWallpaper,
        SpecialTutorials,
        SpecialAda
    }
}
