/*
 * Describes a generated room scene: its doors, the spawners tied to each door, its room size and
 * its tile size. It also has lookups that find doors by orientation while skipping doors of one
 * in/out direction. The room-type choosers use these lookups to filter rooms by their doors.
 * `GetPositionToSpawnOn` places this room so that one of its doors meets a door of a neighbouring
 * room.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.SceneManagement;
using UnityEngine;

namespace Magic.Generator
{
    public class RoomDescriptor : SceneDescriptor, ILevelGenerator
    {
        /// <summary>
        /// A spawn category can be marked as required or given a weight; `[Min(0)]` keeps the
        /// weight from going negative in the inspector.
        /// </summary>
        [Serializable]
        public class CategoryWeights
        {
            public bool mustSpawn;
            [Min(0)]
            public int weight;
        }

        /// <summary>
        /// Pairs a door with the IDs of the spawners linked to it.
        /// </summary>
        [Serializable]
        public class DoorAndSpawners
        {
            public DoorData door;
            public List<int> spawnerIds = new List<int>();
        }
        
        public List<DoorAndSpawners> doorSpawners;
        public List<DoorData> doors = new List<DoorData>();
        public Vector2 roomSize = new Vector2(10f, 10f);
        public float tileSize = 1f; // the tile size of the room

        /// <summary>
        /// True if any door has orientation `or` and a direction other than `excludeDirection`.
        /// With the default None, doors whose direction is None are skipped as well.
        /// </summary>
        public bool ContainsDoorWithOrientation(Door.Orientation or, DoorData.DoorInOut excludeDirection = DoorData.DoorInOut.None)
        {
            // A null list is logged and treated as having no matching door.
            if (doors == null)
            {
                MagicDebug.DebugLogError(name + " has no Doors");
                return false;
            }
            for (var i = 0; i < doors.Count; i++)
            {
                var d = doors[i];
                if (d.orientation != or || d.doorInOut == excludeDirection) continue;

                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Uses the same filter as `ContainsDoorWithOrientation` and returns the first matching
        /// door in list order, or null. It does not guard against a null `doors` list.
        /// </summary>
        public DoorData GetDoorDataWithOrientation(Door.Orientation or, DoorData.DoorInOut excludeDirection = DoorData.DoorInOut.None)
        {
            for (var i = 0; i < doors.Count;i++)
            {
                var d = doors[i];
                if(d.orientation != or || d.doorInOut == excludeDirection) continue;
                
                return d;
            }
            return null;
        }
        
        /// <summary>
        /// Makes two passes: the first counts the eligible doors, and the second returns the one at
        /// a uniformly drawn position. `excludedDoors` must not be null.
        /// </summary>
        public DoorData GetRandomDoorDataWithOrientation(System.Random seededRandom, Door.Orientation or, List<DoorData> excludedDoors, DoorData.DoorInOut excludeDirection = DoorData.DoorInOut.None)
        {
            int count = 0;
            foreach (var d in doors)
            {
                if (d.orientation == or && 
                    d.doorInOut != excludeDirection && 
                    !excludedDoors.Contains(d))
                {
                    count ++;
                }
            }
            
            // With no eligible door there is nothing to draw from, and `Next(0)` would also give
            // 0.
            if (count == 0) return null;
            
            
            int dIndex = seededRandom.Next(count);
            int i = 0;
            foreach (var d in doors)
            {
                if (d.orientation == or && 
                    d.doorInOut != excludeDirection &&
                    !excludedDoors.Contains(d))
                {
                    i++;
                    // `dIndex` is zero-based. With 3 eligible doors and dIndex=1, the first match
                    // makes i=1 (1<1 fails) and the second makes i=2, so the second eligible door
                    // is returned.
                    if (dIndex < i)
                        return d;
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Example: the other room is at (10,0), its door is at local (5,0) and my door is at local
        /// (-5,0). This gives (20,0), and both doors then sit at world position (15,0).
        /// </summary>
        public Vector2 GetPositionToSpawnOn(Vector2 otherRoom, DoorData myDoor, DoorData otherRoomDoor)
        {
            var newPos = otherRoom + otherRoomDoor.localPosition - myDoor.localPosition;
            return newPos;
        }
        
        /// <summary>
        /// Uses the runtime type, so a subclass reports its own class name.
        /// </summary>
        protected override string GetDescriptorTypeName()
        {
            return GetType().Name;
        }
    }
}
