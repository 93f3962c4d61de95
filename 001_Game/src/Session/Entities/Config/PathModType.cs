/*
 * Names kinds of path modifier; None is zero, the default value.
 */
namespace Game.Session.Entities.Config
{
	public enum PathModType
	{
		None,
		Stairs,
		Escalator,
		Elevator,
		Residential
	}
}
