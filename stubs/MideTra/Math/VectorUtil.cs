/*
 * Replacement for the studio framework's vector helpers.
 */
namespace MideTra.Math
{
    public static class VectorUtil
    {
        /// <summary>Euclidean distance, with the y difference scaled by yscale.</summary>
        public static float Distance(float x1, float y1, float x2, float y2, float yscale = 1f)
        {
            float dx = x2 - x1, dy = (y2 - y1) * yscale;
            return (float)System.Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
