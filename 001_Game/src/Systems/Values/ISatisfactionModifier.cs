/*
 * A smart-value modifier that also reports which satisfaction reason it stands for.
 */
namespace Game.Systems.Values {
    public interface ISatisfactionModifier : ISmartValueModifier
    {
        SatisfactionReason GetReason();       
    }
}
