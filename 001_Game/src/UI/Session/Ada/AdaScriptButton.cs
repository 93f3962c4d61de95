/*
 * Holds a script name as a public field on a Unity component.
 */
using UnityEngine;

namespace Game.UI.Session.Ada
{
 	public class AdaScriptButton : MonoBehaviour
	{
        public string ScriptName;
	}
}
