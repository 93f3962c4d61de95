/*
 * A sender manages its receivers through add, remove and remove-all, and OnReceive gets the sender
 * as its argument.
 */
namespace Game.Services {
	public interface IReceiver {
		void OnReceive(ISender sender);
	}

	public interface ISender
	{
        void Send();
        
        void AddReceiver(IReceiver receiver);
        
        void RemoveReceiver(IReceiver receiver);
        
        void RemoveAllReceivers();
    }
}
