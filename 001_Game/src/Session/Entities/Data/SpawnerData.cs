using System;
using System.Collections.Generic;
using Game.Session.Sim;

namespace Game.Session.Entities.Data
{
	/// <summary>
	/// Per-spawner timer and queue of visitor requests still waiting.
	/// </summary>
	[Serializable] // needed to make Unity print contents of the struct in the Inspector
	public class SpawnerData
	{
		public float spawndelay;
		public bool isspawning;
		public List<VisitorSpawnRequest> pendingrequests = new List<VisitorSpawnRequest>();
		public List<int> currentVisitors = new List<int>();
	}
}
