namespace Game.Session.Entities.Data
{
	public class ResidentData
	{
		public string tmpl; // template for our resident
		public int id; // the ID of the created peep
		public Gender gender = Gender.U; // the gender of the peep we will create
		public bool adult = true; // whether we will spawn a kid, or an adult
	}

	public class ResidentSetData
	{
		public string archetype;
		public int tospawn;
		public System.Collections.Generic.List<ResidentData> peeps;

		public bool ShouldSpawnResidentPeep { get { return tospawn > 0; } }

		/// <summary>
		/// Returns the first resident without a spawned peep (id 0), or -1 when nothing is left to
		/// spawn.
		/// </summary>
		public int FindIndexOfNextResidentToSpawn()
		{
			if (tospawn <= 0)
				return -1;

			for (int i = 0, count = peeps.Count; i < count; i++)
			{
				if (peeps[i].id == 0)
					return i;
			}

			return -1;
		}

		public int CountAdults()
		{
			int count = 0;
			for (int i = 0, icount = peeps.Count; i < icount; i++)
			{
				if (peeps[i].id == 0 || !peeps[i].adult)
					continue;
				count++;
			}

			return count;
		}

		public bool HasChildren()
		{
			for (int i = 0, count = peeps.Count; i < count; i++)
			{
				if (!peeps[i].adult)
					return true;
			}
			return false;
		}
	}

	public class ResidenceData
	{
		public ResidentSetData residents;
	}
}
