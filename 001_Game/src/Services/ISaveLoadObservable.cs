using System.Collections;

namespace Game.Services 
{
    /// An observer that reacts to saving and loading events.
    ///
    /// This can be used for example to reset temporary state or save temporary state
    /// that otherwise would not be covered by the usual saving mechanisms.
    public interface ISaveLoadObserver
    {
        /// Called before the game state is saved.
		void OnBeforeSave();
		
		/// Called after the game state is loaded.
		void OnAfterLoad();
	}

	/// This interface needs to be implemented by all objects that want to load and save
	/// data.
	public interface ISaveLoadProvider
    {
        /// Save the current state to a data structure that will be serialized.
		Hashtable Save();

		/// Restore a provider from its previously saved state.
		void Load(Hashtable data);
	}
}
