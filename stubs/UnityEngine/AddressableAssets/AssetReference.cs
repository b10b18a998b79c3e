// Stand-in for Unity's AssetReference: an addressable asset by guid, loaded from the host's catalog.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField]
        private string guid;

        private Func<Object> loadedAsset;

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            this.guid = guid;
        }

        public string AssetGUID => guid;

        /// <summary>
        /// The asset loaded through this reference, null before the load and after its release.
        /// </summary>
        public Object Asset => loadedAsset?.Invoke();

        /// <summary>
        /// Completes at once with the catalog's asset for the guid, or with none when the guid is
        /// not in the catalog or the asset is not a T.
        /// </summary>
        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            Addressables.Catalog.TryGetValue(guid ?? "", out Object asset);
            AsyncOperationHandle<TObject> handle = new AsyncOperationHandle<TObject>(asset is TObject typed ? typed : default);
            loadedAsset = () => handle.IsValid() ? handle.Result as Object : null;
            return handle;
        }

        /// <summary>
        /// True when the guid is a well-formed guid, whether or not the catalog holds it.
        /// </summary>
        public bool RuntimeKeyIsValid()
        {
            return Guid.TryParse(guid, out _);
        }
    }
}
