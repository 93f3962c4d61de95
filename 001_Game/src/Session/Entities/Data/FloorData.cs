/*
 * Per-entity floor state holding the id of its wallpaper.
 */
namespace Game.Session.Entities.Data
{
	public class FloorData
	{
		public string wallpaperid;
	}
}
