/*
 * Names which edges get a border, from none to all around.
 */
using System;

namespace Game.Entities.Config
{
	[Serializable]
	public enum BordersType
	{
		None,
		Around,
		TopBottom,
		TopBottomLeft
	}
}
