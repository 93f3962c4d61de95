/*
 * Names material sets; Mod is -1 so NONE is zero, the default.
 */
namespace Game.Session.Assets
{
	public enum MaterialName
	{
		Mod = -1,
		NONE,
		HDCom,
		HDRes,
		HDGrime,
		HDWalls,
		HDDecos,
		HDPeeps,
		HDPeepsRes,
		HDTwoFloors,
		Backdrop,
		BackdropBuildings,
		Sky,
		Preorder
	}
}

namespace Game.Session.Assets
{
	/// <summary>
	/// Compares material names by value, for dictionaries keyed by MaterialName.
	/// </summary>
	public class MaterialNameComparer : System.Collections.Generic.IEqualityComparer<MaterialName>
	{
		public bool Equals(MaterialName lhs, MaterialName rhs)
		{
			return lhs == rhs;
		}

		public int GetHashCode(MaterialName name)
		{
			return (int)name;
		}
	}
}
