/*
 * Notification kinds shown for units, plus a record that pairs a notification's Unity object with
 * its definition.
 */
using Game.Services.Settings;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using UnityEngine;

namespace Game.Session.Entities.Components {

    public enum NotifType
    {
        None,

        /// <summary>
        /// Move-in and problem notices start at 5. Utility shortages start at 20 and missing
        /// connections at 30, both in the order power, phone, cable, water, gas.
        /// </summary>
        MoveInOffice = 5,
        MoveInRetail,
        MoveInRestaurant,
        MoveInApartment,
        MoveInPending,
        UnitUpset,

        TrashProblem,
        ServiceOverloaded,

        NotEnoughPower = 20,
        NotEnoughPhone,
        NotEnoughCable,
        NotEnoughWater,
        NotEnoughGas,

        NeedConnPower = 30,
        NeedConnPhone,
        NeedConnCable,
        NeedConnWater,
        NeedConnGas,

        /// <summary>
        /// TOTAL is 35, one past NeedConnGas at 34, so an array of TOTAL elements covers every
        /// value.
        /// </summary>
        TOTAL
    }

    public struct NotifState
    {
        public GameObject go;
        public NotifDefinition def;
    }
}
