// Stand-in for UnityEngine.AddressableAssets (Addressables package): assets loaded from Assets/<key>.json, one instance per key.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var k = key is AssetReference r ? r.RuntimeKey : key?.ToString();
            var asset = AssetJson.Load(k, typeof(TObject), out string error);
            // The handle comes back already complete, with the asset loaded synchronously. Real
            // Addressables finishes the load later, and the handle must be awaited or completed
            // before Result is read.
            if (asset is TObject t) return new AsyncOperationHandle<TObject>(t, true);
            Debug.LogError(error ?? $"Asset '{k}' is not a {typeof(TObject).Name}.");
            return new AsyncOperationHandle<TObject>(default, false);
        }

        // Releasing keeps the cached asset (one instance per key for the whole run).
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (handle.op != null) handle.op.released = true;
        }

        internal static void Clear() => AssetJson.ClearCache();
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        public AssetReference(string guid) { m_AssetGUID = guid; }
        internal string RuntimeKey => m_AssetGUID;
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => Addressables.LoadAssetAsync<TObject>(m_AssetGUID);
        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }
}
