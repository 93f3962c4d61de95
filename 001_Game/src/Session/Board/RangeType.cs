/*
 * Range kinds for navigation and the five utilities; TOTAL, which is 6, counts them; None, after it, names no range.
 */
namespace Game.Session.Board {
    
    /// Range types representing the kinds of ranges.
    public enum RangeType
    {
        Nav, UtilWater, UtilGas, UtilPower, UtilPhone, UtilCable,
        TOTAL, None
    }
    
    
}
