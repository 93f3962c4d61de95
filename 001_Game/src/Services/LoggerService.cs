/*
 * Routes logged warnings and errors to an in-game popup and, as a trace entry with the version and
 * build string, to statistics. The callbacks do nothing before Game.serv exists and skip whichever
 * of log or stats is absent.
 */
using Game.Services;
using Game.UI.Popups;
using MideTra.Services;

namespace Game.Services
{
	internal static class LoggerCallbacks
	{
		public static void DisplayWarning(object message)
		{
			if (Game.serv == null) return;
			if (Game.serv.log != null) {
				Game.serv.log.ShowInUI(LoggerLevel.WARNING, "Warning: " + message);
			}
			if (Game.serv.stats != null) {
				Game.serv.stats.LogError(true, new string[] { "trace",
			                             "warning", Game.settings.GetVersionAndBuildString(), message.ToString() });
			}
		}

		public static void DisplayError(object message)
		{
			if (Game.serv == null) return;
			if (Game.serv.log != null) {
				Game.serv.log.ShowInUI(LoggerLevel.ERROR, "ERROR: " + message);
			}
			if (Game.serv.stats != null) {
				Game.serv.stats.LogError(true, new string[] { "trace",
			                             "error", Game.settings.GetVersionAndBuildString(), message.ToString() });
			}
		}
	}

	public class LoggerService : IService
	{
		public LoggerLevel Level = LoggerLevel.WARNING;

		public bool ModdingLogEnabled {
			get;
			set;
		}

		public LoggerService()
		{
		}

		public void Release()
		{
		}

		public void ShowInUI(LoggerLevel level, string message)
		{
			if (Game.serv.dialogs == null || Loc.instance == null) {
				return;
			}
			// Levels below Level are dropped; with the default WARNING, only warnings and above
			// reach the popup.
			if (level < Level) {
				return;
			}
			// Popups appear only in the editor or with the modding log on; the statistics
			// reporting in the callbacks does not depend on this.
			bool enabled = Game.settings.isEditor || ModdingLogEnabled;
            if (!enabled) {
                return;
            }

			OkPopup.Show(message, null);
		}
	}
}
