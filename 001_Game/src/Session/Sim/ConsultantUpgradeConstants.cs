/*
 * Identifier strings for two consultant upgrades, one for building workers and one for service
 * workers.
 */
namespace Game.Session.Sim {
    public static class ConsultantUpgradeConstants {
        public const string BUILDING_WORKERS = "cons-c-4";
        public const string SERVICE_WORKERS = "cons-c-5";
    }
}
