using System.Collections.Generic;
using Magic.Generator;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.SceneManagement;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Makes the project's assets in code, as Unity would load them from the project's files.
    /// </summary>
    public static class AssetBuilder
    {
        private static int guidCount;
        private static int spawnerCount;

        /// <summary>
        /// A new, well-formed guid, counted up so that runs repeat.
        /// </summary>
        public static string NewGuid()
        {
            return (++guidCount).ToString("x32");
        }

        public static NodeDescriptor Node(string name, int maxPossibleLinks = 4)
        {
            NodeDescriptor node = ScriptableObject.CreateInstance<NodeDescriptor>();
            node.name = name;
            node.maxPossibleLinks = maxPossibleLinks;
            return node;
        }

        public static DoorData Door(Door.Orientation orientation, float x, float y)
        {
            return new DoorData { orientation = orientation, localPosition = new Vector2(x, y) };
        }

        /// <summary>
        /// A room scene: its room descriptor, and its entry in the level database with a level
        /// descriptor holding two spawners of category 0, one of category 1, and one spawner of
        /// category 1 on each door.
        /// </summary>
        public static RoomDescriptor Room(string name, float width, float height, params DoorData[] doors)
        {
            RoomDescriptor room = ScriptableObject.CreateInstance<RoomDescriptor>();
            room.name = name;
            room.roomSize = new Vector2(width, height);
            room.doors.AddRange(doors);
            room.SceneReference = new SceneReference(NewGuid());

            LevelDescriptor levelDescriptor = ScriptableObject.CreateInstance<LevelDescriptor>();
            levelDescriptor.name = name + "_level";
            levelDescriptor.SceneReference = room.SceneReference;
            foreach (int category in new[] { 0, 0, 1 })
            {
                levelDescriptor.toLoadDynamic.Add(new DynamicReferenceInstance { ID = ++spawnerCount, Category = category });
            }

            foreach (DoorData door in doors)
            {
                DynamicReferenceInstance doorSpawner = new DynamicReferenceInstance { ID = ++spawnerCount, Category = 1 };
                levelDescriptor.toLoadDynamic.Add(doorSpawner);
                room.doorSpawners.Add(new RoomDescriptor.DoorAndSpawners { door = door, spawnerIds = { doorSpawner.ID } });
            }

            LevelDatabase.Instance.rooms.Add(new Room { Name = name, scene = room.SceneReference, descriptors = { room, levelDescriptor } });
            return room;
        }

        /// <summary>
        /// A room with a door in the middle of each side.
        /// </summary>
        public static RoomDescriptor FourDoorRoom(string name, int width, int height)
        {
            return Room(name, width, height, Door(Magic.Generator.Door.Orientation.left, 0, height / 2),
                Door(Magic.Generator.Door.Orientation.right, width - 1, height / 2),
                Door(Magic.Generator.Door.Orientation.down, width / 2, 0),
                Door(Magic.Generator.Door.Orientation.up, width / 2, height - 1));
        }

        public static RoomTypeDescriptor RoomType(NodeDescriptor node, params RoomDescriptor[] rooms)
        {
            RoomTypeDescriptor roomType = ScriptableObject.CreateInstance<RoomTypeDescriptor>();
            roomType.name = node.name + "Type";
            roomType.associatedGraphNode = node;
            foreach (RoomDescriptor room in rooms)
            {
                roomType.allRooms.Add(new RoomTypeDescriptor.RoomDescAndChances(room));
            }

            return roomType;
        }

        public static LevelGraph.LevelNodeData LevelNode(NodeDescriptor descriptor)
        {
            return new LevelGraph.LevelNodeData { nodeDescriptor = descriptor, guid = NewGuid() };
        }

        /// <summary>
        /// Links two graph nodes by a port on each side, as the graph editor does.
        /// </summary>
        public static void Link(LevelGraph.NodeData from, LevelGraph.NodeData to)
        {
            from.nextNodes.Add(new LevelGraph.NodeData.IndexedPortData { index = from.nextNodes.Count, linkedNodeGuid = to.guid });
            to.previousNodes.Add(new LevelGraph.NodeData.IndexedPortData { index = to.previousNodes.Count, linkedNodeGuid = from.guid });
        }

        /// <summary>
        /// A level graph whose first node is the start.
        /// </summary>
        public static LevelGraph Graph(string name, params LevelGraph.NodeData[] nodes)
        {
            LevelGraph graph = ScriptableObject.CreateInstance<LevelGraph>();
            graph.name = name;
            graph.conditionOverride = new Dictionary<GraphCondition, bool>();
            graph.nodes = new List<LevelGraph.NodeData>(nodes);
            graph.startNodeData = nodes[0];
            nodes[0].isStart = true;
            return graph;
        }

        public static LevelGenerationDescriptor Level(string name, LevelGraph graph, params RoomTypeDescriptor[] roomTypes)
        {
            LevelGenerationDescriptor level = ScriptableObject.CreateInstance<LevelGenerationDescriptor>();
            level.name = name;
            level.weightedGraphList.Add(new LevelGenerationDescriptor.LevelGraphAndWeight { graph = graph, weight = 1 });
            level.allUsedRoomTypes.AddRange(roomTypes);
            return level;
        }
    }
}
