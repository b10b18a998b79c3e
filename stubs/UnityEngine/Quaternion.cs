// Stand-in for Unity's Quaternion: rotations are not modelled, only the identity is named.
namespace UnityEngine
{
    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }
}
