/*
 * Holds a rectangle's four edges; width and height are plain differences between opposite edges.
 */
namespace Game.Session.Board {
public class BoardBoundaries
{
	public int left;
	public int right;
	public int bottom;
	public int top;
	
	public int width
	{
		get { return right - left; }
	}
	
	public int height
	{
		get { return top - bottom; }
	}
}

}
