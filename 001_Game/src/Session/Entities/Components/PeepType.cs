/*
 * Roles a person can have; NotYetComputed is zero, so a fresh field holds it until a role is set.
 */
using Game.Session.Entities.Data;

namespace Game.Session.Entities.Components {
    public enum PeepType
    {
        NotYetComputed,
        Resident,
        Visitor,
        ServiceWorker,
        OfficeWorker,
        OtherWorker,
        Repair,
        Builder
    }
}
