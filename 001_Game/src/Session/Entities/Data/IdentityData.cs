using MideTra.Math;

namespace Game.Session.Entities.Data
{
	public class IdentityData
	{
		public int id;
		public Xorshift rng;
		public string modid = null; // the id of the mod that placed this entity on the map (if any)
		public bool enabled = true;
		/// <summary>
		/// Id zero marks an entity that has no valid identity.
		/// </summary>
		public bool isInvalid { get { return id == 0; } }
		public bool IsModEntity { get { return modid != null; } }
	}
}
