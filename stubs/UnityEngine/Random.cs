// Stand-in for Unity's Random: the engine's shared, unseeded random source.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        /// <summary>
        /// An int from min included to max excluded.
        /// </summary>
        public static int Range(int min, int max) => source.Next(min, max);
    }
}
