/*
 * The board's terrain. The first commit names it only in a using alias
 * (Session/Input/MoveInUnitInputMode.cs) and calls no member of it, so it holds none.
 */
namespace Game.Session.Board {
    public class Terrain {
    }
}
