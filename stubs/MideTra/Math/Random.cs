/*
 * Replacement for the studio framework's random generators: seeded and repeatable. Init(seed)
 * restarts a generator, Generate() gives the next 32-bit value, GenerateFloat() one in [0, 1).
 * The ranged forms, PickElement and Shuffle are in RandomExtensions.
 */
namespace MideTra.Math
{
    public interface IRandom
    {
        void Init(uint seed);
        uint Generate();
        float GenerateFloat();
    }

    /// <summary>Shared GenerateFloat: the top 24 bits of Generate() over 2^24.</summary>
    public abstract class RandomBase : IRandom
    {
        public abstract void Init(uint seed);
        public abstract uint Generate();

        public float GenerateFloat()
        {
            return (Generate() >> 8) * (1f / 16777216f);
        }
    }

    /// <summary>Marsaglia's xorshift128, its state spread from the seed by splitmix32.</summary>
    public class Xorshift : RandomBase
    {
        /// <summary>The state; public so the serializer saves and restores it.</summary>
        public uint x, y, z, w;

        public Xorshift() { Init(0); }

        public override void Init(uint seed)
        {
            uint s = seed;
            x = Mix(ref s); y = Mix(ref s); z = Mix(ref s); w = Mix(ref s);
            if ((x | y | z | w) == 0) w = 1;
        }

        static uint Mix(ref uint s)
        {
            uint m = (s += 0x9E3779B9u);
            m = (m ^ (m >> 16)) * 0x85EBCA6Bu;
            m = (m ^ (m >> 13)) * 0xC2B2AE35u;
            return m ^ (m >> 16);
        }

        public override uint Generate()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }
    }

    /// <summary>The TinyMT32 generator of Saito and Matsumoto, with its published default parameters.</summary>
    public class TinyMT : RandomBase
    {
        const uint MAT1 = 0x8f7011ee, MAT2 = 0xfc78ff1f, TMAT = 0x3793fdff;
        readonly uint[] _st = new uint[4];

        public TinyMT() { Init(0); }

        public override void Init(uint seed)
        {
            _st[0] = seed; _st[1] = MAT1; _st[2] = MAT2; _st[3] = TMAT;
            for (uint i = 1; i < 8; i++) {
                uint p = _st[(i - 1) & 3];
                _st[i & 3] ^= i + 1812433253u * (p ^ (p >> 30));
            }
            if ((_st[0] & 0x7fffffff) == 0 && _st[1] == 0 && _st[2] == 0 && _st[3] == 0) {
                _st[0] = 'T'; _st[1] = 'I'; _st[2] = 'N'; _st[3] = 'Y';
            }
            for (int i = 0; i < 8; i++) Next();
        }

        void Next()
        {
            uint y = _st[3];
            uint x = (_st[0] & 0x7fffffff) ^ _st[1] ^ _st[2];
            x ^= x << 1;
            y ^= (y >> 1) ^ x;
            _st[0] = _st[1];
            _st[1] = _st[2];
            _st[2] = x ^ (y << 10);
            _st[3] = y;
            uint mask = (uint)-(int)(y & 1);
            _st[1] ^= mask & MAT1;
            _st[2] ^= mask & MAT2;
        }

        public override uint Generate()
        {
            Next();
            uint t0 = _st[3];
            uint t1 = _st[0] + (_st[2] >> 8);
            t0 ^= t1;
            t0 ^= (uint)-(int)(t1 & 1) & TMAT;
            return t0;
        }
    }

    /// <summary>A stand-in generator that is not random: every draw gives the seed itself, so
    /// the same seed always picks the same element.</summary>
    public class NonRandomMock : RandomBase
    {
        uint _seed;

        public override void Init(uint seed) { _seed = seed; }

        public override uint Generate() { return _seed; }
    }
}
