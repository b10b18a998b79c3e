// Stand-in for Unity's AssetReferenceT<T>: an addressable reference meant for assets of one type.
using System;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }
}
