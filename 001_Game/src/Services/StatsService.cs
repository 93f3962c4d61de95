/*
 * Stand-in for the analytics client (the statistics server is not part of this project): it only
 * writes what it is given to the log, and sends nothing over the network.
 */
using MideTra.Services;

namespace Game.Services
{
    public class StatsService : IService
    {
        public void Initialize()
        {
        }

        public void Release()
        {
        }

        /// <summary>Records an error report made of the given fields.</summary>
        public void LogError(bool fatal, string[] fields)
        {
            UnityEngine.Debug.Log("[stats] error" + (fatal ? " (fatal)" : "") + ": " + string.Join(" | ", fields));
        }
    }
}
