/*
 * Empty MonoBehaviour; any instance exposes Unity's inherited StartCoroutine to other code.
 */
using UnityEngine; 
using Game.Util;
using Game.Session.Entities.Components;
using Game.Session.Sim;

namespace Game.Services 
{
	public class CoroutineRunner : MonoBehaviour
	{
		public CoroutineRunner() { }
	}
}
