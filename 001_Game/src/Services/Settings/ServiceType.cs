/*
 * Kinds of service a unit can offer; None is zero, the default.
 */
using Game.Session.Sim;
using Game.Systems.Requirements;
using Game.Util;
using UnityEngine;

namespace Game.Services.Settings {
    public enum ServiceType 
    {
        None, OfficeService, ResidentialService, BuildingService
    }
    
}
