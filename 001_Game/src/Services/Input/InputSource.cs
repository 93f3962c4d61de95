/*
 * Base class for input devices that InputService polls. Initialize stores the service that
 * receives events, Release clears it, and each subclass's Update reads device state and reports
 * through that service.
 */
using UnityEngine;

namespace Game.Services.Input
{
    abstract class InputSource
    {
        protected InputService _service;


        protected InputSource()
        { }

        public virtual void Initialize(InputService service)
        {
            _service = service;
        }

        public virtual void Release()
        {
            _service = null;
        }
        
        /// <summary>
        /// Update will be called by InputService iff Input.Enable is set.
        /// </summary>
        /// <returns>returns true if there were any inputs sent to our IGameInput delegates.</returns>
        public abstract bool Update();

    }
}
