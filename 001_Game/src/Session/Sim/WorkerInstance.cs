namespace Game.Session.Sim
{
	/// <summary>
	/// A light wrapper about an entity id that is a worker, used for UI purposes.
	/// </summary>
	public class WorkerInstance
	{
		/// <summary>
		/// Holds plain integer ids only, with no reference to the entity itself.
		/// </summary>
		public int id;
		public int workid;
		public int homeid;
		public int visitid;
	}
}
