/*
 * Wraps an Addressables reference typed to LevelGenerationDescriptor and keyed by a GUID, exposing
 * the GUID and the referenced asset cast to that type, or null when it is not one.
 */
using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Magic.Generator
{
	[System.Serializable]
	public class AssetReferenceLevelGenDescriptor : AssetReferenceT<LevelGenerationDescriptor>
	{
		public string name;

		public AssetReferenceLevelGenDescriptor(string guid) : base(guid)
		{
			RefreshName(guid);
		}

		public LevelGenerationDescriptor GetLevelGenDescriptor
		{
			get
			{
				return Asset as LevelGenerationDescriptor;
			}
		}

		public string Guid
		{
			get
			{
				return AssetGUID;
			}
		}

		public void RefreshName(string guid)
		{
		}
	}
}
