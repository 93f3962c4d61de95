/*
 * Base for store connectors: subclasses supply the pack, user and achievement queries, while
 * Initialize and Release set isInitialized. An override that skips the base call leaves that flag
 * unchanged.
 */
using Game.Services.Settings;

namespace Game.Services.Platform
{
	public abstract class PlatformConnector
	{
		public bool isInitialized {
			get;
			private set;
		}

		public abstract bool isActive {
			get;
		}

		public abstract object GetUserPlatformID();

		public abstract bool IsPackInstalled(PackID id);

		public abstract bool GetAchievement(AchievementDefinition def);

		public abstract void SetAchievement(AchievementDefinition def);

		public abstract void DebugClearAllAchievements();

		public virtual void Initialize()
		{
			isInitialized = true;
		}
		
		public virtual void Release()
		{
			isInitialized = false;
		}
	}
}
