// Stand-in for Unity's Volume: a post-processing volume that keeps its profile and scope.
namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public bool isGlobal { get; set; }

        public VolumeProfile profile { get; set; }
    }
}
