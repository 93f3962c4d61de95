using UnityEngine;
 
namespace Game.Util
{
    public static class VectorExtensions
    {
        // Adds a vec
        public static Vector2 Add(this Vector2 vec, float x, float y)
        {
            // This Vector3 gets z = 0 and converts implicitly to Vector2 on return, dropping z, so
            // the result is (vec.x + x, vec.y + y).
            Vector3 result = new Vector3(vec.x + x, vec.y + y);
            return result;
        }

        // Adds a vec
        public static Vector3 Add(this Vector3 vec, float x, float y)
        {
            // z is carried over from vec unchanged.
            return new Vector3(vec.x + x, vec.y + y, vec.z);
        }

        // Adds a vec
        public static Vector3 Add(this Vector3 vec, float x, float y, float z)
        {
            return new Vector3(vec.x + x, vec.y + y, vec.z + z);
        }
    }
}
