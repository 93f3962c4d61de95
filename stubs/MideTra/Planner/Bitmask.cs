/*
 * Replacement for the studio framework's fixed-size bit set.
 */
namespace MideTra.Planner
{
    public class Bitmask
    {
        readonly uint[] _words;
        readonly int _size;

        public Bitmask(int size)
        {
            _size = size;
            _words = new uint[(size + 31) / 32];
        }

        public void Set(int index, bool value)
        {
            if (value) _words[index >> 5] |= 1u << (index & 31);
            else _words[index >> 5] &= ~(1u << (index & 31));
        }

        public bool Get(int index)
        {
            return (_words[index >> 5] & (1u << (index & 31))) != 0;
        }

        public void ClearAll()
        {
            for (int i = 0; i < _words.Length; i++) _words[i] = 0;
        }

        /// <summary>The highest index whose bit equals value, or -1.</summary>
        public int FindMSBIndex(bool value)
        {
            for (int i = _size - 1; i >= 0; i--) if (Get(i) == value) return i;
            return -1;
        }
    }
}
