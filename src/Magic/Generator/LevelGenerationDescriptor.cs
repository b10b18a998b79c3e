/*
 * Level generation asset holding weighted level graphs, room types, a corridor fix room type,
 * per-category spawn amounts and flag-keyed art descriptors. Every read of AllLevelGraphUnion or
 * AllRoomTypesUnion rebuilds one cached list: the direct entries, then those of each referenced
 * group, then a pass through MagicUtility.RemoveNull. GetScenesReferences walks the merged room
 * types and the corridor fix and gathers the scene of each valid room. It writes a message for
 * each skipped entry into an optional issue list. The asset also handles refactorization callbacks
 * and lists its default background prefab as an Addressable entry.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Generator.Art;
using Magic.Helpers;
using Magic.Logger;
using Magic.Packages.MagicLoading.Runtime;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Packages.Serialization;
using Magic.SceneManagement;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace Magic.Generator
{
	[CreateAssetMenu(menuName = "Magic/Generator/Levels/Create LevelGenerationDescriptor", order = 1000)]
	public class LevelGenerationDescriptor : SerializedScriptableObject, ILevelBag, ILevelGenerator, IRefactorizationCallback, IAddressableHolder
	{
		[System.Serializable]
		public struct LevelGraphAndWeight
		{
			public LevelGraph graph;
			public float weight;
		}

		[System.Serializable]
		public class SpawnCategoryAmount
		{
			[SpawnerCategories] public int category;
			public bool useSpawnChance;

			public int minAmount;
			public int maxAmount;

			public int minAmountPerRoom;
			public int maxAmountPerRoom;
			/// <summary>
			/// New entries default to true; the copy constructor carries the value over.
			/// </summary>
			public bool noLimit = true;

			public SpawnCategoryAmount()
			{
				
			}

			/// <summary>
			/// Copies each of the seven fields from s, so later edits to the copy leave s as it
			/// was; s must not be null.
			/// </summary>
			public SpawnCategoryAmount(SpawnCategoryAmount s)
			{
				this.category = s.category;
				this.minAmount = s.minAmount;
				this.maxAmount = s.maxAmount;
				this.minAmountPerRoom = s.minAmountPerRoom;
				this.maxAmountPerRoom = s.maxAmountPerRoom;
				this.noLimit = s.noLimit;
				this.useSpawnChance = s.useSpawnChance;


			}
		}
		
		[System.Serializable]
		public class Couple : FlagDataCouple<LevelArtDescriptor>
		{
		}

		[System.Serializable]
		public class FlagToData : FlagToDataList<LevelArtDescriptor, Couple>
		{
		}

		public List<LevelGraphAndWeight> weightedGraphList = new List<LevelGraphAndWeight>();
		public List<LevelGraphGroup> levelGraphGroups;

		public List<RoomTypeDescriptor> allUsedRoomTypes = new List<RoomTypeDescriptor>();
		public List<RoomTypeGroup> roomTypeGroups;

		public RoomTypeDescriptor corridorFix;

		public List<SpawnCategoryAmount> spawnCategoryAmounts;
		
		public FlagToData levelArtDescriptors;

		private readonly List<LevelGraphAndWeight> allLevelGraphUnion = new List<LevelGraphAndWeight>();

		/// <summary>
		/// Each read clears and refills the same list instance, so a list a caller got earlier
		/// changes on the next read, and edits to it are lost.
		/// </summary>
		public List<LevelGraphAndWeight> AllLevelGraphUnion
		{
			get {
				RefreshLevelGraphUnion();
				return allLevelGraphUnion;
			}
		}
		
		
		
		private readonly List<RoomTypeDescriptor> allRoomTypesUnion = new List<RoomTypeDescriptor>();

		public List<RoomTypeDescriptor> AllRoomTypesUnion
		{
			get {
				RefreshRoomTypesUnion();
				return allRoomTypesUnion;
			}
		}

		private void RefreshLevelGraphUnion()
		{
			allLevelGraphUnion.Clear();
			// weightedGraphList is added without a null check, so it must hold a list.
			allLevelGraphUnion.AddRange(weightedGraphList);
			if (levelGraphGroups != null)
			{
				foreach (var levelGraphGroup in levelGraphGroups)
				{
					if (levelGraphGroup)
					{
						allLevelGraphUnion.AddRange(levelGraphGroup.levelGraphGroup);
					}
				}
			}

			MagicUtility.RemoveNull(allLevelGraphUnion);
		}

		private void RefreshRoomTypesUnion()
		{
			allRoomTypesUnion.Clear();
			allRoomTypesUnion.AddRange(allUsedRoomTypes);

			if (roomTypeGroups != null)
			{
				foreach (var roomTypeGroup in roomTypeGroups)
				{
					if (roomTypeGroup != null)
					{
						allRoomTypesUnion.AddRange(roomTypeGroup.roomTypeGroup);
					}
					else
					{
						// A null group is logged with the asset's name and skipped, and the
						// remaining groups are still merged.
						Debug.LogError("Null RoomTypeGroup in level " + name);
					}
				}
			}

			MagicUtility.RemoveNull(allRoomTypesUnion);
		}

		private void OnSpawnerListChange()
		{
		}

		private void RefreshCategoryValues()
		{
		}

		/// <summary>
		/// Returns null, not an empty list, when no valid room is found, because output is created
		/// only on the first add; each AllRoomTypesUnion access inside the loop rebuilds the union,
		/// and indexes stay aligned only while the source lists stay unchanged.
		/// </summary>
		public ICollection<SceneReference> GetScenesReferences(List<object> issues = null)
		{
			List<SceneReference> output = null;
			for (int i = 0; i < AllRoomTypesUnion.Count; i++)
			{
				RoomTypeDescriptor toProcess = AllRoomTypesUnion[i];
				// An invalid room type is skipped; a message is added only when the caller passed
				// an issues list.
				if (toProcess == null || toProcess.allRooms == null)
				{
					if (issues != null)
					{
						issues.Add($"RoomType at index {i} is invalid.");
					}
					
					continue;
				}

				for (int j = 0; j < toProcess.allRooms.Count; j++)
				{
					if (toProcess.allRooms[j] == null || toProcess.allRooms[j].RoomDescriptor == null)
					{
						
						if (issues != null)
						{
							issues.Add($"RoomType {AllRoomTypesUnion[i].name} has invalid room at index {j}");
						}
						continue;
					}

					if (output == null)
					{
						output = new List<SceneReference>();
					}
					output.Add(toProcess.allRooms[j].RoomDescriptor.SceneReference);
				}
			}

			
			// When corridorFix is set, its allRooms must be non-null, since it is read without a
			// check.
			if (corridorFix != null)
			{
				for (int i = 0; i < corridorFix.allRooms.Count; i++)
				{
					if (corridorFix.allRooms[i] == null || corridorFix.allRooms[i].RoomDescriptor == null)
					{
						
						if (issues != null)
						{
							issues.Add($"CorridorFix at index {i} is null");
						}
						continue;
					}

					if (output == null)
					{
						output = new List<SceneReference>();
					}
					output.Add(corridorFix.allRooms[i].RoomDescriptor.SceneReference);
				}
			}

			return output;
		}

		/// <summary>
		/// Sets each category's maximum to its minimum, so a range of 2 to 5 becomes 2 to 2;
		/// spawnCategoryAmounts must not be null.
		/// </summary>
		public void OnRefactorization()
		{
			foreach (var spawnCategoryAmount in spawnCategoryAmounts)
			{
				spawnCategoryAmount.maxAmount = spawnCategoryAmount.minAmount;
			}
		}

		/// <summary>
		/// Explicit interface member, so it is only reachable through an IAddressableHolder; it
		/// yields the default art's background prefab tagged "Atlas", or an empty list when any
		/// link in that chain is null.
		/// </summary>
		IEnumerable<AddressableEntry> IAddressableHolder.GetAddressableAssets()
		{
			List<AddressableEntry> output = new List<AddressableEntry>();

			if (levelArtDescriptors != null && levelArtDescriptors.DefaultData != null && levelArtDescriptors.DefaultData.backgroundPrefab != null)
			{
				output.Add(new AddressableEntry(levelArtDescriptors.DefaultData.backgroundPrefab, "Atlas"));
			}

			return output;
		}
	}
}
