/*
 * Names what kind of thing is selected; None is zero, the default value.
 */
namespace Game.Session.Entities.Config
{
	public enum SelectionMode
	{
		None,
		Floor,
		Unit,
		Office,
		Service,
		Restaurant,
		NPC,
		Entertainment,
		Infrastructure,
		Support,
		Trash,
		Residence,
		EmptySpace,
		Closet,
		Civic,
		Retail,
		Consultant,
		Deco,
		Spawner
	}
}
