// Stand-in for Unity's WaitForSeconds: a coroutine pause in game time, passed over by the stand-in host.
namespace UnityEngine
{
    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
        }
    }
}
