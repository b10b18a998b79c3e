/*
 * An asset holding one room type: its weighted candidate rooms and its rules for spawn categories.
 * Its choosers each pick a room by weighted roulette from a caller-supplied `System.Random`. Each
 * first computes the total weight of the rooms that pass a filter, then draws a target in [0,
 * total) and walks `allRooms` in order, adding the same rooms' weights until the running sum
 * passes the target. The filter used for the sum and for the walk must stay identical, or the
 * target can fall outside the rooms actually visited. Most paths first call `RemoveNullDesc`,
 * which prunes broken entries from the asset's own lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Generator.Art;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.SceneManagement;
using UnityEngine;
using UnityEngine.Serialization;

namespace Magic.Generator
{
    [CreateAssetMenu(menuName = "Magic/Generator/Levels/Create RoomTypeDescriptor", order = 1000)]
    public class RoomTypeDescriptor : ScriptableObject, ILevelGenerator
    {
        /// <summary>
        /// One candidate room. It keeps a direct reference plus the scene guid, so the reference
        /// can be found again through `LevelDatabase` when it is lost.
        /// </summary>
        [Serializable]
        public class RoomDescAndChances
        {
            [FormerlySerializedAs("descriptor")] [ImportantField] 
            [SerializeField, HideInInspector] private RoomDescriptor roomDescriptor;
            [SerializeField, HideInInspector] private string sceneGuid;

            public RoomDescriptor RoomDescriptor
            {
                get
                {
                    // If the lookup also gives null, null is returned and the lookup is tried
                    // again on the next access.
                    if (roomDescriptor == null)
                    {
                        roomDescriptor = LevelDatabase.GetDescriptor<RoomDescriptor>(sceneGuid);
                        if (roomDescriptor != null)
                        {
                            Debug.Log($"RTD - Update RoomDescriptor with scene guid. (Name={roomDescriptor.name}, GUID={sceneGuid})");
                        }
                    }

                    return roomDescriptor;
                }
                set
                {
                    roomDescriptor = value;
                    // Assigning null leaves the old guid in place, so the next read can resolve
                    // that room again.
                    if (roomDescriptor != null)
                    {
                        sceneGuid = roomDescriptor.SceneGuid;
                    }
                }
            }
            /// <summary>
            /// A relative weight: a room with weight 3 is picked three times as often as one with
            /// weight 1 from the same filtered set.
            /// </summary>
            [FormerlySerializedAs("chancesToBeChosen")]
            public float weight = 1;
            [RoomCategories]
            public int category = RoomCategories.None;
            [FormerlySerializedAs("onlyOnce")]
            public bool once = false;

            public RoomDescAndChances()
            {
                weight = 1;
                category = RoomCategories.None;
                roomDescriptor = null;
            }
            /// <summary>
            /// `rd` must be non-null. The guid is read back through the property, which returns
            /// `rd` here, and a null `rd` would be dereferenced.
            /// </summary>
            public RoomDescAndChances(RoomDescriptor rd)
            {
                weight = 1;
                category = RoomCategories.None;
                roomDescriptor = rd;
                sceneGuid = RoomDescriptor.SceneGuid;
            }
        }
        /// <summary>
        /// A category together with a count, listed in `mustSpawnCategories`.
        /// </summary>
        [Serializable]
        public class CategoryAndCount
        {
            [RoomCategories]
            public int category;
            public int count = 0;
        }
        /// <summary>
        /// A category with an inspector weight of 1 to 10, listed in `weightedCategories`.
        /// </summary>
        [Serializable]
        public class CategoryAndWeight
        {
            [RoomCategories]
            public int category;
            [Range(1, 10)]public int weight;
            public bool onlyOnce = false;
        }
        /// <summary>
        /// When true, `ChooseCorridor` never returns the same corridor as the `lastCorridor` it is
        /// given.
        /// </summary>
        [FormerlySerializedAs("onlyOnce")]
        public bool once = false;
        public bool onlyOnceInRun = false;
        [Space]
        public NodeDescriptor associatedGraphNode;

        /// <summary>
        /// Removes entries that are null or whose room cannot be resolved, logging each removal.
        /// Reading `RoomDescriptor` here also triggers the guid lookup for entries that lost their
        /// reference. This changes the asset's lists in place.
        /// </summary>
        void RemoveNullDesc()
        {
            for (int i = 0; i < allRooms.Count; i++)
            {
                if (allRooms[i] == null || allRooms[i].RoomDescriptor == null)
                {
                    MagicDebug.DebugLogError($"Removed a room from {name} at index {i}");
                    allRooms.RemoveAt(i);
                    // Stepping back keeps the loop on the element that shifted into the removed
                    // slot, so two nulls in a row are both removed.
                    i--;
                }
            }
            for (int i = 0; i < mustSpawnCategories.Count; i++)
            {
                if (mustSpawnCategories[i] == null)
                {
                    MagicDebug.DebugLogError($"Removed a must spawn category from {name} at index {i}");
                    mustSpawnCategories.RemoveAt(i);
                    i--;
                }
            }
            for (int i = 0; i < weightedCategories.Count; i++)
            {
                if (weightedCategories[i] == null)
                {
                    MagicDebug.DebugLogError($"Removed weighted category from {name} at index {i}");
                    weightedCategories.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Chooses among the rooms whose size exactly matches `gridSize`, weighted by `weight`.
        /// Rooms that do not match are logged.
        /// </summary>
        public RoomDescriptor ChooseGridRoom(System.Random rand, Vector2Int gridSize)
        {
            RemoveNullDesc();
            // choose all the rooms that fit inside the grid
            List<RoomDescAndChances> roomsToChooseFrom = allRooms.Where(r => RoomFitsInGrid(r.RoomDescriptor, gridSize)).ToList();
            foreach (var v in allRooms)
            {
                if (v != null)
                {
                    if (RoomFitsInGrid(v.RoomDescriptor, gridSize))
                    {
                        roomsToChooseFrom.Add(v);
                    }
                    else
                    {
                        MagicDebug.DebugLogError("the room " + v.RoomDescriptor.name + " size: " + v.RoomDescriptor.roomSize + " has incorrect size and does not fit in the grid of size " + gridSize + " (based on the first room generated in the grid)");
                    }
                }
            }
            // If no room fits, or every fitting weight is zero, there is nothing to pick and null
            // is returned.
            float totalChancesToBeChosen = roomsToChooseFrom.Sum(s => s.weight);
            if (totalChancesToBeChosen <= 0) return null;
		    
            // The comparison is strict, so a zero-weight room is never picked.
            float targetChance = (float)rand.NextDouble() * totalChancesToBeChosen;
            // Walks the running sum. With weights 2 and 3 the total is 5, and a target of 3.1
            // skips the first room (sum 2) and stops on the second (sum 5).
            float currentChance = 0;

            int chosenRoom = -1;
            for (int i = 0; i < roomsToChooseFrom.Count; i++)
            {
                currentChance += roomsToChooseFrom[i].weight;
                if (targetChance < currentChance)
                {
                    chosenRoom = i;
                    break;
                }
            }

            return roomsToChooseFrom[chosenRoom].RoomDescriptor;
        }
        /// <summary>
        /// `gridSize` converts to a Vector2 and is compared for equality, so a (10,10) room fits
        /// only a (10,10) grid.
        /// </summary>
        public bool RoomFitsInGrid(RoomDescriptor room, Vector2Int gridSize)
        {
            return room.roomSize == gridSize;
        }

        /// <summary>
        /// choose a random room.
        /// </summary>
        /// <param name="rand"></param> a random instance from a seed.
        /// <param name="excludeRooms"></param> rooms to exclude.
        /// <returns></returns>
        public RoomDescAndChances ChooseRoom(System.Random rand, HashSet<string> excludeRooms)
        {
            // Excluded rooms are matched by scene guid, and `excludeRooms` must not be null. The
            // sum also prunes null entries first.
            float totalChancesToBeChosen = GetRoomsChancesSum(excludeRooms);

            float targetChance = (float)rand.NextDouble() * totalChancesToBeChosen;
            float currentChance = 0;

            // Starts at 0, so when the loop reaches no room the first entry is returned.
            int chosenRoom = 0;
            for (int i = 0; i < allRooms.Count; i++)
            {
                // Skips the same rooms the sum skipped. With weights 1, 2 and 1 and the second
                // excluded, the total is 2; a target of 1.5 passes the first (sum 1) and picks the
                // third (sum 2).
                if (allRooms[i] == null || excludeRooms.Contains(allRooms[i].RoomDescriptor.SceneGuid)) continue;
                    
                currentChance += allRooms[i].weight;
                if (targetChance < currentChance)
                {
                    chosenRoom = i; 
                    break;
                }
            }

            // An empty `allRooms` after pruning leaves index 0 out of range, and this throws with
            // the count and total weight.
            if (chosenRoom >= allRooms.Count || chosenRoom < 0)
            {
                throw new Exception($"{name} ChooseRoom ID is out of range at {chosenRoom},\n room count: {allRooms.Count},\n all chances: {totalChancesToBeChosen}");
            }

            return allRooms[chosenRoom];
        }
        
        
        /// <summary>
        /// Only rooms in the node's category that have an Out-excluded door with this orientation
        /// and enough other exits for the node's next nodes can be picked; null if the total weight
        /// is zero.
        /// </summary>
        public RoomDescAndChances ChooseRoom(System.Random rand, Door.Orientation orientation, LevelGraph.LevelNodeData node, HashSet<string> excludeRooms)
        {
            // Prunes first so every remaining entry has a resolved room for the door checks.
            RemoveNullDesc();

            // The sum and the loop below count the same rooms, those that can take the node.
            int cat = node.roomCategory;
            // The node's category is passed to both the sum and the loop, so only rooms of exactly
            // that category carry weight.
            float totalChancesToBeChosen = GetRoomsChancesSum(orientation, node, excludeRooms, cat);

            if (totalChancesToBeChosen <= 0) return null;


            float targetChance = (float)rand.NextDouble() * totalChancesToBeChosen;
            float currentChance = 0;

            // Stays -1 when the walk reaches no room, which leads to the null return below.
            int chosenRoom = -1;

            for (int i = 0; i < allRooms.Count; i++)
            {
                if (!CanRoomTakeNode(i, orientation, node, excludeRooms, cat)) continue;
                    
                currentChance += allRooms[i].weight;
                
                if (targetChance < currentChance)
                {
                    chosenRoom = i;
                    break;
                }
            }

            if (chosenRoom != -1)
                return allRooms[chosenRoom];

            return null;
        }

        /// <summary>
        /// A corridor is a room that is longer along the exit's axis: for an up or down exit its
        /// height must exceed its width, and for a left or right exit its width must exceed its
        /// height. It must also have doors with both the entry and the exit orientation. A total of
        /// zero leaves the target at 0, which the strict `&lt;` never passes, so null is returned.
        /// </summary>
        public RoomDescriptor ChooseCorridor(System.Random rand, Door.Orientation entryOrientation, Door.Orientation exitOrientation, RoomDescriptor lastCorridor)
        {
            RemoveNullDesc();
            // This sum applies the same four checks as the loop below, so the drawn target lies
            // within the weights the loop visits.
            float totalChancesToBeChosen = GetCorridorChancesSum(entryOrientation, exitOrientation, lastCorridor);

            float targetChance = (float)rand.NextDouble() * totalChancesToBeChosen;
            float currentChance = 0;

            int chosenRoom = -1;
            for (int i = 0; i < allRooms.Count; i++)
            {
                // Example: a (10,30) room counts as a corridor for an up exit but not for a left
                // exit. Any orientation other than the four listed throws.
                bool isCorridor = exitOrientation switch {
                    Door.Orientation.up or Door.Orientation.down => allRooms[i].RoomDescriptor.roomSize.x < allRooms[i].RoomDescriptor.roomSize.y,
                    Door.Orientation.left or Door.Orientation.right => allRooms[i].RoomDescriptor.roomSize.x > allRooms[i].RoomDescriptor.roomSize.y,
                    _ => throw new ArgumentOutOfRangeException(nameof(exitOrientation), exitOrientation, null)
                };
                
                if(!isCorridor) continue;
                // The comparison is by reference, so only the exact `lastCorridor` asset is
                // skipped, and only while `once` is true.
                if(allRooms[i].RoomDescriptor      == lastCorridor && once) continue;
                // The default None exclusion means doors whose direction is None do not count as a
                // matching entry or exit.
                if (!allRooms[i].RoomDescriptor.ContainsDoorWithOrientation(entryOrientation)) continue;
                if (!allRooms[i].RoomDescriptor.ContainsDoorWithOrientation(exitOrientation)) continue;
                    
                currentChance += allRooms[i].weight;
                if (targetChance < currentChance)
                {
                    chosenRoom = i; break;
                }
            }

            if (chosenRoom != -1)
                return allRooms[chosenRoom].RoomDescriptor;
        
            return null;

        }

        [Tooltip("have a random chance to spawn objects in the rooms or not spawn anything regardless of spawner categories rate")][Range(0,1)]
        public float spawnerChance = 1;
        public List<CategoryAndCount> mustSpawnCategories = new List<CategoryAndCount>();
        [Space(20)]
        public List<CategoryAndWeight> weightedCategories = new List<CategoryAndWeight>();
        [Space(20)]
        public int weightedRoomCategoriesIterations = 0;
        [Space]
        public List<RoomDescAndChances> allRooms = new List<RoomDescAndChances>();

        // the rooms the first step of dungeon generation dose not allow in the same generation
        private float GetRoomsChancesSum(HashSet<string> excludeRooms)
        {
            // Pruning first guarantees each remaining entry has a resolved room, so `SceneGuid`
            // can be read without a null check.
            RemoveNullDesc();
            float totalChancesToBeChosen = 0f;
            for (int i = 0; i < allRooms.Count; i++)
            {
                // Null `excludeRooms` is not handled here, unlike in `CanRoomTakeNode`.
                if (excludeRooms.Contains(allRooms[i].RoomDescriptor.SceneGuid)) continue;
                totalChancesToBeChosen += allRooms[i].weight;
            }

            return totalChancesToBeChosen;
        }
	
        /// <returns></returns> the sum of the rooms/corridors chances that fits the doors orientations
        private float GetCorridorChancesSum(Door.Orientation entryOrientation, Door.Orientation exitOrientation, RoomDescriptor lastCorridor)
        {
            // Any edit to these checks must be mirrored in `ChooseCorridor`'s loop.
            RemoveNullDesc();
            float totalChancesToBeChosen = 0f;
            for (int i = 0; i < allRooms.Count; i++)
            {
                // Same corridor test as in `ChooseCorridor`, with the same throw for other
                // orientations.
                bool isCorridor = exitOrientation switch {
                    Door.Orientation.up or Door.Orientation.down => allRooms[i].RoomDescriptor.roomSize.x < allRooms[i].RoomDescriptor.roomSize.y,
                    Door.Orientation.left or Door.Orientation.right => allRooms[i].RoomDescriptor.roomSize.x > allRooms[i].RoomDescriptor.roomSize.y,
                    _ => throw new ArgumentOutOfRangeException(nameof(exitOrientation), exitOrientation, null)
                };
                
                if(!isCorridor) continue;
                if(allRooms[i].RoomDescriptor      == lastCorridor && once) continue;
                if (!allRooms[i].RoomDescriptor.ContainsDoorWithOrientation(entryOrientation)) continue;
                if (!allRooms[i].RoomDescriptor.ContainsDoorWithOrientation(exitOrientation)) continue;

                totalChancesToBeChosen += allRooms[i].weight;
            }

            return totalChancesToBeChosen;
        }
	
        /// <returns></returns> the sum of the rooms chances that fits the doors orientations
        private float GetRoomsChancesSum(Door.Orientation orientation, LevelGraph.LevelNodeData node, HashSet<string> excludeRooms, int chosenCategory = -1)
        {
            // The caller in this file always passes the node's category, so the default of -1 is
            // not used there.
            RemoveNullDesc();
            float totalChancesToBeChosen = 0f;
            for (int i = 0; i < allRooms.Count; i++)
            {
                // Delegates to the same predicate the room loop uses, which keeps the sum and the
                // walk in step.
                if (CanRoomTakeNode(i, orientation, node, excludeRooms, chosenCategory))
                {
                    totalChancesToBeChosen += allRooms[i].weight;
                }
            }

            return totalChancesToBeChosen;
        }

        /// <summary>
        /// True for a room not excluded, in the category, with an entry door of that orientation and
        /// enough other exit doors for the node's next nodes.
        /// </summary>
        private bool CanRoomTakeNode(int i, Door.Orientation orientation, LevelGraph.LevelNodeData node, HashSet<string> excludeRooms, int chosenCategory)
        {
            // Guards on their own, because this can be reached with entries that were not pruned.
            if (allRooms[i] == null || allRooms[i].RoomDescriptor == null) return false;
            if (excludeRooms != null && excludeRooms.Contains(allRooms[i].RoomDescriptor.SceneGuid)) return false;
            // The entry door can be any door of this orientation that is not marked Out.
            if (allRooms[i].RoomDescriptor.ContainsDoorWithOrientation(orientation, DoorData.DoorInOut.Out))
            {
                // Takes the first such door in list order; only this one door is left out of the
                // exit count below.
                DoorData entry = allRooms[i].RoomDescriptor.GetDoorDataWithOrientation(orientation, DoorData.DoorInOut.Out);
                int exitDoorCount = 0;
                foreach (var d in allRooms[i].RoomDescriptor.doors)
                {
                    if (d == entry) continue;
                    // Every other door not marked In counts as an exit. For example, doors up
                    // (In), left (Out) and right (None) with an up entry give 2 exits.
                    if (d.doorInOut != DoorData.DoorInOut.In) exitDoorCount++;
                }

                // The room needs at least as many exits as the node has next nodes. For example, 2
                // exits fit a node with 2 next nodes but not one with 3. The category must also
                // match exactly.
                return exitDoorCount >= node.nextNodes.Count && allRooms[i].category == chosenCategory;
            }

            return false;
        }
    }
}
