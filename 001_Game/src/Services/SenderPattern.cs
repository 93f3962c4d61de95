/*
 * A basic observer pattern: a sender keeps a list of receivers and calls each one on Send.
 * AsyncBarrier subscribes to several senders and sends its own signal once every input has
 * reported. ScenarioService is one such sender, signalling when its definitions have loaded.
 */
using System.Collections.Generic;
using System.Linq;

namespace Game.Services
{
    public interface IReceiver
    {
        void OnReceive(ISender sender);
    }
    
    public interface ISender
    {
        void AddReceiver(IReceiver receiver);
        void RemoveReceiver(IReceiver receiver);
        void RemoveAllReceivers();
    }

    public abstract class AbstractSender : ISender
    {
        /// <summary>
        /// Duplicates are allowed: a receiver added twice is notified twice, and Remove drops only
        /// one occurrence.
        /// </summary>
        private List<IReceiver> _receivers = new List<IReceiver>();

        protected AbstractSender()
        {
        }

        public void Send()
        {
            // make a copy of the receivers since OnReceive() can invoke 
            // RemoveReceiver() and cause the enumerable stream to throw
            var receivers = _receivers.ToList();
            // Because the list is copied first, receivers added during this Send are not called
            // until the next one.
            foreach (var receiver in receivers)
            {
                receiver.OnReceive(this);
            }
        }
        
        public void AddReceiver(IReceiver receiver)
        {
            _receivers.Add(receiver);
        }

        public void RemoveReceiver(IReceiver receiver)
        {
            _receivers.Remove(receiver);
        }

        public void RemoveAllReceivers()
        {
            _receivers.Clear();
        }        
    }
    
    public class AsyncBarrier : AbstractSender, IReceiver
    {
        private List<ISender> _inputs = new List<ISender>();
        
        /// <summary>
        /// With no inputs the barrier never sends by itself, since OnReceive is never called; check
        /// HasPendingInputs for that case.
        /// </summary>
        public AsyncBarrier(IEnumerable<ISender> inputs)
        {
            foreach (var input in inputs)
            {
                _inputs.Add(input);
                input.AddReceiver(this);
            }
        }

        public int CountPendingInputs { get { return _inputs.Count; } }
        public bool HasPendingInputs { get { return _inputs.Count > 0; } }

        public void RemoveAllInputs()
        {
            while (_inputs.Count > 0)
            {
                // Removing from the end avoids index shifting, and each removal also unsubscribes
                // the barrier from that input.
                RemoveInput(_inputs[_inputs.Count-1]);
            }
        }
        
        private void RemoveInput(ISender input)
        {
            input.RemoveReceiver(this);
            _inputs.Remove(input);
        }
        
        public void OnReceive(ISender sender)
        {
            // Each input is unsubscribed when it first reports, so repeated sends from it are not
            // counted. With three inputs, the barrier fires on the third distinct report.
            RemoveInput(sender);
            // The barrier sends exactly once, when the last pending input reports.
            if (_inputs.Count == 0)
            {
                Send();
            }
        }
    }
}
