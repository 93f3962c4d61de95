/*
 * Tracks one meeting: its status from None to Finished, its day, its daily time interval and its
 * lefttospawn count.
 */
using Game.Session.Entities.Config;

namespace Game.Session.Entities.Data {
    public enum MeetingStatus
    {
        None, Scheduled, Started, Finished
    }

    public struct MeetingInfo
    {
        public MeetingStatus status;
        public int day;
        public DailyInterval time;
        public int lefttospawn;
    }
}
