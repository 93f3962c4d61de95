/*
 * Golden age states: none, available or active.
 */
namespace Game.Session.Sim {
    public enum GoldenAgeStatus
    {
        None, Available, Active
    }
}
