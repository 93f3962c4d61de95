
/*
 * Holds the lot's edges and floor-space cap; a position is inside when left ≤ x < right and bottom
 * ≤ y < top.
 */
namespace Game.Session.Board {
public class LotBoundaries
{
	public int left;
	public int right;
	public int bottom;
	public int top;
	public int floorspacecap;

	public int width
	{
		get { return right - left; }
	}
	
	public int height
	{
		get { return top - bottom; }
	}
	
	public bool IsInsideBoundaries(GridPos pos)
	{
		return pos.x >= left && pos.x < right && pos.y >= bottom && pos.y < top;
	}
}

}
