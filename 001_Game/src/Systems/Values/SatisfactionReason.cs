/*
 * Reasons that change a unit's satisfaction: rent, workers, heatmaps, placement, profit,
 * utilities, grime, bins, entity counts, customers, golden age, economy, service load and
 * residents.
 */
using Game.Systems.Values;
using UnityEngine;

namespace Game.Systems.Values {
    public enum SatisfactionReason
    {
        ReasonNone,

        ReasonRent,
        ReasonWorkers,
        ReasonFloorMap,
        ReasonElevatorMap,
        ReasonTrafficMap,
        ReasonPlacementReq,
        ReasonProfitPercent,
        ReasonRegularsVel,
        ReasonNoiseMap,
        ReasonSmellMap,
        ReasonAestheticsMap,

        ReasonUtilsPower,
        ReasonUtilsWater,
        ReasonUtilsGas,
        ReasonUtilsPhone,
        ReasonUtilsCable,

        ReasonGrime,
        ReasonTrashBin,
        ReasonRecyclingBin,

        ReasonEntityCountAtLeast,
        ReasonEntityCountLessThan,
        ReasonEntityCountExactly,
        ReasonCustomerCount,

        ReasonGoldenAge,
        ReasonEconomy,

        ReasonServiceOverloaded,
        ReasonResidents,

        /// <summary>
        /// TOTAL is 28, one past ReasonResidents, so an array of TOTAL elements covers every reason
        /// from ReasonNone onward.
        /// </summary>
        TOTAL
    }

}
