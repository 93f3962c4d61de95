/*
 * Per-entity path state: broken, open and open-requested flags.
 */
namespace Game.Session.Entities.Data
{
	public class PathData
	{
		public bool broken;
		public bool open;
		public bool openrequested;
	}
}
