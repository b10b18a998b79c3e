// Stand-in for Unity's VolumeProfile: a post-processing settings asset, rendered by nothing.
namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
    }
}
