// Stand-in for Unity's WaitForSecondsRealtime: a coroutine pause in real time, passed over by the stand-in host.
namespace UnityEngine
{
    public class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time)
        {
        }
    }
}
