/*
 * Checks the asset side of level generation: which room scenes layouts and level descriptors
 * report, and what they log as invalid. It also covers the level's addressable background entry
 * and its amount repair, and loading a level descriptor through a reference. Further tests ban
 * rooms across runs, keep debug layout connections in step with door edits, and recover lost room
 * references. Rooms, graphs and levels come from the AssetBuilder helpers, which are imported
 * statically.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Generator;
using Magic.Generator.Art;
using Magic.Packages.MagicLoading.Runtime;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Packages.Serialization;
using Magic.SceneManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using static Example.AssetBuilder;
using Orientation = Magic.Generator.Door.Orientation;

namespace Generator.Tests
{
    public class LevelAssetsTests
    {
        [Fact]
        public void ScenesReferencesListValidRoomsAndReportTheOthers()
        {
            RoomDescriptor kept = FourDoorRoom("Listed", 20, 12);
            RoomDescriptor corridor = FourDoorRoom("ListedCorridor", 12, 4);
            LevelLayout layout = ScriptableObject.CreateInstance<LevelLayout>();
            // The list mixes a valid room, a node with no room and a null entry, so both bad
            // indices should appear in the issues.
            layout.rooms = new List<RoomNode> { new RoomNode { roomDesc = kept }, new RoomNode(), null };
            List<object> issues = new List<object>();

            // Only the valid room's scene is returned. The invalid ones go to the issues list as
            // messages naming their index.
            Assert.Equal(new[] { kept.SceneReference }, layout.GetScenesReferences(issues));
            Assert.Equal(new object[] { "Room at index 1 is invalid.", "Room at index 2 is invalid." }, issues);

            RoomTypeDescriptor roomType = RoomType(Node("Listed"), kept);
            // An empty entry inside an otherwise valid type is reported with its index, while the
            // type's good room is still listed.
            roomType.allRooms.Add(new RoomTypeDescriptor.RoomDescAndChances());
            RoomTypeDescriptor broken = RoomType(Node("Broken"));
            // A type with no room list at all is reported as an invalid type at its index in the
            // level, which is 0 here.
            broken.allRooms = null;
            LevelGenerationDescriptor level = Level("ListedLevel", Graph("ListedGraph", LevelNode(roomType.associatedGraphNode)), broken, roomType);
            // The corridor fix's room is listed too, after the scenes from the room types.
            level.corridorFix = RoomType(Node("ListedCorridor"), corridor);
            issues.Clear();

            Assert.Equal(new[] { kept.SceneReference, corridor.SceneReference }, level.GetScenesReferences(issues));
            Assert.Equal(new object[] { "RoomType at index 0 is invalid.", "RoomType ListedType has invalid room at index 1" }, issues);
        }

        [Fact]
        public void LevelDescriptorHoldsItsBackgroundForLoadingAndFixesAmountsOnRefactorization()
        {
            LevelGenerationDescriptor level = ScriptableObject.CreateInstance<LevelGenerationDescriptor>();
            // A level with no default art has no addressable entries.
            Assert.Empty(((IAddressableHolder)level).GetAddressableAssets());

            level.levelArtDescriptors.DefaultData = ScriptableObject.CreateInstance<LevelArtDescriptor>();
            // With default art set, the level exposes exactly one entry: the art's background
            // prefab under the Atlas label.
            AddressableEntry entry = Assert.Single(((IAddressableHolder)level).GetAddressableAssets());
            Assert.Same(level.levelArtDescriptors.DefaultData.backgroundPrefab, entry.Asset);
            Assert.Equal("Atlas", entry.Label);

            // The amounts start at min 2 and max 5. After the refactorization callback, maxAmount
            // reads 2.
            level.spawnCategoryAmounts.Add(new LevelGenerationDescriptor.SpawnCategoryAmount { minAmount = 2, maxAmount = 5 });
            ((IRefactorizationCallback)level).OnRefactorization();
            Assert.Equal(2, level.spawnCategoryAmounts[0].maxAmount);
        }

        [Fact]
        public void AssetReferenceGivesTheDescriptorOnceLoaded()
        {
            LevelGenerationDescriptor level = ScriptableObject.CreateInstance<LevelGenerationDescriptor>();
            string guid = NewGuid();
            Addressables.Catalog[guid] = level;
            AssetReferenceLevelGenDescriptor reference = new AssetReferenceLevelGenDescriptor(guid);

            Assert.Equal(guid, reference.Guid);
            // GetLevelGenDescriptor stays null until the reference is loaded. Here the catalog
            // load completes before the next line, so the same descriptor comes back right after
            // the call.
            Assert.Null(reference.GetLevelGenDescriptor);
            reference.LoadAssetAsync<LevelGenerationDescriptor>();
            Assert.Same(level, reference.GetLevelGenDescriptor);
        }

        [Fact]
        public void RoomsBannedInARunAreLeftOutOfTheNextGeneration()
        {
            RoomTypeDescriptor startType = RoomType(Node("RunStart"), FourDoorRoom("RunStart", 20, 12));
            RoomDescriptor first = FourDoorRoom("RunFirst", 20, 12);
            RoomDescriptor second = FourDoorRoom("RunSecond", 20, 12);
            RoomTypeDescriptor onceType = RoomType(Node("RunOnce"), first, second);
            // The type has two rooms and may use each only once in a run, so the ban list decides
            // which room is picked.
            onceType.onlyOnceInRun = true;
            LevelGraph.LevelNodeData start = LevelNode(startType.associatedGraphNode);
            LevelGraph.LevelNodeData once = LevelNode(onceType.associatedGraphNode);
            Link(start, once);
            LevelGenerator generator = TestHost.Fresh<LevelGenerator>();
            generator.level = Level("RunLevel", Graph("RunGraph", start, once), startType, onceType);
            generator.level.spawnCategoryAmounts = new List<LevelGenerationDescriptor.SpawnCategoryAmount>();
            Application.isPlaying = true;
            List<string> used = new List<string>();
            // Records the scene of room 1, which is the once node's room because room 0 is the
            // start, for each generation.
            void Generate() => generator.GenerateLevel((success, layout) => used.Add(layout.rooms[1].roomDesc.SceneGuid));

            Generate();
            // After one run nothing is banned yet. After the second run the list holds the first
            // run's room, and the second run chose the other room.
            Assert.Empty(generator.GetRunBannedRooms());
            Generate();
            Assert.Equal(new[] { used[0] }, generator.GetRunBannedRooms());
            Assert.NotEqual(used[0], used[1]);

            // Setting the bans by hand leaves only the second room to pick.
            generator.SetRunBannedRooms(new List<string> { first.SceneGuid });
            Generate();
            Assert.Equal(second.SceneGuid, used[2]);
        }

        [Fact]
        public void DebugLayoutMakesAConnectionPerDoorAndFollowsDoorChanges()
        {
            RoomDescriptor room = FourDoorRoom("Debug", 20, 12);
            DebugLevelLayout layout = ScriptableObject.CreateInstance<DebugLevelLayout>();
            layout.rooms = new List<RoomNode> { new RoomNode { roomDesc = room } };

            // InitScenes makes one connection per door, in door order.
            layout.InitScenes();
            List<RoomConnection> connections = layout.rooms[0].connections;
            Assert.Equal(room.doors, connections.Select(connection => connection.connectingDoor));

            // A value set on connection 0 must survive the refreshes below.
            connections[0].otherRoomDoorIndex = 5;
            // Door 3 is removed and door 1 is replaced by an up door, so the refreshed connections
            // follow the new list: left, up, down.
            room.doors.RemoveAt(3);
            room.doors[1] = Door(Orientation.up, 3, 11);
            layout.RefreshDoors();
            Assert.Equal(new[] { Orientation.left, Orientation.up, Orientation.down }, layout.rooms[0].connections.Select(connection => connection.connectingDoor.orientation));
            Assert.Equal(5, layout.rooms[0].connections[0].otherRoomDoorIndex);

            // A door added at the end gets a fourth connection that matches it, and connection 0
            // still keeps its value.
            room.doors.Add(Door(Orientation.right, 19, 2));
            layout.RefreshDoors();
            Assert.True(layout.rooms[0].connections[3].connectingDoor.IsSame(room.doors[3]));
            Assert.Equal(5, layout.rooms[0].connections[0].otherRoomDoorIndex);
        }

        [Fact]
        public void LostRoomReferencesComeBackFromTheLevelDatabase()
        {
            RoomDescriptor room = FourDoorRoom("Refreshed", 20, 12);
            RoomNode node = new RoomNode { roomDesc = room };

            // The first Refresh runs while the room is set. After the reference is cleared, the
            // second Refresh brings back the same descriptor.
            node.Refresh();
            node.roomDesc = null;
            node.Refresh();
            Assert.Same(room, node.roomDesc);

            RoomTypeDescriptor.RoomDescAndChances entry = new RoomTypeDescriptor.RoomDescAndChances(room);
            // The entry's getter still returns the room after its reference is cleared, while an
            // entry built without a room returns null.
            entry.RoomDescriptor = null;
            Assert.Same(room, entry.RoomDescriptor);
            Assert.Null(new RoomTypeDescriptor.RoomDescAndChances().RoomDescriptor);
        }
    }
}
