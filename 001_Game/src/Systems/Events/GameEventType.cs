/*
 * Game event kinds, grouped by game start, player creation and deletion, paint mode, construction
 * and breakage, apartment moves, trash, goal progress and golden age changes.
 */
using Game.Session.Board;
using Game.Session.Entities;

namespace Game.Systems.Events {
    public enum GameEventType {
        /// <summary>
        /// Only None has an explicit value. The rest count up from it, so inserting a member shifts
        /// every later value.
        /// </summary>
        None = 0,

        GameStartedWithoutLoading,
        GameStartedFinishedLoading,

        EntityAfterCreatedByPlayer,
        EntityBeforeDestroyedByPlayer,
        EntityAfterDestroyedByPlayer,

        DefaultModeAfterStarted,
        PaintModeAfterStarted,
        PaintModeCursorMoved,
        PaintModeBeforeEnded,

        EntityConstructionFinish, 
        EntityBroken,
        EntityUnbroken,

        ApartmentMoveIn,
        ApartmentMoveOut,

        TrashAdded,

        GoalProgress,

        GoldenAgeChanged
    }
}
