using Game.Session.Entities;
using Game.Services.Settings;

namespace Game.Components
{
	/// <summary>
	/// Utility functions to help out with operations on a variety of components.
	/// </summary>
	public static class LayoutUtils
	{
		/// <summary>
		/// Logs and returns null when the unit or its sprite component is missing.
		/// </summary>
		public static LayoutDefinition FindUnitActiveLayout(Entity unit)
		{
			if (unit == null || unit.components.sprite == null)
			{
				Logger.Error("Failed to find sprite component on " + (unit != null ? unit.GetUniqueName() : "unknown"));
				return null;
			}

			return unit.components.sprite.FindActiveLayout();
		}
	}
}
