/*
 * Gives each entity a persistent random generator and id-based hashes. On the first add, a seed is
 * mixed from the entity id and the scenario seed and used to start a Xorshift stored in the entity
 * data. The hash methods reseed one shared static generator from the id and a salt, so the same id
 * and salt give the same value.
 */
using Game.Session.Entities.Config;
using MideTra.Math;

namespace Game.Session.Entities.Components
{
	public class IdentityComponent : BaseComponent
	{
		public IdentityConfig config { get { return _baseConfig as IdentityConfig; } }

		static TinyMT        tmp_rng = new TinyMT();
		static IRandom       s_rand  = new TinyMT();

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
			var data = entity.data.ident;
			// The generator is built only when the data has none, so an entity whose data already
			// holds a generator keeps it.
			if (data.rng == null) {
				// only init the random number gen once.
				data.modid = config.modid;
				uint k = (uint)entity.id ^ Game.ctx.scenario.rngseed;
				tmp_rng.Init(k);
				uint s = tmp_rng.Generate();
				data.rng = new Xorshift();
				data.rng.Init(s);
			}
		}

		static void InitSRand(int id, uint salt) {
			// Folds the salt's low half into its high half before mixing it with the id.
			uint flip = salt ^ (salt << 16);
			uint value = (uint)id ^ flip;
			s_rand.Init(value);
		}

		public static uint Hash(uint value) {
			s_rand.Init(value);
			return s_rand.Generate();
		}

		public float ConvertIdToHashFloat(uint salt = 0) {
			InitSRand(entity.id, salt);
			return s_rand.GenerateFloat();
		}

		public uint ConvertIdToHashUInt(uint salt = 0) {
			InitSRand(entity.id, salt);
			return s_rand.Generate();
		}

		public float ConvertIdToHashFloat(RandomRangeF range, uint salt = 0) {
			InitSRand(entity.id, salt);
			return s_rand.Generate(range);
		}
	}
}
