/*
 * Holds an integer base fee and a float rent percentage for evictions.
 */
namespace Game.Session.Entities.Config
{
	public struct EvictionConfig
	{
		public int basefee;

		public float rentpercent;
	}
}
