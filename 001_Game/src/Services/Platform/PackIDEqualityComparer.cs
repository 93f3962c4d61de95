/*
 * Compares pack IDs by value and hashes each one as its underlying integer value.
 */
using System.Collections.Generic;

namespace Game.Services.Platform
{
	public class PackIDEqualityComparer : IEqualityComparer<PackID>
	{
		public PackIDEqualityComparer()
		{
		}

		public bool Equals(PackID x, PackID y)
		{
			return x == y;
		}

		public int GetHashCode(PackID obj)
		{
			return (int) obj;
		}
	}
}
