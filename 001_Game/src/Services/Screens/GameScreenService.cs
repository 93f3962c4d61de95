/*
 * A screen stack that also broadcasts session lifecycle events: OnSessionChange forwards each
 * event to every listener registered in OnSessionEvent.
 */
using Game.Screens;
using MideTra.Collections;
using MideTra.Util;

namespace Game.Services.Screens
{
    public class GameScreenService : SmartStack<GSBase>, MideTra.Services.IService
    {
        public enum SessionEvent
        {
            ContextManagersInitStarting,
            ContextManagersInitCompleted,
            ContextManagersReleaseStarting,
            ContextManagersReleaseCompleted,
        }
        
        public Listeners<SessionEvent> OnSessionEvent;
        
        public void Initialize()
        {
            // OnSessionEvent is null until this runs, so OnSessionChange and Release need
            // Initialize to have been called first.
            OnSessionEvent = new Listeners<SessionEvent>();
        }
        
        public void Release()
        {
            OnSessionEvent.Clear();
        }
        
        public void OnSessionChange(SessionEvent evt)
        {
            OnSessionEvent.Invoke(evt);
        }
    }
}
