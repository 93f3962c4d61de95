/*
 * Unity component that stores a RangeType and an infraconnected flag.
 */
using Game.Session.Board;
using Logger = Game.Logger;
using UnityEngine;

namespace Game.Session.Sim {
	public class PipeContext : MonoBehaviour {
		public RangeType type;
		public bool infraconnected;
	}
}
