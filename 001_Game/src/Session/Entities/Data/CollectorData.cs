/*
 * Per-entity collector state holding a single stored count.
 */
namespace Game.Session.Entities.Data
{
	public class CollectorData
	{
		public int stored;
	}
}
