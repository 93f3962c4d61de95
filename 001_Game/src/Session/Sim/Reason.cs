/*
 * Reasons money is received or spent: rent and one-time revenue, and operating, build, utility,
 * loan and renovation costs.
 */
using Game.Systems;
using Game.Systems.Events;
using Game.Util;
using UnityEngine.Assertions;

namespace Game.Session.Sim {
    /// The possible reasons for money being received or spent.
    public enum Reason
    {
        RentIncome, Unused, OtherOneTimeRevenue,
        OtherOpx, BuildCost, Utilities, OtherOneTimeExpense,
        LoanPayments, Renovations,
        Debug_give_Money, Debug_remove_Money
    }
    
}
