/*
 * Stands in when no store platform is used: it reports itself active, has no packs, no user ID and
 * no achievements, and setting or clearing achievements does nothing.
 */
using Game.Services.Settings;

namespace Game.Services.Platform
{
	public class NoOpPlatform : PlatformConnector
	{
		public NoOpPlatform()
		{
		}

		public override bool isActive {
			get {
				return true;
			}
		}

		public override bool IsPackInstalled(PackID id)
		{
			return false;
		}

		public override object GetUserPlatformID()
		{
			return null;
		}

		public override void DebugClearAllAchievements()
		{
		}

		public override void SetAchievement(AchievementDefinition def)
		{
		}

		public override bool GetAchievement(AchievementDefinition def)
		{
			return false;
		}
	}
}
