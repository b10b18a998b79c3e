// Stand-in for Unity's Application: play mode and the project's Assets folder, both set by the host.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying { get; set; }

        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
    }
}
