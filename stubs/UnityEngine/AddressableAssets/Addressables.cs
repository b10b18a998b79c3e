// Stand-in for Unity's Addressables: the catalog of loadable assets, which the host fills, and their release.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>
        /// Asset guid to the asset a load of that guid gives.
        /// </summary>
        public static Dictionary<string, Object> Catalog { get; } = new Dictionary<string, Object>();

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            handle.Release();
        }
    }
}
