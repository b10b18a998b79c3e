using System;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Tells listeners when the loader starts and ends unloading a level.
    /// </summary>
    public static class LoadSchedulerNotifier
    {
        public static event Action OnUnloadStart;
        public static event Action OnUnloadEnd;

        public static void NotifyUnloadStart()
        {
            OnUnloadStart?.Invoke();
        }

        public static void NotifyUnloadEnd()
        {
            OnUnloadEnd?.Invoke();
        }
    }
}
