/*
 * Chooses which players send remote logs: those whose user id is a multiple of logmod.
 */
namespace Game.Services.Settings
{
    public class RemoteSettingsDefinition
    {
		public int logmod;
		public bool logerrors;

		public bool isValidForPlayer(int userid) {
			// The zero check short-circuits, so the modulo never runs with logmod 0; logmod 10
			// accepts ids 0, 10 and 20.
			return ( logmod != 0 ) && ( userid % logmod ) == 0;
		}
	}
}
