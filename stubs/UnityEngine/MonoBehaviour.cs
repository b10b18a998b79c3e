// Stand-in for Unity's MonoBehaviour: a scripted component, with coroutines and the frame's Start call.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly List<MonoBehaviour> awaitingStart = new List<MonoBehaviour>();

        /// <summary>
        /// Runs the coroutine to its end at once: nested IEnumerators are stepped into, other
        /// yields are passed over.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Lifecycle.RunToEnd(routine);
        }

        internal static void AwaitStart(MonoBehaviour behaviour)
        {
            awaitingStart.Add(behaviour);
        }

        /// <summary>
        /// Plays the start of a frame, as the host's player loop would: Start is called once on
        /// each live, enabled behaviour added since the last frame.
        /// </summary>
        public static void PlayFrameStart()
        {
            MonoBehaviour[] starting = awaitingStart.ToArray();
            awaitingStart.Clear();
            foreach (MonoBehaviour behaviour in starting)
            {
                if (behaviour && behaviour.enabled && behaviour.gameObject.activeSelf)
                {
                    Lifecycle.Call(behaviour, "Start");
                }
            }
        }
    }
}
