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
