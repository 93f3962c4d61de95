/*
 * Tracks one civic meeting through its states. SetMeetingTime schedules it with a day, an hour
 * interval and a count of visitors left to spawn, and the Mark methods advance it. Finishing also
 * zeroes the day, interval and count, and ResetMeetingState returns the status to None.
 */
using Game.Session.Entities.Config;

namespace Game.Session.Entities.Data
{
	public class CivicData
	{
		public MeetingInfo meeting;

		public bool IsMeetingScheduledOrStarted()
		{
			return meeting.status == MeetingStatus.Scheduled || meeting.status == MeetingStatus.Started;
		}

		public void SetMeetingTime(int day, float starthour, float durationhours, int visitors)
		{
			meeting.status = MeetingStatus.Scheduled;
			meeting.day = day;
			meeting.time = DailyInterval.FromStartAndDuration(starthour, durationhours);
			meeting.lefttospawn = visitors;
		}

		public void MarkMeetingAsStarted()
		{
			meeting.status = MeetingStatus.Started;
		}

		public void MarkMeetingAsFinished()
		{
			meeting.status = MeetingStatus.Finished;
			meeting.day = 0;
			meeting.time = new DailyInterval{ from = 0, to = 0 };
			meeting.lefttospawn = 0;
		}

		public void ResetMeetingState()
		{
			meeting.status = MeetingStatus.None;
		}
	}
}
