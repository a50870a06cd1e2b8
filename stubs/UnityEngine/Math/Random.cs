// Stand-in for the Unity engine: Random, a seeded xorshift128 generator (deterministic 12345 after a reset). Written from how the game's scripts call it.
namespace UnityEngine
{
    public static class Random
    {
        private struct State
        {
            internal uint s0;
            internal uint s1;
            internal uint s2;
            internal uint s3;
        }

        private static State s_State;

        static Random()
        {
            // Unity seeds this generator from an arbitrary value such as the clock, so its numbers
            // differ between runs; this stub always starts from seed 12345 and repeats the same
            // sequence every run.
            InitState(12345);
        }

        public static void InitState(int seed)
        {
            State st;
            st.s0 = (uint)seed;
            st.s1 = st.s0 * 1812433253u + 1u;
            st.s2 = st.s1 * 1812433253u + 1u;
            st.s3 = st.s2 * 1812433253u + 1u;
            s_State = st;
        }

        internal static void ResetStateInternal()
        {
            InitState(12345);
        }

        private static uint NextUInt()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
            return s_State.s3;
        }

        // 0..1, both ends included.
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // Upper end excluded; equal ends give min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + NextUInt() % (long)(maxExclusive - (long)minInclusive));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - NextUInt() % ((long)minInclusive - maxExclusive));
            }
            return minInclusive;
        }
    }
}
