using UnityEngine;

namespace MideTra {
	/// <summary>
	/// Defines only an empty Start.
	/// </summary>
	public class TestBehavior : MonoBehaviour {
		// Use this for initialization
		void Start () {
			
		}
	}
}
