/*
 * Replacement for the studio framework's random ranges, read from data as { from: 1, to: 3 }
 * (optionally step and dist). Both ends are included. A step quantizes the result to from + k * step
 * (for RandomRange a step of 0 counts as 1; for RandomRangeF 0 means continuous). The Normal
 * distribution is bell-shaped over the same ends (the mean of three uniform draws).
 */
namespace MideTra.Math
{
    public enum RandomDistribution { Uniform, Normal }

    public class RandomRange
    {
        public int from;
        public int to;
        public byte step = 1;
        public RandomDistribution dist;

        public RandomRange() { }

        public RandomRange(int from, int to, RandomDistribution dist = RandomDistribution.Uniform)
        {
            this.from = from; this.to = to; this.dist = dist;
        }

        public RandomRange(int from, int to, byte step)
        {
            this.from = from; this.to = to; this.step = step;
        }
    }

    public class RandomRangeF
    {
        public float from;
        public float to;
        public byte step;
        public RandomDistribution dist;

        public RandomRangeF() { }

        public RandomRangeF(float from, float to, RandomDistribution dist = RandomDistribution.Uniform)
        {
            this.from = from; this.to = to; this.dist = dist;
        }

        public RandomRangeF(float from, float to, byte step)
        {
            this.from = from; this.to = to; this.step = step;
        }
    }
}
