/*
 * Keeps revenue counts for today and the two previous days; LogRotate shifts them back one slot.
 */
using Game.Session.Sim;

namespace Game.Session.Entities.Data
{
	public struct DailyRevenues
	{
		public Money revs;
		public int customers;
		public int favoritedby;
		public int buzz;

		public static void DailyReset(ref DailyRevenues data)
		{
			data.revs = 0;
			data.customers = 0;
			data.buzz = 0;
			// favoritedby doesn't reset because it's a running total
		}
	}

	public class ServiceData
	{
		public DailyRevenues today;
		public DailyRevenues yesterday;
		public DailyRevenues daybefore;

		public void LogRotate()
		{
			// Order matters: daybefore takes yesterday before yesterday takes today. Struct copies
			// keep the reset from touching yesterday.
			daybefore = yesterday;
			yesterday = today;

			DailyRevenues.DailyReset(ref today);
		}
	}
}
