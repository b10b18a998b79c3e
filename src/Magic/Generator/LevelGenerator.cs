/*
 * Builds a randomized level layout from weighted level graphs and room types, and hands the result
 * to a callback. A coroutine seeds a System.Random, picks a graph by weight, resolves its nodes
 * with MakeFinalGraph and assigns room categories. It then walks the nodes from the start node
 * with a stack, fitting each child room or generated grid against a free door of its parent by
 * checking rectangles for overlap, and inserting a corridor piece when no room fits. A failed
 * attempt is retried up to maxTries, with the seed bumped every changeSeedEvery tries; a
 * successful one is flattened by FillLevelLayoutRecursive into a LevelLayout whose spawner IDs are
 * then chosen. The singleton keeps the shared random, the rooms banned across runs and the last
 * room used per type between calls, and GenerateLevel or GenerateStats start the coroutine on it.
 */
using System.Collections;
using Magic.SceneManagement;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.Generator.Art;
using System.Linq;
using UnityEngine.AddressableAssets;
using Magic.Packages.MagicLoading.Runtime.Loading;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Magic.Generator
{
    /// <summary>
    /// Singleton asset that holds both the generation configuration and the mutable generation
    /// state. Its private fields outlive a single call, so two generations running at the same time
    /// would share one random, one set of banned rooms and one callback slot.
    /// </summary>
    public class LevelGenerator : SingletonScriptableObject<LevelGenerator>
    {
        /// <summary>
        /// Serialized knobs read through GetSettings while the coroutine runs. The seed is the only
        /// value the generator writes back: when a seed is randomized, bumped after failed tries or
        /// set through DebugSeed.
        /// </summary>
        [Serializable]
        public class LevelGenerationSettings
        {
            /// <summary>
            /// Seed for the System.Random created when a graph is chosen. With equal seed, equal
            /// data and equal exclusion state the same choices are made, because every random
            /// decision in this class draws from that one Random in a fixed order.
            /// </summary>
            public int seed = 1000;
            /// <summary>
            /// Number of attempts allowed before the failure callback is invoked, counted only for
            /// attempts that ended in an error. Stat and test runs use their own stop condition.
            /// </summary>
            public int maxTries = 10;
            
            /// <summary>
            /// When true and no debug seed is set, the first attempt of a call replaces the seed
            /// with a random one, unless seedValueIsInitialized is already true.
            /// </summary>
            public bool autoSeedRefresh;
            /// <summary>
            /// The seed is incremented when the try counter is a multiple of this value and still
            /// below maxTries. With the defaults (10 tries, every 1000) the seed never changes
            /// within one call, since the counter only reaches 1 to 9.
            /// </summary>
            public int changeSeedEvery = 1000;
            public bool useConditionNodeOverrides;
            /// <summary>
            /// When true, the auto refresh at the start of a call is skipped. It is not serialized,
            /// so it does not survive reloading the asset.
            /// </summary>
            [System.NonSerialized] public bool seedValueIsInitialized;
            [SerializeField, Tooltip("Be aware that build behaviour for this settings can change depending of the build target!")]
            private bool changeSeed;
            /// <summary>
            /// Zero means no debug seed; any other value both disables RandomizeSeed and, through
            /// the setter, becomes the seed.
            /// </summary>
            private int debugSeed;
            public bool logs;
            /// <summary>
            /// Read by CheckIfNewRoomFits: when on, a room that does not overlap anything is still
            /// only a PerfectFit if enough of its other doors have free space in front of them.
            /// </summary>
            [Tooltip("when spawning a new room, check if the room exits are not really close to some other room, if they are, " +
                     "try to choose a different room instead")]
            public bool preemptiveRoomCheck;
            /// <summary>
            /// Caps how many rooms are drawn for one parent door before that door is given up and
            /// the next one is tried.
            /// </summary>
            public int maxTriesPerRoom = 10;
            [Tooltip("how many failed tries before yielding and cleaning up a little then starting again")]
            public int yieldEvery = 100;
            /// <summary>
            /// When on, the room descriptor of the parent is added to the exclusions used for its
            /// child, so a single room is never followed directly by a copy of itself.
            /// </summary>
            public bool preventSameRoomTwiceInARow;
            
            /// <summary>
            /// Read by the retry loop as the gate for bumping the seed after failed tries.
            /// </summary>
            public bool ChangeSeed => true;

            /// <summary>
            /// Setting this writes the same value into seed, so the next attempt that creates a new
            /// Random starts from it.
            /// </summary>
            public int DebugSeed
            {
                get => debugSeed;
                set
                {
                    debugSeed = value;
                    seed = value;
                }
            }

            /// <summary>
            /// A debug seed of zero counts as unset.
            /// </summary>
            public bool IsDebugSeed => DebugSeed != 0;

            // when we enter play mode, we see if we are gonna randomize seed if the settings is checked
            public void RandomizeSeed()
            {
                if (autoSeedRefresh && !IsDebugSeed)
                {
                    // Range with int arguments excludes the maximum, so the new seed lies between
                    // 0 and int.MaxValue - 1.
                    seed = UnityEngine.Random.Range(0, int.MaxValue);
                }
            }
            
            /// <summary>
            /// Negative seeds are replaced by zero.
            /// </summary>
            private void CheckSeedValid()
            {
                if (seed > int.MaxValue || seed < 0)
                {
                    seed = 0;
                }
            }
        }

        /// <summary>
        /// Output of GenerateGrid: the size of one cell, the RoomNode of every cell already linked
        /// to its neighbours, and the outer doors of the whole grid in grid coordinates.
        /// </summary>
        public class GeneratedGrid
        {
            public Vector2Int gridRoomSize;
            public RoomNode[,] roomNodeArray;
            public List<DoorData> doors;
        }

        /// <summary>
        /// The node set that remains after ProcessNodeLogic, keyed by node guid. originGraph is
        /// stored into the finished layout as usedGraph.
        /// </summary>
        public class FinalLevelGraph
        {
            public LevelGraph originGraph;
            public string name;
            public LevelGraph.NodeData startNodeData;

            public Dictionary<string, LevelGraph.NodeData> nodes;
        }

        /// <summary>
        /// One door of a placed room. available becomes false once the door is used by a
        /// connection, and FillLevelLayoutRecursive only follows doors whose available is false,
        /// through leadsToRoom.
        /// </summary>
        public class RoomDoor
        {
            public DoorData door;
            public NodeRoomAndInstance leadsToRoom;
            public bool available = true;
        }
        
        /// <summary>
        /// A graph node placed in level space. position is the minimum corner of the room
        /// rectangle, and allDoors is filled by Init from the room or grid data.
        /// </summary>
        public abstract class NodeRoomAndInstance
        {
            public LevelGraph.NodeData node;
            public List<RoomDoor> allDoors = new List<RoomDoor>();
            public Vector2 position;

            /// <summary>
            /// Rebuilds allDoors from the current room data with every door available; it must run
            /// after the room data is set and before any door query.
            /// </summary>
            public abstract void Init();
            
            public abstract Vector2 GetRoomSize();
            
            public abstract float GetTileSize();

            public abstract string GetRoomName();

            /// <summary>
            /// Marks the first wrapper whose door equals the given one; when no wrapper matches,
            /// nothing changes.
            /// </summary>
            public void SetDoorNotAvailable(DoorData door)
            {
                for(int i = 0; i < allDoors.Count; i++)
                {
                    if (allDoors[i].door == door)
                    {
                        allDoors[i].available = false;
                        return;
                    }
                }
            }

            /// <summary>
            /// Links the first wrapper whose door equals the given one to the room it opens onto;
            /// when none matches, nothing changes.
            /// </summary>
            public void SetDoorLeadsTo(DoorData door, NodeRoomAndInstance nri)
            {
                for (int i = 0; i < allDoors.Count; i++)
                {
                    if (allDoors[i].door == door)
                    {
                        allDoors[i].leadsToRoom = nri;
                        return;
                    }
                }
            }
            
            /// <summary>
            /// Computes the rectangle this room would fill if myDoor were joined to otherRoomDoor
            /// of a room at otherRoomPos. An up or right door on the other room pushes this room
            /// one unit past that door; a down or left one shifts it back by one unit along its own
            /// door. Example: other room at (0,0) with an up door at (4,9), my down door at (4,0):
            /// corner = (0,0)+(4,9)+(0,1)-(4,0) = (0,10), so a 10 by 10 room sits directly above.
            /// With a down door at (4,0) against my up door at (4,9): (4,0)-((4,9)+(0,1)) =
            /// (0,-10).
            /// </summary>
            public Rect GetRectIfRoomIsSpawnedHere(Vector2 otherRoomPos, DoorData myDoor, DoorData otherRoomDoor)
            {
                Vector2 otherDoorOffset = new Vector2(0,0); 
                Vector2 myDoorOffset = new Vector2(0,0);
                switch (otherRoomDoor.orientation)
                {
                    case Door.Orientation.up: otherDoorOffset.y = 1;break;
                    case Door.Orientation.right: otherDoorOffset.x = 1;break;
                    case Door.Orientation.down: myDoorOffset.y = 1;break;
                    case Door.Orientation.left: myDoorOffset.x = 1;break;
                }
                Vector2 topLeftPosition =
                    otherRoomPos + otherRoomDoor.localPosition + otherDoorOffset - (myDoor.localPosition + myDoorOffset);
                Rect rect = new Rect
                {
                    xMin = topLeftPosition.x,
                    xMax = topLeftPosition.x + GetRoomSize().x,
                    yMin = topLeftPosition.y,
                    yMax = topLeftPosition.y + GetRoomSize().y
                };
                return rect;
            }
            
            /// <summary>
            /// Rectangle at the stored position, with the size reported by the subclass.
            /// </summary>
            public Rect GetRect()
            {
                Rect rect = new Rect
                {
                    xMin = position.x,
                    xMax = position.x + GetRoomSize().x,
                    yMin = position.y,
                    yMax = position.y + GetRoomSize().y
                };
                return rect;
            }
        }

        /// <summary>
        /// A grid node placed as one big room: its cells are laid out together, and only the doors
        /// on the grid border are offered to neighbouring nodes.
        /// </summary>
        public class NodeGridAndInstance : NodeRoomAndInstance
        {
            public GeneratedGrid genGrid;
            public NodeGridAndInstance(LevelGraph.GridNodeData gridNode)
            {
                node = gridNode;
                // The grid is generated at construction with the singleton's current random, so
                // creating this object consumes random numbers and shifts every later draw.
                genGrid = Instance.GenerateGrid(gridNode);
            }

            /// <summary>
            /// Uses the grid's outer doors, which are already in grid coordinates.
            /// </summary>
            public override void Init()
            {
                if (genGrid != null)
                {
                    allDoors.Clear();
                    for (int i = 0; i < genGrid.doors.Count; i++)
                    {
                        allDoors.Add(new RoomDoor {door = genGrid.doors[i], available = true});
                    }
                }
            }
            
            /// <summary>
            /// Cell size times the cell count on each axis; a 3 by 2 grid of 10 by 8 cells gives 30
            /// by 16.
            /// </summary>
            public override Vector2 GetRoomSize()
            {
                return new Vector2(genGrid.gridRoomSize.x * genGrid.roomNodeArray.GetLength(0), 
                    genGrid.gridRoomSize.y * genGrid.roomNodeArray.GetLength(1));
            }
            
            public override float GetTileSize()
            {
                // The tile size of cell [0,0] stands for the whole grid.
                return genGrid.roomNodeArray[0,0].roomDesc.tileSize;
            }

            public override string GetRoomName()
            {
                // Grids report a fixed name instead of a room descriptor name.
                return "GRID";
            }
        }

        /// <summary>
        /// A node placed as a single room descriptor; roomDesc may be replaced several times while
        /// candidates are tried.
        /// </summary>
        public class NodeRoomDescAndInstance : NodeRoomAndInstance
        {
            public RoomDescriptor roomDesc;
            public NodeRoomDescAndInstance(RoomDescriptor desc)
            {
                roomDesc = desc;
            }

            /// <summary>
            /// Used when the descriptor is only known after the room choice loop has run.
            /// </summary>
            public NodeRoomDescAndInstance()
            {
                
            }

            public override void Init()
            {
                // The Unity object test is false for a null or destroyed descriptor, and in that
                // case allDoors keeps its previous content.
                if (roomDesc)
                {
                    allDoors.Clear();
                    for (int i = 0; i < roomDesc.doors.Count; i++)
                    {
                        allDoors.Add(new RoomDoor {door = roomDesc.doors[i], available = true});
                    }
                }
            }

            public override Vector2 GetRoomSize()
            {
                return roomDesc.roomSize;
            }
            
            public override float GetTileSize()
            {
                return roomDesc.tileSize;
            }

            public override string GetRoomName()
            {
                // Descriptor asset name without the "_roomDesc" suffix.
                return roomDesc.name.Replace("_roomDesc","");
            }
        }

        /// <summary>
        /// Outcome of one attempt. None keeps the placement loop going, NoPossibleDoor and
        /// NoPossibleRoom end the attempt so it can be retried, and ExceptionOccurred also ends
        /// generation in play mode.
        /// </summary>
        public enum LevelGenFailType
        {
            None, NoPossibleRoom, NoPossibleDoor, ExceptionOccurred
        }

        /// <summary>
        /// Local direction set that adds NONE for "no direction"; values are converted to and from
        /// Door.Orientation by casting.
        /// </summary>
        private enum Orientation
        {
            up, down, left, right, NONE
        }
        
        /// <summary>
        /// PerfectFit is accepted at once, NotSoFit means no overlap but too few free doors and is
        /// kept as a fallback, NoFit means the rectangle overlaps a placed room.
        /// </summary>
        private enum RoomFitResults
        {
            PerfectFit, NotSoFit, NoFit
        }
        
        /// <summary>
        /// Source data: weighted graphs, room types, room type groups, corridor pieces, spawn
        /// amounts and art descriptors.
        /// </summary>
        public LevelGenerationDescriptor level;
        public LevelGenerationSettings runtimeSettings;
        public int testMaxTries = 1000;
        
        /// <summary>
        /// When set, every release of an exhausted room type is logged.
        /// </summary>
        public bool logWhenAllRoomsUsed;

        #region statsTools

        /// <summary>
        /// In a stat run, retries continue while fewer layouts than this have succeeded.
        /// </summary>
        public int statMaxSuccesses = 1000;

        #endregion

        //random object
        private System.Random currentRandom;

        //the current try number
        private int currentGenerationTryCpt;

        //used for testing
        private bool generationSuccess;
        private bool generationFailure;
        /// <summary>
        /// Collects text about room types that lack a required category; it is cleared at the start
        /// of each attempt.
        /// </summary>
        private string failMessage;

        //rooms used during the run
        //it's a hashset because there cannot be any duplicate, and we are only gonna check for presence of some elements inside
        private List<string> alreadyDoneRoomsInRunSave = new List<string>();
        /// <summary>
        /// Scene guids of onlyOnceInRun rooms used by earlier successful generations in play mode;
        /// each attempt starts its exclusions from it. The list above is the snapshot taken when
        /// GenerateLevel is called and is what GetRunBannedRooms returns.
        /// </summary>
        private HashSet<string> alreadyDoneRoomsInRun = new HashSet<string>();

        // / ! \ \CallBack
        private System.Action<bool, LevelLayout> onGenerationFinished;

        //act as a newRandomRoomSeed (used do regenerate roomType if a room did not fit anywhere during generation)
        private int corridorFixCount;

        /// <summary>
        /// Handed to ChooseCorridor when the previous placement step also inserted a corridor, so
        /// consecutive corridors can be chosen in relation to each other.
        /// </summary>
        private RoomDescriptor lastCorridorUsed;

        //the level graph instanced from the chosen origin graph
        private FinalLevelGraph finalLevelGraph;

        /// <summary>
        /// Kept between calls so CheckSpaceInAllDirections does not allocate a dictionary each
        /// time; every entry is reset at the start of a call.
        /// </summary>
        private Dictionary<Door.Orientation, float> fourDistances;

        //number of rooms added to the level layout
        private int count;

        #region anti2roomInARow

        /// <summary>
        /// Updated whenever an onlyOnceInRun room is placed. When CheckExcludedRoomsForBlockers
        /// releases a type, the room stored here stays excluded unless the type has a single
        /// weighted room, so a released type does not repeat its latest room at once. It persists
        /// across calls.
        /// </summary>
        private Dictionary<string, string> lastUsedRoomByType = new Dictionary<string, string>(); // RoomTypeName, last used RoomDescriptor.SceneGuid

        #endregion
        
        #region editor properties
        /// <summary>
        /// Invoked with the live random, the level and the per-layout copies of the spawn amounts,
        /// so a subscriber can change the amounts for one layout. Any number it draws from the
        /// random shifts every later spawner choice.
        /// </summary>
        public Action<System.Random, LevelGenerationDescriptor, List<LevelGenerationDescriptor.SpawnCategoryAmount>>
            JustBeforeRandomizeSpawners { get; set; }
        #endregion
        
        /// <summary>
        /// All code reads settings through this property, so replacing runtimeSettings changes them
        /// at once.
        /// </summary>
        public LevelGenerationSettings GetSettings => runtimeSettings;

        #region generation Grid

        /// <summary>
        /// Get the gridRoom data from the node data
        /// </summary>
        private GeneratedGrid GenerateGrid(LevelGraph.GridNodeData gridNodeData)
        {
            // Cells are built row by row (y outer, x inner), so when cell (x,y) is reached its
            // left and lower neighbours already exist, which MakeGridLayoutNodeAndLinks needs in
            // order to connect to them.
            GeneratedGrid generatedGrid = new GeneratedGrid();
            // Grid dimensions come from the node data's 2D array: dimension 0 is x, dimension 1 is
            // y.
            int gridSizeX = gridNodeData.levelNodeGrid.GetLength(0);
            int gridSizeY = gridNodeData.levelNodeGrid.GetLength(1);

            // The cell size is taken from the first room of the room type of cell [0,0], and every
            // cell's room is then drawn with ChooseGridRoom for that size, so all cells share one
            // size.
            Vector2Int roomSize = Vector2Int.RoundToInt(GetRoomTypeFromNodeType(gridNodeData.levelNodeGrid[0,0].nodeDescriptor).allRooms[0].RoomDescriptor.roomSize);
            generatedGrid.gridRoomSize = roomSize;
            generatedGrid.doors = new List<DoorData>();
            
            RoomDescriptor[,] roomDescArray = new RoomDescriptor[gridSizeX,gridSizeY];
            GraphGenerator.GraphNode[,] graphNodeArray = new GraphGenerator.GraphNode[gridSizeX,gridSizeY];
            RoomNode[,] roomNodeArray = new RoomNode[gridSizeX,gridSizeY];

            for (int y = 0; y < gridSizeY; y++)
            {
                for (int x = 0; x < gridSizeX; x++)
                {
                    NodeDescriptor nodeDesc = gridNodeData.levelNodeGrid[x,y].nodeDescriptor;
                    
                    //random pick room
                    RoomTypeDescriptor roomTypeDesc = GetRoomTypeFromNodeType(nodeDesc);
                    // Each cell draws from currentRandom, so the cell order above also fixes which
                    // random numbers each cell gets.
                    RoomDescriptor room = roomTypeDesc.ChooseGridRoom(currentRandom, roomSize);
                    
                    // The RoomNode built next takes the grid index x + width * y: in a grid 3
                    // wide, cell (2,1) gets 5. FillLevelLayoutRecursive later adds the layout
                    // offset to these indices.
                    roomDescArray[x, y] = room; //random element of roomtypes

                    //create node, no links for the grid yet
                    graphNodeArray[x, y] = new GraphGenerator.GraphNode
                    {
                        category = nodeDesc.roomCategory,
                        descriptor = nodeDesc
                    };

                    //set node layout
                    roomNodeArray[x, y] = new RoomNode
                    {
                        //index assignement method specific for a grid
                        graphIndex = x + roomNodeArray.GetLength(0) * y,
                        roomCategory = nodeDesc.roomCategory,
                        roomDesc = room,
                        isFinishRoom = nodeDesc.isFinish,
                        isStartRoom = nodeDesc.isStart,
                        isSecret = nodeDesc.isSecret,
                        position = new Vector2(roomSize.x * x, roomSize.y * y),
                        connections = new List<RoomConnection>(),
                        spawnerChance = roomTypeDesc.spawnerChance
                    };
                    // Spawn rates are copied only when the node data has them; otherwise
                    // categorySpawnRates stays unset and RandomizeSpawners falls back to the
                    // category amounts.
                    if (gridNodeData.levelNodeGrid[x, y].categorySpawnRatesData != null)
                    {
                        roomNodeArray[x, y].categorySpawnRates = gridNodeData.levelNodeGrid[x, y].categorySpawnRatesData.ToList();
                    }
                    
                    // handle X and Y links, doors, and generate the final layout door
                    if (x > 0)
                    {
                        // Connects to the left neighbour (offset -1, 0): this cell's left doors
                        // against its right doors.
                        MakeGridLayoutNodeAndLinks(graphNodeArray, roomNodeArray,roomDescArray, x, y, -1 ,0);
                    }
                    if (y > 0)
                    {
                        // Connects to the lower neighbour (offset 0, -1): this cell's down doors
                        // against its up doors.
                        MakeGridLayoutNodeAndLinks(graphNodeArray, roomNodeArray, roomDescArray, x, y, 0 ,-1);
                    }

                    //create outside doors that the final grid will hold
                    List<DoorData> sideDoors = new List<DoorData>();//side doors is the local doors of all grid room we are gonna generate
                    // Only border cells contribute outer doors, and only on the side that faces
                    // outside; a corner cell contributes two sides.
                    if (x == 0)
                    {
                        sideDoors.AddRange(room.doors.Where(d => d.orientation == Door.Orientation.left));
                    }
                    if (y == 0)
                    {
                        sideDoors.AddRange(room.doors.Where(d => d.orientation == Door.Orientation.down));
                    }
                    if (x == gridSizeX - 1)
                    {
                        sideDoors.AddRange(room.doors.Where(d => d.orientation == Door.Orientation.right));
                    }
                    if (y == gridSizeY - 1)
                    {
                        sideDoors.AddRange(room.doors.Where(d => d.orientation == Door.Orientation.up));
                    }
                    
                    //these doors does not take the offset into consideration
                    foreach (DoorData doorData in sideDoors)
                    {
                        // A new DoorData is made so the shift into grid coordinates does not alter
                        // the door stored in the room descriptor. Example: cell (2,1) with 10 by 8
                        // cells moves a door at (10,3) to (30,11).
                        DoorData door = new DoorData {orientation = doorData.orientation,
                            size = doorData.size,doorInOut = doorData.doorInOut,
                            localPosition = doorData.localPosition};
                        door.localPosition += new Vector2(x * roomSize.x, y * roomSize.y);
                        generatedGrid.doors.Add(door);
                    }
                }
            }

            // The cell nodes keep their grid-local positions and indices until
            // FillLevelLayoutRecursive offsets them.
            generatedGrid.roomNodeArray = roomNodeArray;
            
            return generatedGrid;
        }
        
        /// <summary>
        /// Make link and doors between nodes in the grid node
        /// </summary>
        private void MakeGridLayoutNodeAndLinks(GraphGenerator.GraphNode[,] graphNodeArray, 
            RoomNode[,] roomNodeArray, RoomDescriptor[,] roomDescArray,int x, int y, int xOffset, int yOffset)
        {
            //add links between nodes
            graphNodeArray[x+xOffset, y+yOffset].linkedNodes.Add(graphNodeArray[x, y]);
            // Graph links are made both ways even when no door ends up connecting the two cells.
            graphNodeArray[x, y].linkedNodes.Add(graphNodeArray[x+xOffset, y+yOffset]);

            // Doors of this cell that face the neighbour (left or down) and doors of the neighbour
            // that face back (right or up).
            List<DoorData> availableDoors = roomDescArray[x, y].doors.FindAll(
                d => d.orientation == (yOffset == 0? Door.Orientation.left : Door.Orientation.down));
            List<DoorData> availableOtherRoomDoors = roomDescArray[x+xOffset, y+yOffset].doors.FindAll(
                d => d.orientation == (yOffset == 0? Door.Orientation.right : Door.Orientation.up));
            
            // A cell with no door toward the neighbour leaves the pair unconnected without error;
            // the neighbour lacking facing doors while this cell has some aborts the whole grid.
            if (availableDoors == null || availableDoors.Count == 0)
            {
                return;
            }
            
            if (availableOtherRoomDoors == null || availableOtherRoomDoors.Count == 0)
            {
                throw new Exception("the room " + roomDescArray[x + xOffset, y + yOffset].name +  " contains no door going " +
                                    (yOffset == 0? "right" : "up") + ", aborting grid generation");
            }
            // Facing door counts must be equal, because each chosen door is paired with the
            // neighbour door on its row or column.
            if (availableDoors.Count != availableOtherRoomDoors.Count)
            {
                throw new Exception("Error, these two rooms doors are not lined up properly:" 
                    + "\nNode: " + graphNodeArray[x, y].descriptor.name 
                    + " Room: " + roomDescArray[x, y].name  
                    + "\nNode: " + graphNodeArray[x+xOffset, y+yOffset].descriptor.name
                    + " Room: " + roomDescArray[x+xOffset, y+yOffset].name);
            }
            // Between one and all facing doors are connected: with 3 facing doors, Next(1, 4)
            // gives 1, 2 or 3.
            int connectionCount = currentRandom.Next(1, availableDoors.Count + 1);
            for (int i = 0; i < connectionCount; i++)
            {
                int doorIndex = currentRandom.Next(availableDoors.Count);
                DoorData randomDoor = availableDoors[doorIndex];

                // The other side's door on this door's row or column is the one it connects to.
                DoorData otherRoomDoor = availableOtherRoomDoors.Find(d => 
                        (yOffset == 0) ? d.localPosition.y == randomDoor.localPosition.y : d.localPosition.x == randomDoor.localPosition.x);
                // A chosen door with no neighbour door on its row or column aborts the grid.
                if (otherRoomDoor == null)
                {
                    throw new Exception("the room " + roomDescArray[x, y].name +  " has an incompatible door on the " +
                                        (yOffset == 0? "left" : "down") + " side with the room" +
                                        roomDescArray[x + xOffset, y + yOffset].name  + ", aborting");
                }
                
                //create links
                RoomConnection c1 = new RoomConnection
                {
                    connectingDoor = new DoorData()
                    {
                        orientation = availableDoors[doorIndex].orientation, 
                        localPosition = availableDoors[doorIndex].localPosition, 
                        size = availableDoors[doorIndex].size
                    },
                    myIndex = roomNodeArray[x, y].connections.Count,
                    myNodeGraphIndex = x + roomNodeArray.GetLength(0) * y,
                    otherNodeGraphIndex = x + xOffset + roomNodeArray.GetLength(0) * (y + yOffset),
                    otherRoomDoorIndex = roomNodeArray[x + xOffset, y + yOffset].connections.Count
                };
                // Both connections are built before either is added, so each Count read here is
                // the index the new entry will get, and each side records the other's node index
                // and connection index.
                RoomConnection c2 = new RoomConnection
                {
                    connectingDoor = new DoorData()
                    {
                        orientation = otherRoomDoor.orientation, 
                        localPosition = otherRoomDoor.localPosition, 
                        size = otherRoomDoor.size
                    },
                    myIndex = roomNodeArray[x + xOffset, y + yOffset].connections.Count,
                    myNodeGraphIndex = x + xOffset + roomNodeArray.GetLength(0) * (y + yOffset),
                    otherNodeGraphIndex = x + roomNodeArray.GetLength(0) * y,
                    otherRoomDoorIndex = roomNodeArray[x, y].connections.Count
                };

                roomNodeArray[x, y].connections.Add(c1);
                roomNodeArray[x + xOffset, y + yOffset].connections.Add(c2);
                
                //remove doors after use
                availableDoors.RemoveAt(doorIndex);
                // Used doors leave both pools, so later iterations of this loop pick distinct
                // pairs.
                availableOtherRoomDoors.Remove(otherRoomDoor);
            }
        }

        #endregion

        #region generate node rooms and instance

        /// <summary>
        /// Returns true if the new grid was successfully made, false if no doors were compatible with any of the rooms inside the grid
        /// (rollback required, this grid cannot lead to a fully completing level generation)
        /// </summary>
        private bool MakeGridRooms(LevelGraph.GridNodeData gridNodeData, NodeRoomAndInstance currentNodeRoomInst, 
            NodeGridAndInstance childGridNri, List<Rect> allRoomsRect)
        {
            
            // Parent doors and child doors already tried for this grid; the child list is cleared
            // for each new parent door.
            List<RoomDoor> excludedCurrentRoomDoors = new List<RoomDoor>();
            List<RoomDoor> excludedChildDoors = new List<RoomDoor>();

            // When the entry link targets one cell of the grid, every outer door that does not
            // belong to that cell is marked Out, which keeps it from being chosen as the entry
            // door below. The offset gridRoomSize * cellIndex moves the cell's own doors into grid
            // coordinates for the comparison.
            if (gridNodeData.previousNodes[0].isCellPort)//if it has an instance inside that is a cell port
            {
                Vector2Int entryCellCoords = childGridNri.node.previousNodes[0].cellIndex;
                foreach (RoomDoor door in childGridNri.allDoors)
                {
                    if (!childGridNri.genGrid.roomNodeArray[entryCellCoords.x, entryCellCoords.y].roomDesc.doors.Exists
                        (d => d.IsSame(door.door, childGridNri.genGrid.gridRoomSize * entryCellCoords)))
                    {
                        door.door.doorInOut = DoorData.DoorInOut.Out;
                    }
                }
            }
            
            bool success = false;
            
            while (!success)
            {
                // Draws a parent door whose opposite orientation exists among the grid's outer
                // doors; each drawn door is excluded so it is not drawn again.
                RoomDoor currentRoomDoor = 
                    GetRandomAvailableDoorFromNodeRoomToGrid(currentNodeRoomInst, childGridNri, excludedCurrentRoomDoors);
                
                //to little possibility of door
                if (currentRoomDoor == null)
                {
                    // No parent door is left to try, so the caller marks the attempt as failed.
                    return false;
                }
                excludedCurrentRoomDoors.Add(currentRoomDoor);
                
                bool foundCompatibleDoor = true;//temp value
                excludedChildDoors.Clear();
                // Tries child doors facing the chosen parent door until one fits or none is left,
                // in which case the outer loop draws the next parent door.
                while (!success & foundCompatibleDoor)//while we could not find compatible doors
                {
                    RoomDoor childDoor = null;
                    
                    //look up for compatible doors on the child, the child orientation needs to be head back to our doors
                    List<RoomDoor> roomDoors = childGridNri.allDoors.Where(door => door.available && door.door.doorInOut != DoorData.DoorInOut.Out
                        && !excludedChildDoors.Contains(door) && door.door.orientation == Door.GetOpposedOrientation(currentRoomDoor.door.orientation)).ToList();
                    // Where matches is empty, the inner loop stops and the next parent door is
                    // drawn.
                    if (roomDoors == null || roomDoors.Count == 0)
                    {
                        foundCompatibleDoor = false;
                        break;
                    }
                    
                    // Uniform pick among the matching doors: the random value is scaled by their
                    // count and the walk stops at the first door whose running position exceeds
                    // it; a value of 1.7 stops at the second door, since 1.7 < 2.
                    float randomCompatibleDoor = GraphGenerator.NextFloat(currentRandom) * roomDoors.Count;
                    float realDoorPos = 0;
                    foreach (var door in roomDoors)
                    {
                        realDoorPos++;
                        if (randomCompatibleDoor < realDoorPos)
                        {
                            childDoor = door;
                            excludedChildDoors.Add(door);
                            break;
                        }
                    }
                    if (childDoor != null)
                    {
                        // Only PerfectFit is accepted for grids; NotSoFit and NoFit both move on
                        // to another child door. With preemptiveRoomCheck off, any non-overlapping
                        // position counts as PerfectFit.
                        RoomFitResults result = CheckIfNewRoomFits(childGridNri, currentNodeRoomInst, 
                            childDoor.door, currentRoomDoor.door, allRoomsRect, GetSettings.preemptiveRoomCheck);
                        switch (result)
                        {
                            case RoomFitResults.PerfectFit:
                                success = true; 
                                break;
                            case RoomFitResults.NotSoFit:
                                break;
                            case RoomFitResults.NoFit:
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    if (success)
                    {
                        // The grid is placed by its chosen door, and both doors are marked used
                        // and pointed at each other so the layout pass can follow the link.
                        Rect childRoomRect = childGridNri.GetRectIfRoomIsSpawnedHere(currentNodeRoomInst.position, childDoor.door, currentRoomDoor.door);
                        childGridNri.position = childRoomRect.position;
                        
                        //we indicate that we used the doors we've chosen
                        currentRoomDoor.leadsToRoom = childGridNri;
                        currentRoomDoor.available = false;
                        childDoor.leadsToRoom = currentNodeRoomInst;
                        childDoor.available = false;

                        // Recording the rectangle makes later rooms avoid the grid.
                        allRoomsRect.Add(childRoomRect);
                    }
                }
            }
            // Reached only after success, since the loops above exit only then or by returning
            // false.
            return true;
        }

        #endregion

        /// <summary>
        /// Entry point: stores the callback, logs any problems found in the level data without
        /// stopping, snapshots the banned rooms and starts the coroutine on the singleton. It
        /// returns at once; the result arrives only through the callback.
        /// </summary>
        public void GenerateLevel(System.Action<bool, LevelLayout> finishedCallback = null, bool resetAlreadyDoneRoomsInRun = false, Vector3 offset = new Vector3())
        {
            onGenerationFinished = finishedCallback;
            
            CheckLevelForErrors(level);
            
            // The snapshot is taken before the optional reset, and the reset then clears both
            // collections, so GetRunBannedRooms returns an empty list after a reset.
            alreadyDoneRoomsInRunSave = alreadyDoneRoomsInRun.ToList();//make a copy of this for safety
            if (resetAlreadyDoneRoomsInRun)
            {
                alreadyDoneRoomsInRun.Clear();
                alreadyDoneRoomsInRunSave.Clear();
            }
            
            // The offset is passed through to the level art step at the end of a successful
            // attempt.
            GeneratorUtility.StartCoroutine(GenerateLevel(firstTry: true, offset: offset), Instance);
        }
        
        /// <summary>
        /// One call runs attempts in a loop until one succeeds, tries run out or an exception stops
        /// it. Each attempt rebuilds its working lists; the random and the chosen graph are only
        /// recreated on the first try, on test and stat runs, or after a seed bump.
        /// </summary>
        private IEnumerator GenerateLevel(bool firstTry = true, bool isTest = false, Vector3 offset = new Vector3())
        {
            // Set again at the end of an attempt that should be followed by another one.
            bool retry = true;
            //set when the seed changed, a new level graph must then be instanced
            bool needNewLevelTested = false;

            while (retry)
            {
                retry = false;

                // we only collect garbage every X failures
                if (!firstTry)
                {
                    // Also true on the try right after counter 0, so the first retry of a call
                    // with a reset counter always collects.
                    if ((currentGenerationTryCpt % GetSettings.yieldEvery) == 0)
                    {
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    }
                }
                
                //CHECK ERRORS IN LEVEL
                if (level == null)
                {
                    // A missing level or graph list ends the coroutine without invoking the
                    // callback.
                    if(GetSettings.logs) MagicDebug.DebugLogError("Cannot generate level : null settings");
                    yield break;
                }
                if (level.AllLevelGraphUnion == null || level.AllLevelGraphUnion.Count < 1)
                {
                    if(GetSettings.logs) MagicDebug.DebugLogError("Cannot generate level : null graph");
                    yield break;
                }

                // Seed refresh only happens on a first try, a test or a stat run, so retries
                // within a call keep the seed they started with.
                if (GetSettings.autoSeedRefresh)
                {
                    if (firstTry || isTest || statRun)
                    {
                        if (!GetSettings.seedValueIsInitialized)
                        {
                            GetSettings.RandomizeSeed();
                        }
                    }
                }

                //level gen fail handle
                LevelGenFailType wentWrong = LevelGenFailType.None;

                //node de graph dejà ajouté au lvl
                List<LevelGraph.NodeData> addedLevelNodeDatas = new List<LevelGraph.NodeData>();

                //rectangle des rooms ajouté au fur et a mesure (prendre en compte collisions + offset)
                List<Rect> allRoomsRect = new List<Rect>();

                #region rooms Lists

                //liste des rooms pas encore généré mais ajouté (seulement le type de room suivant room graph)
                List<NodeRoomAndInstance> currentSpawnList = new List<NodeRoomAndInstance>();

                //in the run already generated rooms
                List<NodeRoomAndInstance> allSpawnedRooms = new List<NodeRoomAndInstance>();

                //liste de rooms dejà utilisé dans l'actuel run (à rajouter des alreadyDoneRoomsInRun à la fin de la generation) (on utilise des room descriptors car scenref null en editor)
                HashSet<string> allExcludedRooms = new HashSet<string>(alreadyDoneRoomsInRun);
                // onlyOnceInRun rooms placed in this attempt; on success in play mode they are
                // added to alreadyDoneRoomsInRun so later generations avoid them too.
                HashSet<string> excludedRoomsThisRun = new HashSet<string>();

                #endregion
                #region non generation relatives

                // Enumerated when deciding which directions the next room type could accept from a
                // corridor.
                Array orientations = Enum.GetValues(typeof(Door.Orientation));
                Dictionary<Door.Orientation, bool> availableOrientFromNextRoom = new Dictionary<Door.Orientation, bool>();
                //nous permet de suivre les portes indépendament des node (bien qu'elles ai une réferences) mieux pour les exclures 1 par 1 plus tard
                List<RoomDoor> excludedCurrentRoomDoors = new List<RoomDoor>();
                //nous permet de storer des lists dont les élément seront réutilisés afin de pas créer de garbage en boucle
                List<DoorData> triedDoors = new List<DoorData>();
                #endregion

                #region initialize status checks and current node room

                // Releases every room type whose weighted rooms are all excluded by earlier runs,
                // before any room is drawn.
                CheckExcludedRoomsForBlockers(allExcludedRooms);
                FinalLevelGraph runLevelGraph = new FinalLevelGraph();

                NodeRoomAndInstance currentNodeRoomInst = null;
                NodeRoomAndInstance nodeRoom = null;
                bool isCorridorFix = false;
                int consecutiveCorridorFix = 0;

                try
                {
                    // A new Random and a new graph are made only in these cases; a plain retry
                    // keeps drawing from the same Random with the same graph, so it explores
                    // different choices instead of repeating the failed ones.
                    if (firstTry || isTest || statRun || needNewLevelTested)
                    {
                        currentRandom = new System.Random(GetSettings.seed);
                        
                        //pick the first LevelGraph randomly
                        float sumAllRandoms = level.AllLevelGraphUnion.Sum(g => g.weight);
                        // Weighted graph pick: with weights 1 and 3 the total is 4, and a draw of
                        // 2.5 passes index 0 (running total 1) and stops at index 1 (running total
                        // 4). If every weight is zero nothing satisfies the test and index 0 is
                        // used.
                        float realRandomValue = (float) currentRandom.NextDouble() * sumAllRandoms;
                        float nextRandomValue = 0;
                        int chosenGraph = 0;
                        for (int i = 0; i < level.AllLevelGraphUnion.Count; i++)
                        {
                            nextRandomValue += level.AllLevelGraphUnion[i].weight;
                            if (realRandomValue < nextRandomValue)
                            {
                                chosenGraph = i;
                                break;
                            }
                        }
                        LevelGraph lGraph = level.AllLevelGraphUnion[chosenGraph].graph;

                        // MakeFinalGraph draws from the fresh Random, so graph resolution is
                        // reproducible from the seed.
                        finalLevelGraph = MakeFinalGraph(lGraph);
                        needNewLevelTested = false;
                    }

                    //copie des nodes du graph final pour cet essai, on garde le start node correspondant
                    runLevelGraph.nodes = new Dictionary<string, LevelGraph.NodeData>();
                    foreach (var kvPair in finalLevelGraph.nodes)
                    {
                        // The attempt works on the nodes returned by Copy, and the start node is
                        // found by reference against the final graph's start so the attempt's own
                        // copy is used.
                        LevelGraph.NodeData copy = kvPair.Value.Copy();//copied nodes
                        runLevelGraph.nodes.Add(copy.guid, copy);
                            
                        if (kvPair.Value == finalLevelGraph.startNodeData)
                        {
                            runLevelGraph.startNodeData = copy;
                        }
                    }

                    //choose start node descriptors
                    List<LevelGraph.LevelNodeData> allNodes = new List<LevelGraph.LevelNodeData>();
                    foreach (var KvPair in runLevelGraph.nodes)
                    {
                        allNodes.AddRange(KvPair.Value.GetLevelNodes());
                    }
                    // Categories are assigned anew on every attempt, on the attempt's nodes.
                    SelectRoomCategories(allNodes);
                    
                    // Reset per attempt; TryAddingCorridor builds the corridor guid from it.
                    corridorFixCount = 0;//reset anti-stuck for grid
                    switch (runLevelGraph.startNodeData)
                    {
                        case LevelGraph.LevelNodeData startLevelNodeData:
                        {
                            //instanciate node
                            RoomTypeDescriptor roomTypeDesc = 
                                GetRoomTypeFromNodeType(startLevelNodeData.nodeDescriptor);
                            // The start room is drawn while respecting rooms banned by earlier
                            // runs.
                            RoomTypeDescriptor.RoomDescAndChances currentRoom = 
                                roomTypeDesc.ChooseRoom(currentRandom, allExcludedRooms);
                            currentNodeRoomInst = new NodeRoomDescAndInstance(currentRoom.RoomDescriptor); 
                            currentNodeRoomInst.node = runLevelGraph.startNodeData;//new forced rule about node data containing a reference to the origin node in graph

                            //without this line, the generator will never use the start room anywhere else than on the first room position
                            if (roomTypeDesc.onlyOnceInRun)
                            {
                                // An onlyOnceInRun start room is banned for this attempt, queued
                                // for the run-wide ban on success, and recorded as the last room
                                // of its type.
                                allExcludedRooms.Add(currentRoom.RoomDescriptor.SceneGuid);
                                excludedRoomsThisRun.Add(currentRoom.RoomDescriptor.SceneGuid);

                                if (lastUsedRoomByType.ContainsKey(roomTypeDesc.name))
                                    lastUsedRoomByType[roomTypeDesc.name] = currentRoom.RoomDescriptor.SceneGuid;
                                else
                                    lastUsedRoomByType.Add(roomTypeDesc.name, currentRoom.RoomDescriptor.SceneGuid);
                            }
                            else if (currentRoom.once || roomTypeDesc.once)
                            {
                                // A once room is banned only for this attempt; it is not added to
                                // the run-wide set.
                                allExcludedRooms.Add(currentRoom.RoomDescriptor.SceneGuid);
                            }

                            break;
                        }
                        case LevelGraph.GridNodeData gridNodeData:
                            // A grid start is generated immediately and draws from the random.
                            currentNodeRoomInst = new NodeGridAndInstance(gridNodeData);
                            break;
                        default:
                            throw new Exception("there is an unrecognized node type in startNodeData in the final graph");
                    }
                    // Init must run before the start room's doors are counted or drawn from.
                    currentNodeRoomInst.Init();
                    allSpawnedRooms.Add(currentNodeRoomInst);
                    currentSpawnList.Add(currentNodeRoomInst);

                    generationFailure = false;
                    generationSuccess = false;
                    failMessage = "";
                }
                catch (Exception e)
                {
                    // A failure while setting up the attempt reports failure at once and does not
                    // retry.
                    MagicDebug.DebugLogException(e);
                    onGenerationFinished?.Invoke(false, null);
                    yield break;
                }

                #endregion
                
                if (firstTry)
                {
                    // A new call resets the try counter; retries keep counting.
                    currentGenerationTryCpt = 0;
                }
                
                //la current room 'start' est a la position 0,0
                currentNodeRoomInst.position = Vector2.zero;
                // The start room is placed at the origin and its rectangle is the first obstacle.
                allRoomsRect.Add(currentNodeRoomInst.GetRect());

                // currentSpawnList works as a stack: the last room is taken, all its children are
                // placed and pushed, then it is removed, so placement proceeds depth first. The
                // loop ends when the stack is empty or any step failed.
                while (currentSpawnList.Count > 0 && wentWrong == LevelGenFailType.None)
                {
                    // Room types exhausted by this attempt's placements are released before each
                    // parent is processed.
                    CheckExcludedRoomsForBlockers(allExcludedRooms);

                    // Counts parent steps in a row that inserted a corridor; more than four logs
                    // an error, and the corridor branch refuses once the streak reaches four.
                    if (isCorridorFix)
                    {
                        consecutiveCorridorFix++;
                        if (consecutiveCorridorFix > 4)
                        {
                            MagicDebug.DebugLogError("Corridor fixing went infinite (or veeeeery long), " +
                                                     "something is probably wrong with your LevelGenerationDescriptor");
                        }
                    }
                    else
                    {
                        consecutiveCorridorFix = 0;
                    }

                    isCorridorFix = false;
                    
                    // The most recently pushed room becomes the parent.
                    currentNodeRoomInst = currentSpawnList[currentSpawnList.Count - 1];
                    // check nodes of that room type thingy
                    
                    for (int i = 0; i < currentNodeRoomInst.node.nextNodes.Count && wentWrong == LevelGenFailType.None; i++)
                    {
                        // A link whose target was dropped from the final graph makes the attempt
                        // fail.
                        if (!runLevelGraph.nodes.ContainsKey(currentNodeRoomInst.node.nextNodes[i].linkedNodeGuid))
                        {
                            //has a link to a node that does not exists in the final graph
                            wentWrong = LevelGenFailType.NoPossibleDoor;
                            break;
                        }
                        
                        LevelGraph.NodeData childNriNode = runLevelGraph.nodes[currentNodeRoomInst.node.nextNodes[i].linkedNodeGuid];
                        // Nodes already recorded as processed are skipped, so their links are not
                        // placed again.
                        if (!addedLevelNodeDatas.ContainsCustom(childNriNode))
                        {
                            switch (childNriNode)
                            {
                                case LevelGraph.GridNodeData gridNodeData:
                                {
                                    NodeGridAndInstance childGridNri = null;
                                    bool madeGridRooms = false;

                                    try
                                    {
                                        // Construction generates the grid and Init copies its
                                        // outer doors before the fit search.
                                        childGridNri = new NodeGridAndInstance(gridNodeData);
                                        nodeRoom = childGridNri;
                                        nodeRoom.Init();
                                        
                                        madeGridRooms = MakeGridRooms(gridNodeData, currentNodeRoomInst, childGridNri, allRoomsRect);
                                    }
                                    catch (Exception e)
                                    {
                                        MagicDebug.DebugLogException(e);
                                        // The break leaves the switch, and the loop condition then
                                        // sees the error and stops.
                                        wentWrong = LevelGenFailType.ExceptionOccurred;
                                        break;
                                    }

                                    // Only a placed grid is pushed; MakeGridRooms has already
                                    // linked its doors.
                                    if (madeGridRooms)//finaly done wow
                                    {
                                        MagicGameObject.AddUniqueList(currentSpawnList, nodeRoom);
                                        MagicGameObject.AddUniqueList(allSpawnedRooms, nodeRoom);
                                    }
                                    else
                                    {
                                        // No parent door allowed the grid to fit, so the attempt
                                        // fails.
                                        wentWrong = LevelGenFailType.NoPossibleDoor;
                                        //could not add grid rooms
                                    }
                                    
                                    break;
                                }
                                case LevelGraph.LevelNodeData childLevelNode:
                                {
                                    // Parent doors tried for the previous child are available
                                    // again for this one.
                                    excludedCurrentRoomDoors.Clear();

                                    // The room descriptor is assigned later, for each candidate
                                    // drawn.
                                    nodeRoom = new NodeRoomDescAndInstance();
                                    nodeRoom.node = childLevelNode;

                                    RoomTypeDescriptor roomTypeDesc = null;
                                    try
                                    {
                                        roomTypeDesc = GetRoomTypeFromNodeType(childLevelNode.nodeDescriptor);
                                    }
                                    catch (Exception e)
                                    {
                                        MagicDebug.DebugLogException(e);
                                        wentWrong = LevelGenFailType.ExceptionOccurred;
                                        break;
                                    }

                                    // Each pass uses one parent door; the loop ends on placement,
                                    // on running out of doors, on a missing category or on an
                                    // exception.
                                    bool roomPlaced = false;
                                    RoomDoor currentRoomDoor = null;

                                    //try the doors of the current room one after the other until the child room fits
                                    while (!roomPlaced)
                                    {
                                        currentRoomDoor = null;
                                        bool currentRoomNriHasNoMoreDoors = false;
                                        try
                                        {
                                            List<RoomDoor> nriDoors = currentNodeRoomInst.allDoors;
                                            // For a cell port link the parent must be a grid, and
                                            // only the outer doors belonging to the linked cell
                                            // are offered; the grid offset moves the cell's doors
                                            // into grid coordinates for the comparison.
                                            if (currentNodeRoomInst.node.nextNodes[i].isCellPort)
                                            {
                                                nriDoors = new List<RoomDoor>();
                                                NodeGridAndInstance currentNodeGridInst = currentNodeRoomInst as NodeGridAndInstance;
                                                foreach (RoomDoor door in currentNodeRoomInst.allDoors)
                                                {
                                                    if (currentNodeGridInst.genGrid.roomNodeArray[currentNodeRoomInst.node.nextNodes[i].cellIndex.x,
                                                        currentNodeRoomInst.node.nextNodes[i].cellIndex.y].roomDesc.doors.Exists
                                                        (d => d.IsSame(door.door, currentNodeGridInst.genGrid.gridRoomSize *
                                                            currentNodeRoomInst.node.nextNodes[i].cellIndex)))
                                                    {
                                                        nriDoors.Add(door);
                                                    }
                                                }
                                            }
                                            // Draws a usable parent door for which the child's
                                            // room type has a non-excluded room with a matching
                                            // door.
                                            currentRoomDoor = 
                                                GetRandomAvailableDoorFromNodeRoom(nriDoors, roomTypeDesc, excludedCurrentRoomDoors, allExcludedRooms);

                                            // When no door qualifies, exhausted room types are
                                            // released for each still usable door's opposite
                                            // orientation, and the draw is made once more.
                                            if (currentRoomDoor == null)
                                            {
                                                MagicDebug.DebugLogError("current room " + currentNodeRoomInst);
                                                foreach (var door in nriDoors)
                                                {
                                                    if (door.available && door.door.doorInOut != DoorData.DoorInOut.In 
                                                                       && !excludedCurrentRoomDoors.Contains(door))
                                                    {
                                                        CheckExcludedRoomsForBlockers(allExcludedRooms, roomTypeDesc, (Orientation) Door.GetOpposedOrientation(door.door.orientation));
                                                    }
                                                }
                                                
                                                //should not be null because we remove previously unused room ?
                                                currentRoomDoor = 
                                                    GetRandomAvailableDoorFromNodeRoom(nriDoors, roomTypeDesc, excludedCurrentRoomDoors, allExcludedRooms);
                                            }

                                            int nbDoors = currentNodeRoomInst.allDoors.Count(door => door.available && door.door.doorInOut != DoorData.DoorInOut.In 
                                                                                                     && !excludedCurrentRoomDoors.Contains(door)
                                                                                                && RoomTypeContainsDoorWithDirectionOpposedTo(roomTypeDesc, door.door.orientation, allExcludedRooms, DoorData.DoorInOut.Out));
                                            // Set when the door just chosen is the last usable
                                            // one (nbDoors leaves out the doors already tried);
                                            // only then is a corridor fix allowed, so corridors
                                            // are a last resort.
                                            currentRoomNriHasNoMoreDoors = nbDoors == 1;
                                        }
                                        catch (Exception e)
                                        {
                                            MagicDebug.DebugLogException(e);
                                            wentWrong = LevelGenFailType.ExceptionOccurred;
                                            break;
                                        }
                                        
                                        // Still no usable door on this parent, so the attempt
                                        // fails.
                                        if (currentRoomDoor == null)//no more door on this master room
                                        {
                                            wentWrong = LevelGenFailType.NoPossibleDoor;
                                            break;
                                        }

                                        //room type precise check
                                        if (!roomTypeDesc.allRooms.Exists(r => r.category == childLevelNode.roomCategory))
                                        {
                                            failMessage += "No room in " + roomTypeDesc.name + " roomTypeDesc with the " 
                                                + RoomCategories.GetInstance().GetNameFromValue(childLevelNode.roomCategory) + " category";
                                            
                                            wentWrong = LevelGenFailType.NoPossibleDoor;
                                            break;
                                        }

                                        //at that point every test necessary has passed, we can confirm this as a good try
                                        bool goodTry = false;

                                        // Best fallback found across tries: a room whose only
                                        // issue was NotSoFit, and the door that produced it.
                                        DoorData potentialMyDoor = null;
                                        DoorData potentialOtherRoomDoor = null;

                                        // Counts failed draws for this parent door; each failure
                                        // also bans the drawn room for this door.
                                        int randomTryCpt = 0;
                                        RoomTypeDescriptor.RoomDescAndChances potentialRoom = null;
                                        Vector2 myRoomPosition = Vector2.zero;
                                        try
                                        {
                                            DoorData currentDoorData = currentRoomDoor.door;
                                            // The door is excluded before trying so later passes
                                            // for this child move on to other doors.
                                            excludedCurrentRoomDoors.Add(currentRoomDoor);
                                            
                                            //here, the selected room may have been used in this branch of the graph, so we add a room exclution
                                                HashSet<string> excludedRoomSceneGuid = new HashSet<string>();
                                                // Per-door exclusions start from the attempt's
                                                // exclusions; rooms rejected below are added only to
                                                // this copy.
                                                excludedRoomSceneGuid.UnionWith(allExcludedRooms);
                                                
                                                if (GetSettings.preventSameRoomTwiceInARow)
                                                {
                                                    NodeRoomDescAndInstance currentNodeRoomDescAndInstance = currentNodeRoomInst as NodeRoomDescAndInstance;
                                                    if (currentNodeRoomDescAndInstance != null)
                                                        excludedRoomSceneGuid.Add(currentNodeRoomDescAndInstance.roomDesc.SceneGuid);
                                                }

                                            potentialRoom = null;
                                            potentialMyDoor = null;

                                            myRoomPosition = Vector2.zero;

                                            //here we choose a room while making sure that a "connection" can be made to an incoming room
                                            while (!goodTry & randomTryCpt < GetSettings.maxTriesPerRoom)
                                            {
                                                bool pick = false;
                                                
                                                Door.Orientation requestedDoorOrientation = Door.GetOpposedOrientation(currentDoorData.orientation);
                                                // Returns null when no room of the type has a door
                                                // in the requested orientation that is not excluded.
                                                RoomTypeDescriptor.RoomDescAndChances room = roomTypeDesc.ChooseRoom
                                                    (currentRandom, requestedDoorOrientation, childLevelNode, excludedRoomSceneGuid);
                                                if (room != null)
                                                {
                                                    (nodeRoom as NodeRoomDescAndInstance).roomDesc = room.RoomDescriptor;
                                                    nodeRoom.Init();
                                                }
                                                else
                                                {
                                                    // No room can be drawn: a corridor is inserted only
                                                    // when this was the parent's last usable door, the
                                                    // node allows it, the streak is below four and
                                                    // corridor pieces exist.
                                                    NodeRoomDescAndInstance corridorFix = null;
                                                    
                                                    //making corridor
                                                    if (currentRoomNriHasNoMoreDoors
                                                        && !childLevelNode.nodeDescriptor.noCorridorFix && consecutiveCorridorFix < 4 && level.corridorFix != null
                                                        && level.corridorFix.allRooms != null && level.corridorFix.allRooms.Count > 0)
                                                    {
                                                        // The reused map is reset so each orientation starts
                                                        // as unavailable.
                                                        foreach (Door.Orientation or in orientations)
                                                        {
                                                            if (!availableOrientFromNextRoom.ContainsKey(or))
                                                            {
                                                                availableOrientFromNextRoom.Add(or, false);
                                                            }
                                                            availableOrientFromNextRoom[or] = false;
                                                        }
                                                        // Marks every orientation for which some
                                                        // non-excluded room of the child type answers true
                                                        // to ContainsDoorWithOrientation with DoorInOut.Out;
                                                        // CheckSpaceInAllDirections only picks directions
                                                        // whose opposite is marked.
                                                        foreach (RoomTypeDescriptor.RoomDescAndChances possibleNextRoom in roomTypeDesc.allRooms)
                                                        {
                                                            if (possibleNextRoom != null)
                                                            {
                                                                if (!allExcludedRooms.Contains(possibleNextRoom.RoomDescriptor.SceneGuid))
                                                                {
                                                                    foreach (Door.Orientation or in orientations)
                                                                    {
                                                                        if (!availableOrientFromNextRoom[or] && possibleNextRoom.RoomDescriptor.ContainsDoorWithOrientation(or, DoorData.DoorInOut.Out))
                                                                        {
                                                                            availableOrientFromNextRoom[or] = true;
                                                                        }
                                                                    }
                                                                }        
                                                            }
                                                        }
                                                        
                                                        // On success the corridor has already been relinked
                                                        // between parent and child in the graph.
                                                        corridorFix = TryAddingCorridor(currentNodeRoomInst, nodeRoom, currentDoorData, allRoomsRect, availableOrientFromNextRoom, consecutiveCorridorFix);
                                                    }
                                                    
                                                    if (corridorFix != null)
                                                    {
                                                        // The corridor replaces the child for this step; it
                                                        // is pushed, and the child is placed later when the
                                                        // corridor is processed as a parent.
                                                        nodeRoom = corridorFix;
                                                        pick = true;
                                                        isCorridorFix = true;
                                                        // The corridor already fits on its door facing the current room.
                                                        potentialOtherRoomDoor = corridorFix.roomDesc.GetDoorDataWithOrientation(requestedDoorOrientation, DoorData.DoorInOut.None);
                                                        goodTry = true;
                                                    }
                                                    else
                                                    {
                                                        // Falls back to the NotSoFit room remembered from an
                                                        // earlier draw, at its remembered door.
                                                        if (potentialRoom != null)
                                                        {
                                                            pick = true;
                                                            room = potentialRoom;
                                                            potentialOtherRoomDoor = potentialMyDoor;
                                                            (nodeRoom as NodeRoomDescAndInstance).roomDesc = room.RoomDescriptor;
                                                            nodeRoom.Init();
                                                            nodeRoom.position = myRoomPosition;
                                                            goodTry = true;
                                                        }
                                                        else
                                                        {
                                                            // Nothing fits and there is no fallback; the break
                                                            // leaves the draw loop for this door.
                                                            wentWrong = LevelGenFailType.NoPossibleRoom;
                                                            break;
                                                        }
                                                    }
                                                }
                                                
                                                // A room was drawn; its doors facing the parent are
                                                // now tried one by one.
                                                if (!pick)
                                                {
                                                    //this is where we are certain that we can spawn this room, though it may not properly fit in some cases
                                                    bool doorChosen = false;

                                                    triedDoors.Clear();

                                                    while (!doorChosen)
                                                    {
                                                        // Random door of the requested orientation not yet
                                                        // tried; null means every such door has been tried.
                                                        potentialOtherRoomDoor = (nodeRoom as NodeRoomDescAndInstance).roomDesc.GetRandomDoorDataWithOrientation
                                                            (currentRandom, requestedDoorOrientation, triedDoors, DoorData.DoorInOut.Out);

                                                        if (potentialOtherRoomDoor == null)
                                                        {
                                                            break;
                                                        }
                                                        triedDoors.Add(potentialOtherRoomDoor);

                                                        // PerfectFit ends both loops; NotSoFit is remembered
                                                        // as a fallback and the search goes on; NoFit just
                                                        // tries the next door.
                                                        switch (CheckIfNewRoomFits(nodeRoom, currentNodeRoomInst, potentialOtherRoomDoor, currentDoorData, allRoomsRect, GetSettings.preemptiveRoomCheck))
                                                        {
                                                            case RoomFitResults.PerfectFit:
                                                                goodTry = true;
                                                                doorChosen = true;
                                                                break;
                                                            case RoomFitResults.NotSoFit:
                                                                // A later NotSoFit replaces an earlier one, so the
                                                                // fallback is the last such room found.
                                                                potentialRoom = room;
                                                                potentialMyDoor = potentialOtherRoomDoor;
                                                                break;
                                                            default:
                                                                throw new ArgumentOutOfRangeException();
                                                            case RoomFitResults.NoFit:
                                                                break;
                                                        }
                                                    }
                                                }

                                                if (!goodTry)
                                                {
                                                    randomTryCpt += 1;
                                                    // A rejected room is banned only for this parent
                                                    // door.
                                                    excludedRoomSceneGuid.Add((nodeRoom as NodeRoomDescAndInstance).roomDesc.SceneGuid);
                                                }
                                                else
                                                {
                                                    // The child is placed by the chosen door pair; its
                                                    // side of the link is set here, and the parent side
                                                    // once the loop ends.
                                                    Rect childRoomRect = nodeRoom.GetRectIfRoomIsSpawnedHere(currentNodeRoomInst.position, 
                                                        potentialOtherRoomDoor, currentDoorData);
                                                    nodeRoom.position = childRoomRect.position;
             
                                                    nodeRoom.SetDoorNotAvailable(potentialOtherRoomDoor);
                                                    nodeRoom.SetDoorLeadsTo(potentialOtherRoomDoor, currentNodeRoomInst);
                                                    
                                                    //add this possibly valid rect to the list of occupied visual space
                                                    allRoomsRect.Add(childRoomRect);

                                                    // room is null for corridor pieces, so corridors
                                                    // never enter the room exclusions.
                                                    if (room != null)
                                                    {                                            
                                                        // onlyOnceInRun rooms are banned for the attempt,
                                                        // queued for the run-wide ban and recorded as last
                                                        // used; once rooms are banned for this attempt only.
                                                        if (roomTypeDesc.onlyOnceInRun)
                                                        {
                                                            // in this case we add the room to the final hashSet and remove it in the end of the process
                                                            allExcludedRooms.Add((nodeRoom as NodeRoomDescAndInstance).roomDesc.SceneGuid);
                                                            excludedRoomsThisRun.Add((nodeRoom as NodeRoomDescAndInstance).roomDesc.SceneGuid);

                                                            if (lastUsedRoomByType.ContainsKey(roomTypeDesc.name))
                                                                lastUsedRoomByType[roomTypeDesc.name] = (nodeRoom as NodeRoomDescAndInstance).roomDesc.SceneGuid;
                                                            else
                                                                lastUsedRoomByType.Add(roomTypeDesc.name, (nodeRoom as NodeRoomDescAndInstance).roomDesc.SceneGuid);
                                                        }
                                                        else if (room.once || roomTypeDesc.once)
                                                        {
                                                            allExcludedRooms.Add((nodeRoom as NodeRoomDescAndInstance).roomDesc.SceneGuid);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            MagicDebug.DebugLogException(e);
                                            wentWrong = LevelGenFailType.ExceptionOccurred;
                                            break;
                                        }

                                        // Placement needs a fitting try, the child door and a
                                        // descriptor.
                                        if (goodTry && potentialOtherRoomDoor != null && (nodeRoom as NodeRoomDescAndInstance).roomDesc != null)
                                        {
                                            roomPlaced = true;
                                        }
                                        else if (wentWrong == LevelGenFailType.NoPossibleDoor)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // Any other outcome, including NoPossibleRoom from the
                                            // draw loop, is cleared so the next parent door is
                                            // tried.
                                            wentWrong = LevelGenFailType.None;
                                        }
                                    }

                                    if (roomPlaced)
                                    {
                                        //we indicate that we used the doors we've chosen
                                        currentRoomDoor.available = false;

                                        MagicGameObject.AddUniqueList(currentSpawnList, nodeRoom);
                                        MagicGameObject.AddUniqueList(allSpawnedRooms, nodeRoom);
                                        currentRoomDoor.leadsToRoom = nodeRoom;
                                    }

                                    // Leaves the switch; the loop over next nodes continues with
                                    // the next link.
                                    break;
                                }
                                default:
                                    throw new Exception("there is an unrecognized node type in the final graph");
                            }
                        }
                    }
                    
                    // The parent is recorded as processed and removed by reference, even though
                    // its children now sit above it in the stack.
                    MagicGameObject.AddUniqueList(addedLevelNodeDatas, currentNodeRoomInst.node);
                    currentSpawnList.Remove(currentNodeRoomInst);
                }

                // Every node was placed without error, so the layout is built.
                if (wentWrong == LevelGenFailType.None)
                {
                    LevelLayout layout = CreateInstance<LevelLayout>();
                    // Capacity is a hint only; a grid adds one RoomNode per cell.
                    layout.rooms = new List<RoomNode>(allSpawnedRooms.Count);
                    
                    //recursive generation, we must have a start node
                    count = 0;
                    // allSpawnedRooms[0] is the start room; the recursion follows used doors from
                    // it, and count keeps each room's graphIndex equal to its position in
                    // layout.rooms.
                    FillLevelLayoutRecursive(layout, allSpawnedRooms[0], null, null);

                    // --- finalization of the generated level ---

                    layout.generationSeed = GetSettings.seed;
                    // The layout keeps the graph asset the attempt was built from.
                    layout.usedGraph = finalLevelGraph.originGraph;
                    
                    layout.doNotSpawnIDs = new List<int>();
                    layout.toSpawnIDs = new List<int>();
                    layout.inSecretDoorsIDs = new List<int>();
                    
                    // Without spawn category amounts no spawner is randomized, as with an empty list.
                    if (level.spawnCategoryAmounts == null)
                        level.spawnCategoryAmounts = new List<LevelGenerationDescriptor.SpawnCategoryAmount>();
                    
                    // Spawners attached to a door are banned when the door has no connection, and
                    // listed separately when the door joins a secret room.
                    foreach (RoomNode node in layout.rooms)
                    {
                        foreach (RoomDescriptor.DoorAndSpawners door in node.roomDesc.doorSpawners)
                        {
                            RoomConnection c = node.connections.FirstOrDefault(rc => rc.connectingDoor.IsSame(door.door));
                            if (c == null)
                            {
                                layout.doNotSpawnIDs.AddRange(door.spawnerIds);
                                continue;
                            }

                            // Indexing rooms by graph index relies on graphIndex matching the list
                            // position, which FillLevelLayoutRecursive keeps.
                            if (layout.rooms[c.otherNodeGraphIndex].isSecret ||
                                layout.rooms[c.myNodeGraphIndex].isSecret)
                            {
                                layout.inSecretDoorsIDs.AddRange(door.spawnerIds);
                                continue;    
                            }
                        }
                    }
                    
                    // Spawner choice uses the same random, after all placement draws.
                    RandomizeSpawners(layout);
                    if (statRun)
                    {
                        // Stat runs count the success and feed the layout into the statistics.
                        successes++;
                        genStats.CalculateStats(layout, addedLevelNodeDatas);
                    }

                    // Outside play mode a success updates no bans, makes no art and invokes no
                    // callback.
                    if (Application.isPlaying)
                    {
                        alreadyDoneRoomsInRun.UnionWith(excludedRoomsThisRun);

                        // Art is laid over the rectangles of all placed rooms, moved by the offset
                        // given to GenerateLevel.
                        LevelArtGenerator.PostprocessLevelArt(null, allRoomsRect, level.levelArtDescriptors.CurrentData, offset);
                        if (GetSettings.logs) 
                            MagicDebug.DebugLog("successfully generated level on " + (firstTry? "first" : $"{currentGenerationTryCpt}th") + " try");

                        onGenerationFinished?.Invoke(true, layout);
                    }
                }
                
                if (wentWrong == LevelGenFailType.ExceptionOccurred)
                {
                    // In play mode an exception ends generation with a failure; in edit mode the
                    // attempt is retried like any other failure.
                    if (Application.isPlaying)
                    {
                        onGenerationFinished?.Invoke(false, null);
                        yield break;
                    }
                }

                //allow min 1 try if the first try was a success
                if (wentWrong != LevelGenFailType.None || isTest || statRun)
                {
                    // Attempts are counted only on failure or in test and stat runs; a plain
                    // success leaves retry false and ends the loop.
                    currentGenerationTryCpt++;
                    if (statRun)
                    {
                        genStats.tries++;
                    }
                    // Retrying goes on while tries remain, or in a stat run while successes are
                    // still below statMaxSuccesses.
                    if (currentGenerationTryCpt < GetSettings.maxTries || (statRun && successes < statMaxSuccesses))
                    {
                        // A short wait every yieldEvery tries gives control back to the engine
                        // during long retry series.
                        if ((currentGenerationTryCpt % GetSettings.yieldEvery) == 0)
                        {
                            yield return new WaitForSeconds(0.02f);
                        }

                        if (!statRun && !isTest && GetSettings.ChangeSeed && currentGenerationTryCpt < GetSettings.maxTries)
                        {
                            if ((currentGenerationTryCpt % GetSettings.changeSeedEvery) == 0)
                            {
                                // The seed wraps to zero at int.MaxValue instead of overflowing.
                                if (GetSettings.seed == int.MaxValue)
                                {
                                    GetSettings.seed = 0;
                                }
                                else
                                {
                                    GetSettings.seed++;
                                }

                                // The next attempt makes a new Random from the bumped seed and
                                // picks the graph again.
                                needNewLevelTested = true;
                            }
                        }
                        
                        retry = true;
                        firstTry = false;
                        if (GetSettings.logs) MagicDebug.DebugLog("level generator tries " + currentGenerationTryCpt);
                    }
                    else if (!isTest && !statRun && currentGenerationTryCpt >= GetSettings.maxTries)
                    {
                        // Tries are used up outside test and stat runs, so failure is reported and
                        // the coroutine ends.
                        onGenerationFinished?.Invoke(false, null);
                        yield break;
                    }
                }
            }
        }

        /// <summary>
        /// When every weighted room of a room type is excluded, the rooms of that type are released so they can be used again.
        /// Returns true if at least one room type was released
        /// </summary>
        private bool CheckExcludedRoomsForBlockers(HashSet<string> excludedRooms, RoomTypeDescriptor roomTypeDesc = null,
            Orientation doorOrientation = Orientation.NONE)
        {
            // For each room type (or only the one given), counts weighted rooms and excluded
            // weighted rooms, optionally only those with a door in the given orientation. When all
            // are excluded, the type's rooms are removed from the exclusions and from the run-wide
            // bans. Example: weighted rooms A, B and C all excluded with B last used, so A and C
            // are released and B stays.
            bool released = false;
            bool onlyThisRoomType = roomTypeDesc != null;
            foreach (RoomTypeDescriptor roomType in level.AllRoomTypesUnion)
            {
                if (onlyThisRoomType && roomType != roomTypeDesc)
                {
                    continue;
                }

                int excludedCount = 0;
                int weightedCount = 0;
                foreach (RoomTypeDescriptor.RoomDescAndChances room in roomType.allRooms)
                {
                    if (room == null || room.RoomDescriptor == null)
                    {
                        MagicDebug.DebugLogError("null room in RoomType " + roomType.name);
                        continue;
                    }
                    // With an orientation given, rooms without such a door are neither counted nor
                    // released.
                    if (doorOrientation != Orientation.NONE &&
                        !room.RoomDescriptor.ContainsDoorWithOrientation((Door.Orientation) doorOrientation, DoorData.DoorInOut.None))
                    {
                        continue;
                    }

                    if (room.weight > 0)
                    {
                        weightedCount++;
                    }
                    if (excludedRooms.Contains(room.RoomDescriptor.SceneGuid) && room.weight > 0)
                    {
                        excludedCount++;
                    }
                }

                // excludedCount > 0 keeps types with no weighted rooms from being released, since
                // 0 >= 0 would hold.
                if (excludedCount >= weightedCount && excludedCount > 0)
                {
                    if (logWhenAllRoomsUsed)
                    {
                        MagicDebug.DebugLogError("GENERATION: all rooms in  RoomType " + roomType.name + " are used, resetting for future usage");
                    }
                    released = true;

                    // The release loop does not test weights, so zero-weight rooms of the type are
                    // released as well.
                    foreach (RoomTypeDescriptor.RoomDescAndChances room in roomType.allRooms)
                    {
                        if (room == null || room.RoomDescriptor == null)
                        {
                            continue;
                        }
                        if (doorOrientation != Orientation.NONE &&
                            !room.RoomDescriptor.ContainsDoorWithOrientation((Door.Orientation) doorOrientation, DoorData.DoorInOut.None))
                        {
                            continue;
                        }

                        //the last used room of this type stays excluded, unless it is the only one
                        if (!lastUsedRoomByType.ContainsKey(roomType.name) || lastUsedRoomByType[roomType.name] != room.RoomDescriptor.SceneGuid
                                                                           || weightedCount == 1)
                        {
                            // Removing the guid from alreadyDoneRoomsInRun makes the release last
                            // beyond this attempt.
                            excludedRooms.Remove(room.RoomDescriptor.SceneGuid);
                            if (alreadyDoneRoomsInRun.Contains(room.RoomDescriptor.SceneGuid))
                            {
                                alreadyDoneRoomsInRun.Remove(room.RoomDescriptor.SceneGuid);
                            }
                        }
                    }
                }
            }

            return released;
        }

        /// <summary>
        /// Copies the linked nodes of the graph, processes their logic and keeps the final ones
        /// </summary>
        private FinalLevelGraph MakeFinalGraph(LevelGraph levelGraph)
        {
            // Nodes with no links are dropped unless they are the start; the rest are copied so
            // the graph asset stays unchanged.
            Dictionary<string, LevelGraph.NodeData> linkedNodes = new Dictionary<string, LevelGraph.NodeData>();
            LevelGraph.NodeData startNodeCopy = null;
            foreach (LevelGraph.NodeData nodeData in levelGraph.nodes)
            {
                //nodes that are linked to nothing are ignored
                if (nodeData.isStart || nodeData.nextNodes.Count > 0 || nodeData.previousNodes.Count > 0)
                {
                    LevelGraph.NodeData copy = nodeData.Copy();
                    if (nodeData == levelGraph.startNodeData)
                    {
                        startNodeCopy = copy;
                    }
                    linkedNodes.Add(nodeData.guid, copy);
                }
            }

            FinalLevelGraph finalGraph = new FinalLevelGraph
            {
                originGraph = levelGraph,
                nodes = new Dictionary<string, LevelGraph.NodeData>(),
                startNodeData = startNodeCopy
            };
            foreach (LevelGraph.NodeData nodeData in linkedNodes.Values)
            {
                // Each node resolves its logic against all linked copies with the current random,
                // and only nodes that report IsFinalNode afterwards are kept.
                nodeData.ProcessNodeLogic(linkedNodes, currentRandom, levelGraph.conditionOverride, finalGraph);
                if (nodeData.IsFinalNode())
                {
                    finalGraph.nodes.Add(nodeData.guid, nodeData);
                }
            }

            return finalGraph;
        }

        /// <summary>
        /// Gives the level nodes their room category, first the mandatory ones then the weighted ones
        /// </summary>
        private void SelectRoomCategories(List<LevelGraph.LevelNodeData> allNodes)
        {
            // For each room type: first every must-spawn category is given to random distinct
            // nodes of that type, then weighted draws give categories to further nodes. A node
            // receives at most one category, since chosen nodes are removed from the pool.
            foreach (RoomTypeDescriptor roomType in level.AllRoomTypesUnion)
            {
                List<LevelGraph.LevelNodeData> nodesOfType =
                    allNodes.Where(node => node.nodeDescriptor == roomType.associatedGraphNode).ToList();

                foreach (RoomTypeDescriptor.CategoryAndCount mustSpawn in roomType.mustSpawnCategories)
                {
                    for (int i = 0; i < mustSpawn.count; i++)
                    {
                        // Running out of nodes logs an error and skips the rest of that category's
                        // count.
                        if (nodesOfType.Count < 1)
                        {
                            MagicDebug.DebugLogError("not enough nodes of type " + roomType.associatedGraphNode.name + " for all room categories to be applied");
                            break;
                        }
                        int nodeIndex = currentRandom.Next(nodesOfType.Count);
                        nodesOfType[nodeIndex].roomCategory = mustSpawn.category;
                        nodesOfType.RemoveAt(nodeIndex);
                    }
                }

                // A local copy, so removing onlyOnce categories does not change the room type
                // asset.
                List<RoomTypeDescriptor.CategoryAndWeight> weightedCategories =
                    new List<RoomTypeDescriptor.CategoryAndWeight>(roomType.weightedCategories);
                for (int i = 0; i < roomType.weightedRoomCategoriesIterations; i++)
                {
                    if (nodesOfType.Count < 1)
                    {
                        MagicDebug.DebugLogError("not enough nodes of type " + roomType.associatedGraphNode.name + " for all room categories to be applied");
                        break;
                    }

                    float totalWeight = 0;
                    foreach (RoomTypeDescriptor.CategoryAndWeight categoryAndWeight in weightedCategories)
                    {
                        totalWeight += categoryAndWeight.weight;
                    }
                    // With no weight left the iteration is skipped but the loop goes on, so the
                    // remaining iterations are skipped too.
                    if (totalWeight <= 0)
                    {
                        continue;
                    }

                    // Cumulative pick: weights 2, 1 and 1 give a total of 4, and a draw of 2.5
                    // passes 2 and stops at index 1 where the sum reaches 3.
                    float randomValue = GraphGenerator.NextFloat(currentRandom) * totalWeight;
                    float cumulatedWeight = 0;
                    int chosenCategory = -1;
                    for (int j = 0; j < weightedCategories.Count; j++)
                    {
                        cumulatedWeight += weightedCategories[j].weight;
                        if (cumulatedWeight > randomValue)
                        {
                            chosenCategory = j;
                            break;
                        }
                    }

                    if (chosenCategory > -1)
                    {
                        int nodeIndex = currentRandom.Next(nodesOfType.Count);
                        nodesOfType[nodeIndex].roomCategory = weightedCategories[chosenCategory].category;
                        nodesOfType.RemoveAt(nodeIndex);
                        // An onlyOnce category leaves the local list after it is given once.
                        if (weightedCategories[chosenCategory].onlyOnce)
                        {
                            weightedCategories.RemoveAt(chosenCategory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses which dynamic spawners of each category will be spawned in the level layout
        /// </summary>
        private void RandomizeSpawners(LevelLayout ll)
        {
            // Reused for each room to avoid allocating a list per room.
            List<DynamicReferenceInstance> roomSpawners = new List<DynamicReferenceInstance>();
            List<LevelGenerationDescriptor.SpawnCategoryAmount> amounts = new List<LevelGenerationDescriptor.SpawnCategoryAmount>();
            // The hook and the loop below work on new amount objects built from the asset's
            // entries.
            for (int i = 0; i < level.spawnCategoryAmounts.Count; i++)
            {
                amounts.Add(new LevelGenerationDescriptor.SpawnCategoryAmount(level.spawnCategoryAmounts[i]));
            }

            JustBeforeRandomizeSpawners?.Invoke(currentRandom, level, amounts);

            // The loop index is the spawner category number, compared with spawner.Category below.
            for (int category = 0; category < amounts.Count; category++)
            {
                List<DynamicReferenceInstance> remainingSpawners = new List<DynamicReferenceInstance>();
                // Total amount for the category, inclusive of maxAmount.
                int remainingAmount = currentRandom.Next(amounts[category].minAmount, amounts[category].maxAmount + 1);

                foreach (RoomNode node in ll.rooms)
                {
                    // A room has its own rate for a category when its list is long enough and the
                    // entry's first value is not -1.
                    bool hasRoomSpawnRates = node.categorySpawnRates != null && category < node.categorySpawnRates.Count
                                                                             && node.categorySpawnRates[category].Item1 != -1;
                    // Rooms missing from the level database or without a LevelDescriptor are
                    // logged and skipped.
                    Magic.SceneManagement.Room room = LevelDatabase.GetRoom(node.roomDesc.SceneGuid);
                    if (room == null)
                    {
                        Debug.LogError("No LevelDescriptor : Cannot find room with " + node.roomDesc.name + " (SceneGuid :  " + node.roomDesc.SceneGuid + ") in LevelDatabase.");
                        continue;
                    }

                    LevelDescriptor levelDesc = room.GetDescriptor<LevelDescriptor>();
                    if (levelDesc == null)
                    {
                        Debug.LogError("No LevelDescriptor found for room " + room.Name);
                        continue;
                    }

                    roomSpawners.Clear();
                    foreach (DynamicReferenceInstance spawner in levelDesc.toLoadDynamic)
                    {
                        if (spawner.Category == category && !ll.doNotSpawnIDs.Contains(spawner.ID))
                        {
                            // With noLimit and no per-room rate, every matching spawner spawns and
                            // the total amount is not reduced.
                            if (amounts[category].noLimit && !hasRoomSpawnRates)
                            {
                                ll.toSpawnIDs.Add(spawner.ID);
                            }
                            else
                            {
                                roomSpawners.Add(spawner);
                            }
                        }
                    }

                    // With useSpawnChance, a spawnerChance of 0.3 lets 30 of the 100 possible
                    // values through.
                    if (!amounts[category].useSpawnChance || currentRandom.Next(0, 100) < 100f * node.spawnerChance)
                    {
                        // The per-room count uses the room's own range when present, otherwise the
                        // category range; both maxima are inclusive.
                        int roomAmount = hasRoomSpawnRates
                            ? currentRandom.Next(node.categorySpawnRates[category].Item1, node.categorySpawnRates[category].Item2 + 1)
                            : currentRandom.Next(amounts[category].minAmountPerRoom, amounts[category].maxAmountPerRoom + 1);

                        // Per-room picks also reduce the category total, which may go below zero.
                        for (int i = 0; i < roomAmount && roomSpawners.Count > 0; i++)
                        {
                            int spawnerIndex = currentRandom.Next(roomSpawners.Count);
                            ll.toSpawnIDs.Add(roomSpawners[spawnerIndex].ID);
                            roomSpawners.RemoveAt(spawnerIndex);
                            remainingAmount--;
                        }

                        // Spawners not picked in rooms without their own rate join the pool for
                        // the leftover total.
                        if (!hasRoomSpawnRates)
                        {
                            remainingSpawners.AddRange(roomSpawners);
                        }
                    }
                }

                //spread what is left of the amount on the remaining spawners
                while (remainingAmount-- > 0 && remainingSpawners.Count > 0)
                {
                    // Each leftover unit spawns one random spawner from the pool, until the total
                    // or the pool is used up.
                    int spawnerIndex = currentRandom.Next(remainingSpawners.Count);
                    ll.toSpawnIDs.Add(remainingSpawners[spawnerIndex].ID);
                    remainingSpawners.RemoveAt(spawnerIndex);
                }
            }
        }

        #region helpers



        #region corridor fix

        /// <summary>
        /// Returns null if it did not find space of no compatible corridor, else, returns the generated node
        /// !! this adds properly a new node in the level graph, so we must make sure it fits in the level and properly connect the double linked list !!
        /// </summary>
        private NodeRoomDescAndInstance TryAddingCorridor(NodeRoomAndInstance currentRoom, NodeRoomAndInstance newRoom, 
            DoorData currentRoomDoor,List<Rect> allRoomsRect, Dictionary<Door.Orientation, bool> availableOrientFromNextRoom, 
            int corridorFixStreak)
        {
            // Builds a synthetic corridor node between currentRoom and newRoom, chooses a corridor
            // piece for the free direction, and on fit rewires the graph links so the parent leads
            // to the corridor and the corridor leads to the child.
            LevelGraph.LevelNodeData nodeData = new LevelGraph.LevelNodeData
            {
                nodeDescriptor = level.corridorFix.associatedGraphNode, 
                nextNodes = new List<LevelGraph.NodeData.IndexedPortData>(),
                previousNodes = new List<LevelGraph.NodeData.IndexedPortData>()
            };
            nodeData.previousNodes.Add(new LevelGraph.NodeData.IndexedPortData { index = 0, linkedNodeGuid = currentRoom.node.guid});
            nodeData.nextNodes.Add(new LevelGraph.NodeData.IndexedPortData { index = 0, linkedNodeGuid = newRoom.node.guid});
            // corridorFixCount is never increased, so every corridor gets the same guid suffix.
            nodeData.guid = "corridorFix_" + corridorFixCount;
            
            NodeRoomDescAndInstance corridorNri = new NodeRoomDescAndInstance
            {
                node = nodeData
            };

            // The corridor's entry door must face back toward the parent door.
            Door.Orientation goingToWhereIWasComingFrom = Door.GetOpposedOrientation(currentRoomDoor.orientation);
            
            // The corridor's exit direction is the one with free space that the child's room type
            // can connect to.
            Orientation availableOrientation = CheckSpaceInAllDirections(currentRoom.position + currentRoomDoor.localPosition,
                allRoomsRect, currentRoomDoor.orientation, availableOrientFromNextRoom);
            
            if (availableOrientation != Orientation.NONE)
            {
                // When the last step also inserted a corridor, the previous corridor piece is
                // handed to the choice.
                corridorNri.roomDesc = level.corridorFix.ChooseCorridor(currentRandom, goingToWhereIWasComingFrom, (Door.Orientation)availableOrientation,
                    corridorFixStreak > 0 ? lastCorridorUsed : null);
                lastCorridorUsed = corridorNri.roomDesc;
                
                corridorNri.Init();

                DoorData cDoorData = corridorNri.roomDesc.GetDoorDataWithOrientation(
                    goingToWhereIWasComingFrom, DoorData.DoorInOut.None);

                // NotSoFit is accepted as well, and the free-door check is off, since the corridor
                // only needs to lead toward the child.
                RoomFitResults result = CheckIfNewRoomFits(corridorNri, currentRoom, cDoorData, currentRoomDoor, allRoomsRect, false);
                if (result != RoomFitResults.NoFit)
                {
                    //get the index of that node link thingy
                    int toCorridorLinkIndex = 0;
                    int corridorLinkIndex = 0;
                    
                    // Finds the parent's link to the child and the child's link back; if none is
                    // found, index 0 is used.
                    for (int j = 0; j < currentRoom.node.nextNodes.Count; j++)
                    {
                        if (currentRoom.node.nextNodes[j].linkedNodeGuid == newRoom.node.guid)
                        {
                            corridorLinkIndex = j;
                            break;
                        }
                    }

                    for (int j = 0; j < newRoom.node.previousNodes.Count; j++)
                    {
                        if (newRoom.node.previousNodes[j].linkedNodeGuid == currentRoom.node.guid)
                        {
                            toCorridorLinkIndex = j;
                            break;
                        }
                    }

                    // After rewiring, processing the corridor as a parent places the child through
                    // the corridor's own next link.
                    currentRoom.node.nextNodes[corridorLinkIndex].linkedNodeGuid = corridorNri.node.guid;
                    newRoom.node.previousNodes[toCorridorLinkIndex].linkedNodeGuid = corridorNri.node.guid;
                    
                    return corridorNri;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Returns the orientation of the available space, if two spaces are possible, it returns the orientation of the current room door
        /// </summary>
        private Orientation CheckSpaceInAllDirections(Vector2 startPosition, List<Rect> allRoomsRect, Door.Orientation orientation, Dictionary<Door.Orientation, bool> availableOrientFromNextRoom)
        {
            // The dictionary is created on first use and reused afterwards.
            if (fourDistances == null)
            {
                fourDistances = new Dictionary<Door.Orientation, float>();
            }
            foreach(Door.Orientation direction in Enum.GetValues(typeof(Door.Orientation)))
            {
                if (!fourDistances.ContainsKey(direction))
                {
                    fourDistances.Add(direction, -1f);
                }
                // -1 marks a direction in which no room was found, so it is open without limit.
                fourDistances[direction] = -1;
            }
            

            //offset to the center of the launch tile
            int offset = 6; 
            // The probe point moves 6 units out through the door, and the direction back toward
            // the current room is marked blocked with distance 0.
            switch (orientation)
            {
                case Door.Orientation.down: 
                    startPosition += Vector2.down * offset;
                    fourDistances[Door.Orientation.up] = 0;
                    break;
                case Door.Orientation.up: 
                    startPosition += Vector2.up * offset;
                    fourDistances[Door.Orientation.down] = 0;
                    break;
                case Door.Orientation.right: 
                    startPosition += Vector2.right * offset;
                    fourDistances[Door.Orientation.left] = 0;
                    break;
                case Door.Orientation.left: 
                    startPosition += Vector2.left * offset;
                    fourDistances[Door.Orientation.right] = 0;
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(orientation), orientation, null);
            }
            
            foreach (Rect rect in allRoomsRect)
            {
                // A probe point inside a placed room leaves no usable direction.
                if (rect.Contains(startPosition))//big problem but possible
                {
                    return Orientation.NONE;
                }
                
                //our line is vertical and passes through one of the room
                if (rect.max.y > startPosition.y && rect.min.y < startPosition.y)
                {
                    // Rooms crossing the probe's horizontal line limit left and right: left is the
                    // gap to a room's right edge when that edge is left of the point, right is the
                    // gap to a room's left edge when it is to the right.
                    fourDistances[Door.Orientation.left] = UpdateDistanceToSmallest(startPosition.x, rect.max.x, fourDistances[Door.Orientation.left]);
                    fourDistances[Door.Orientation.right] = UpdateDistanceToSmallest(rect.min.x, startPosition.x, fourDistances[Door.Orientation.right]);
                }
                //our line is horizontal and passes through one of the room
                else if (rect.max.x > startPosition.x && rect.min.x < startPosition.x)
                {
                    // Rooms crossing the probe's vertical line limit down and up in the same way.
                    fourDistances[Door.Orientation.down] = UpdateDistanceToSmallest(startPosition.y, rect.max.y, fourDistances[Door.Orientation.down]);
                    fourDistances[Door.Orientation.up] = UpdateDistanceToSmallest(rect.min.y, startPosition.y, fourDistances[Door.Orientation.up]);
                }
            }

            float bestDistance = 0;
            Orientation bestOrientation = Orientation.NONE;

            int nbPossibleSpots = 0;
            // Only directions whose opposite the child's type can accept are used. Open directions
            // win over finite ones; among several open ones, one equal to the incoming door's
            // orientation is kept once chosen. Without an open one, the largest distance wins.
            // Example: back direction 0, right 12 and down -1 give down.
            foreach (var pair in fourDistances)
            {
                Door.Orientation oppositeOrientation = Door.GetOpposedOrientation(pair.Key);
                if (availableOrientFromNextRoom[oppositeOrientation])
                {
                    if (pair.Value < 0)
                    {
                        nbPossibleSpots++;
                        if (nbPossibleSpots > 1)
                        {
                            //we prefer to go directly to the path that we came from
                            if (bestOrientation == (Orientation) orientation)
                            {
                                continue;
                            }
                        }
                        
                        bestOrientation = (Orientation) pair.Key;
                    }
                    else if (pair.Value >= bestDistance && nbPossibleSpots <= 0)
                    {
                        bestDistance = pair.Value;
                        bestOrientation = (Orientation)pair.Key;
                    }
                }
            }
            
            return bestOrientation;
        }
        
        /// <summary>
        /// Given a bigValue, and a smallValue, returns the distance between the two (serves no generic purpose)
        /// If the new distance is smaller than the old, then replace it
        /// </summary>
        private float UpdateDistanceToSmallest(float bigValue, float smallValue, float distance)
        {
            // Returns bigValue - smallValue when it is positive and smaller than the current
            // distance, or when the current distance is -1. Example: 20 and 8 give 12; a current 5
            // stays 5; when smallValue is not below bigValue the current distance is kept.
            if (smallValue >= bigValue)
            {
                return distance;
            }
            float newD = Mathf.Abs(bigValue - smallValue);
            if (distance < 0 || distance > newD)
            {
                return newD;
            }

            return distance;
        }

        #endregion

        /// <summary>
        /// Check the rect overlap and make sure there is a passable space between the rooms
        /// </summary>
        private RoomFitResults CheckIfNewRoomFits(NodeRoomAndInstance newRoom, NodeRoomAndInstance previousRoom, DoorData newDoor, 
            DoorData previousDoor, List<Rect> allRoomsRect, bool preemptiveRoomCheck = true)
        {
            //if we get the position where we'd find the previous room, we can find the position of this newly spawned room
            Rect childRect = newRoom.GetRectIfRoomIsSpawnedHere(previousRoom.position, newDoor, previousDoor);
            
            //check the space in front of the other doors, the room only fits perfectly if enough of them stay open
            if (!OverlapsWith(childRect, allRoomsRect, previousRoom.GetRect()))
            {
                // The previous room's rectangle is shrunk before the overlap test so sharing its
                // border is allowed.
                if (preemptiveRoomCheck)
                {
                    int nextOpenedDoors = 0;
                    foreach (RoomDoor door in newRoom.allDoors)
                    {
                        // The door joined to the previous room is not counted.
                        if (newDoor == door.door)
                        {
                            continue;
                        }
                        
                        // A door counts as open when its probe square overlaps no placed room; no
                        // shrunk exception applies here.
                        Rect genericRectInFrontOfDoor = GetGenericRectInFrontOfDoor(door.door, childRect.position, newRoom.GetTileSize());
                        if (!OverlapsWith(genericRectInFrontOfDoor, allRoomsRect, Rect.zero))
                        {
                            nextOpenedDoors += 1;
                        }
                    }

                    // Example: a room with three other doors, two of them open, on a node with two
                    // next links is a PerfectFit; with only one open it is NotSoFit.
                    if (nextOpenedDoors >= newRoom.node.nextNodes.Count)
                    {
                        return RoomFitResults.PerfectFit;
                    }
                    
                    return RoomFitResults.NotSoFit;
                }

                return RoomFitResults.PerfectFit;
            }

            return RoomFitResults.NoFit;
        }

        /// <summary>
        /// Returns a 30 by 30 square just outside the door, centred on the door's tile along the
        /// wall. Example: tile size 1, room at (0,0), up door at (4,9): centre (4,9)+(0,1)+(0.5,15)
        /// = (4.5,25), so the square spans x -10.5 to 19.5 and y 10 to 40.
        /// </summary>
        public Rect GetGenericRectInFrontOfDoor(DoorData myDoor, Vector2 roomPosition, float tileSize)
        {
            float offsetRect = 30;
            Rect defaultSize = new Rect(0, 0, offsetRect, offsetRect);
            // The door's local position is scaled by the tile size before the room position is
            // added.
            Vector2 topLeftPos = roomPosition + myDoor.localPosition * tileSize;
            switch (myDoor.orientation)
            {
                case Door.Orientation.up: defaultSize.center = topLeftPos + Vector2.up * tileSize + new Vector2(tileSize / 2, offsetRect / 2); break;
                case Door.Orientation.right: defaultSize.center = topLeftPos + Vector2.right * tileSize + new Vector2(offsetRect / 2, tileSize / 2); break;
                case Door.Orientation.left: defaultSize.center = topLeftPos + new Vector2(-offsetRect/2, tileSize/2); break;
                case Door.Orientation.down: defaultSize.center = topLeftPos + new Vector2(tileSize / 2, -offsetRect / 2); break;
            }
            return defaultSize;
        }

        /// <summary>
        /// Returns a random compatible door between the current possible doors and the incoming room possible (with direction opposed to this tile) doors
        /// </summary>
        public RoomDoor GetRandomAvailableDoorFromNodeRoom(List<RoomDoor> currentNriDoors, RoomTypeDescriptor childNriRoomType,
            List<RoomDoor> excludedDoors, HashSet<string> excludedRooms)
        {
            // A door qualifies when it is available, is not marked In, is not excluded, and the
            // child type has a non-excluded weighted room with a facing door as checked by
            // RoomTypeContainsDoorWithDirectionOpposedTo.
            float countAll = currentNriDoors.Count(door => 
                door.available && door.door.doorInOut != DoorData.DoorInOut.In && !excludedDoors.Contains(door)
                && RoomTypeContainsDoorWithDirectionOpposedTo(childNriRoomType, door.door.orientation, excludedRooms, DoorData.DoorInOut.Out));
            
            // Example: four doors with the first and third qualifying give a count of 2; a draw of
            // 1.3 fails at the first (position 1) and returns the third (position 2). A count of 0
            // gives a draw of 0, which never passes, so null is returned.
            float nextRandom = GraphGenerator.NextFloat(currentRandom) * countAll; //count = size of area where chances are not equal to zero
            float realDoorPosition = 0;
            
            for (int i = 0; i < currentNriDoors.Count; i++)
            {
                if (currentNriDoors[i].available && currentNriDoors[i].door.doorInOut != DoorData.DoorInOut.In && !excludedDoors.Contains(currentNriDoors[i]) 
                                                 && RoomTypeContainsDoorWithDirectionOpposedTo(childNriRoomType, currentNriDoors[i].door.orientation, excludedRooms, DoorData.DoorInOut.Out))
                {
                    realDoorPosition++;
                }
                if (nextRandom < realDoorPosition)
                {
                    return currentNriDoors[i];
                }
            }
            
            return null;
        }

        /// <summary>
        /// Returns a random compatible door between the current possible doors and the incoming grid (with direction opposed to this tile) doors
        /// </summary>
        public RoomDoor GetRandomAvailableDoorFromNodeRoomToGrid(NodeRoomAndInstance currentNri, 
            NodeGridAndInstance childGridNri, List<RoomDoor> excludedDoors)
        {
            // Same pick as GetRandomAvailableDoorFromNodeRoom, but the child side is the grid's
            // outer door list.
            float countAll = currentNri.allDoors.Count(door => 
                door.available && door.door.doorInOut != DoorData.DoorInOut.In && !excludedDoors.Contains(door)
                && GridContainsDoorWithDirectionOpposedTo(childGridNri.genGrid, door.door.orientation, DoorData.DoorInOut.Out));
            
            float nextRandom = GraphGenerator.NextFloat(currentRandom) * countAll; //count = size of area where chances are not equal to zero
            float realDoorPosition = 0;
            
            for (int i = 0; i < currentNri.allDoors.Count; i++)
            {
                if (currentNri.allDoors[i].available && currentNri.allDoors[i].door.doorInOut != DoorData.DoorInOut.In && !excludedDoors.Contains(currentNri.allDoors[i]) 
                    && GridContainsDoorWithDirectionOpposedTo(childGridNri.genGrid, currentNri.allDoors[i].door.orientation, DoorData.DoorInOut.Out))
                {
                    realDoorPosition++;
                }
                if (nextRandom < realDoorPosition)
                {
                    return currentNri.allDoors[i];
                }
            }
            
            return null;
        }

        /// <summary>
        /// Recursive method creating the actual output LevelLayout
        /// </summary>
        /// <param name="ll"></param>
        /// <param name="currentRoom"></param>
        /// <param name="previousRoom"></param>
        /// <param name="previousConnection"></param>
        private void FillLevelLayoutRecursive(LevelLayout ll, NodeRoomAndInstance currentRoom, NodeRoomAndInstance previousRoom, RoomConnection previousConnection)
        {
            // count is the number of RoomNodes added, so the walk stops adding once more than 200
            // rooms are in the layout.
            if (count > 200)//should not happen since this was based on previous generated stuff
            {
                Debug.LogError("Either your level is really big, or post generation has messed up the final LevelLayout creation");
                return;
            }

            // A null room matches no case and adds nothing.
            switch (currentRoom?.node)
            {
                case LevelGraph.GridNodeData nodeData:
                {
                    NodeGridAndInstance nri = currentRoom as NodeGridAndInstance;
                    // The grid's cells take indices starting at the current count.
                    var nriStartCountIndex = count;

                    try
                    {
                        //in a grid, every room must have all its doors connected, while in classic rooms, some doors may remain unused.
                        for (int y = 0; y < nri.genGrid.roomNodeArray.GetLength(1); y++)
                        {
                            for (int x = 0; x < nri.genGrid.roomNodeArray.GetLength(0); x++)
                            {
                                // Cells are moved into level space and their indices offset,
                                // including those in their internal connections; a cell with grid
                                // index 5 in a grid added at count 4 becomes 9. The grid's nodes
                                // are changed in place.
                                RoomNode node = nri.genGrid.roomNodeArray[x, y];
                                node.position += nri.position;
                                node.graphIndex += nriStartCountIndex;//very important
                            
                                //update all connections to correspond to the new nodes indexes
                                foreach (var connection in node.connections)
                                {
                                    connection.myNodeGraphIndex += nriStartCountIndex;
                                    connection.otherNodeGraphIndex += nriStartCountIndex;
                                }
                                ll.rooms.Add(node);
                                count += 1;
                            }
                        }

                        //grid doors are all completed by definition so we can treat them like regular door
                        foreach (RoomDoor door in nri.allDoors)
                        {
                            if (!door.available)
                            {
                                // The cell holding an outer door is found by integer division:
                                // with 10 by 8 cells, a door at (23,11) lies in cell (2,1).
                                int gridX = (int) door.door.localPosition.x / nri.genGrid.gridRoomSize.x;
                                int gridY = (int) door.door.localPosition.y / nri.genGrid.gridRoomSize.y;
                                RoomNode gridNode = nri.genGrid.roomNodeArray[gridX, gridY];
                                RoomConnection myNriConnection = new RoomConnection();
                                
                                // The new connection's index is the cell's connection count before
                                // it is added.
                                myNriConnection.myIndex = gridNode.connections.Count;
                                myNriConnection.myNodeGraphIndex = gridNode.graphIndex;
                                myNriConnection.connectingDoor = new DoorData
                                {
                                    orientation = door.door.orientation, 
                                    localPosition = door.door.localPosition - new Vector2(gridX * nri.genGrid.gridRoomSize.x, gridY * nri.genGrid.gridRoomSize.y), 
                                    size = door.door.size
                                };
                                gridNode.connections.Add(myNriConnection);//door position local to the grid room
                                
                                // The door back to the previous room completes the connection the
                                // caller left open, both ways; every other used door recurses with
                                // this connection for the child to complete.
                                if (door.leadsToRoom == previousRoom)
                                {
                                    previousConnection.otherNodeGraphIndex = gridNode.graphIndex;
                                    previousConnection.otherRoomDoorIndex = myNriConnection.myIndex;
                                    myNriConnection.otherNodeGraphIndex = previousConnection.myNodeGraphIndex;
                                    myNriConnection.otherRoomDoorIndex = previousConnection.myIndex;
                                }
                                else
                                {
                                    FillLevelLayoutRecursive(ll, door.leadsToRoom, currentRoom, myNriConnection);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and the branch stops without failing the layout.
                        MagicDebug.DebugLogException(e);
                        //most likely a NULL reference here
                    }

                    break;
                }
                case LevelGraph.LevelNodeData currentNodeData:
                {
                    try
                    {
                        // A node without its own category falls back to the category set on its
                        // node descriptor.
                        RoomNode newRoomNode = new RoomNode
                        {
                            roomCategory = currentNodeData.roomCategory == RoomCategories.None? currentNodeData.nodeDescriptor.roomCategory : currentNodeData.roomCategory,
                            roomDesc = (currentRoom as NodeRoomDescAndInstance).roomDesc,
                            position = currentRoom.position,
                            connections = new List<RoomConnection>(),
                            graphIndex = count,
                            isFinishRoom = currentNodeData.nodeDescriptor.isFinish,
                            isStartRoom = currentNodeData.nodeDescriptor.isStart,
                            isSecret = currentNodeData.nodeDescriptor.isSecret,
                            
                            spawnerChance = GetRoomTypeFromNodeType(currentNodeData.nodeDescriptor).spawnerChance
                        };
                        count++;

                        if (currentNodeData.categorySpawnRatesData != null)
                        {
                            newRoomNode.categorySpawnRates = currentNodeData.categorySpawnRatesData.ToList();
                        }
                        
                        ll.rooms.Add(newRoomNode);

                        int availableDoors = 0;
                        foreach (RoomDoor door in currentRoom.allDoors)
                        {
                            if (!door.available)
                            {
                                RoomConnection myNriConnection = new RoomConnection();
                                
                                // The connection index is the number of used doors met so far,
                                // which is its position in connections.
                                myNriConnection.myIndex = availableDoors;
                                myNriConnection.myNodeGraphIndex = newRoomNode.graphIndex;
                                myNriConnection.connectingDoor = new DoorData
                                {
                                    orientation = door.door.orientation, localPosition = door.door.localPosition, size = door.door.size
                                };
                                
                                newRoomNode.connections.Add(myNriConnection);
                                availableDoors++;
                                
                                // Same pairing as for grids: the door back to the previous room
                                // completes its connection, other used doors recurse.
                                if (door.leadsToRoom == previousRoom)
                                {
                                    previousConnection.otherNodeGraphIndex = myNriConnection.myNodeGraphIndex;
                                    previousConnection.otherRoomDoorIndex = myNriConnection.myIndex;
                                    myNriConnection.otherNodeGraphIndex = previousConnection.myNodeGraphIndex;
                                    myNriConnection.otherRoomDoorIndex = previousConnection.myIndex;
                                }
                                else
                                {
                                    FillLevelLayoutRecursive(ll, door.leadsToRoom, currentRoom, myNriConnection);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MagicDebug.DebugLogException(e);
                        //most likely a NULL reference here
                    }

                    break;
                }
            }
        }
        
        /// <summary>
        /// Marks every door of the room as available again.
        /// </summary>
        private static void ResetAvailableDoors(NodeRoomAndInstance currentNodeRoomInst)
        {
            for (int i = 0; i < currentNodeRoomInst.allDoors.Count; i++)
            {
                currentNodeRoomInst.allDoors[i].available = true;
            }
        }

        /// <summary>
        /// Linear lookup by node reference; null when the node is not in the list.
        /// </summary>
        private NodeRoomAndInstance GetInList(LevelGraph.NodeData relatedNode, List<NodeRoomAndInstance> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].node == relatedNode)
                {
                    return list[i];
                }
            }
            return null;
        }

        #region STATIC METHODS
        
        /// <summary>
        /// Check if the level descriptor and graph properly filled
        /// </summary>
        /// <param name="level"></param>
        private static void CheckLevelForErrors(LevelGenerationDescriptor level)
        {
            try
            {
                // The error text is built up over every check and logged once at the end;
                // exceptions thrown while checking are reported on their own.
                string errorString = "";
                bool error = false;

                // The header names the level asset so the single log entry can be traced to it.
                errorString += "#$#$#$ " + level.name + " errors #$#$#$\n";
                if (level.AllLevelGraphUnion == null || level.AllLevelGraphUnion.Count < 1)
                {
                    errorString += "graph list is NULL\n";
                    error = true;
                }
                else
                {
                    foreach (LevelGenerationDescriptor.LevelGraphAndWeight levelGraphAndWeight in level.AllLevelGraphUnion)
                    {
                        if (levelGraphAndWeight.graph == null)
                        {
                            errorString += "NULL graph in the graph list\n";
                            error = true;
                        }
                        if (levelGraphAndWeight.graph.startNodeData == null)
                        {
                            errorString += levelGraphAndWeight.graph.name + " has some NULL values or is broken\n";
                            error = true;
                        }
                        if (levelGraphAndWeight.graph.nodes == null || levelGraphAndWeight.graph.nodes.Count <= 0)
                        {
                            errorString += levelGraphAndWeight.graph.name + " has no nodes\n";
                            error = true;
                        }
                        foreach (LevelGraph.NodeData nodeData in levelGraphAndWeight.graph.nodes)
                        {
                            if (nodeData == null)
                            {
                                errorString += levelGraphAndWeight.graph.name + " has some NULL values or is broken\n";
                                error = true;
                            }
                        }
                    }
                }

                // Room types are checked for emptiness, a graph node and valid entries.
                foreach (RoomTypeDescriptor roomType in level.AllRoomTypesUnion)
                {
                    if (roomType == null)
                    {
                        errorString += "a roomTypeDescriptor is NULL\n";
                        error = true;
                    }
                    if (roomType.allRooms?.Count < 1)
                    {
                        errorString += roomType.name + " roomTypeDescriptor is NULL or empty\n";
                        error = true;
                    }
                    if (roomType.associatedGraphNode == null)
                    {
                        errorString += roomType.name + " roomTypeDescriptor has a non-valid graph node\n";
                        error = true;
                    }

                    foreach (RoomTypeDescriptor.RoomDescAndChances roomDesc in roomType.allRooms)
                    {
                        if (roomDesc == null)
                        {
                            errorString += "NULL entry in " + roomType.name + "\n";
                            error = true;
                        }
                        else if (roomDesc.RoomDescriptor == null)
                        {
                            errorString += "NULL roomDescriptor in " + roomType.name + " from roomType " + roomType.name +
                                           "\n";
                            error = true;
                        }
                        else
                        {
                            // A room counts as valid only when its scene reference exists, the
                            // level database knows it and the reference's runtime key is valid.
                            LevelDescriptor levelDesc = LevelDatabase.GetDescriptor<LevelDescriptor>(roomDesc.RoomDescriptor.SceneGuid);
                            if (roomDesc.RoomDescriptor.SceneReference == null)
                            {
                                errorString += "NULL SceneReference in roomDescriptor " + roomDesc.RoomDescriptor.name +
                                               " from roomType " + roomType.name + "\n";
                                error = true;
                            }
                            else if (levelDesc == null)
                            {
                                errorString += "NULL LevelDescriptor in roomDescriptor " + roomDesc.RoomDescriptor.name +
                                               " from roomType " + roomType.name + "\n";
                                error = true;
                            }
                            else if (!roomDesc.RoomDescriptor.SceneReference.RuntimeKeyIsValid())
                            {
                                errorString += "SceneRef.RuntimeKeyIsValid returned false for " +
                                               roomDesc.RoomDescriptor.name + " from roomType " + roomType.name + "\n";
                                error = true;
                            }

                            // A room without doors adds text but does not set error, so on its own
                            // it is not logged.
                            if (roomDesc.RoomDescriptor.doors == null || roomDesc.RoomDescriptor.doors.Count <= 0)
                            {
                                errorString += "NO DOORS in RoomDescriptor " + roomDesc.RoomDescriptor.name +
                                               " from roomType " + roomType.name + "\n";
                            }
                        }
                    }
                }

                if (error)
                {
                    MagicDebug.DebugLogError(errorString);
                }
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogError("Exception caught in CheckLevelForErrors:\n" + e.Message + "\n" + e.StackTrace);
            }
        }
        
        /// <summary>
        /// Returns if this rect overlaps with the others, the excepted rect is shrunk by 5% of its size on each side
        /// </summary>
        public bool OverlapsWith(Rect rect, List<Rect> others, Rect except)
        {
            // Any overlap ends the loop; an empty list never overlaps.
            for (int i = 0; i < others.Count; i++)
            {
                //we decrease the size by 5% on each side, a bit dirty since it can be a big issue with complex hitboxes
                var otherRect = others[i];
                // Rect equality compares values; passing Rect.zero as except only shrinks a
                // zero-sized rectangle.
                if (otherRect == except)
                {
                    var size = otherRect.size;
                    // Each side moves in by 5% of the size: a 20 by 10 rect loses 1 unit on the
                    // left and right and 0.5 on the top and bottom.
                    otherRect.xMin += 0.05f * size.x;
                    otherRect.xMax -= 0.05f * size.x;
                    otherRect.yMin += 0.05f * size.y;
                    otherRect.yMax -= 0.05f * size.y;
                }
                if (rect.Overlaps(otherRect, true))
                {
                    return true;
                }
            }
            return false;
        }

        #region HELPER FUNCTIONS

        /// <summary>
        /// 'excludedRooms' corresponds to all the roomDescriptors excluded from this run.
        ///  'excludeDirection' exclude the rooms that contains doors with the certain orientation in certain direction
        /// </summary>
        private bool RoomTypeContainsDoorWithDirectionOpposedTo(RoomTypeDescriptor roomTypeDesc, Door.Orientation or,
            HashSet<string> excludedRooms, DoorData.DoorInOut excludeDirection = DoorData.DoorInOut.None)
        {
            // True when some non-excluded room of the type with positive weight has a door facing
            // the opposite way; a parent door facing right needs a left door on the child.
            // excludeDirection is passed on to ContainsDoorWithOrientation.
            foreach (var roomDescAndChance in roomTypeDesc.allRooms)
            {
                if (roomDescAndChance == null)
                {
                    continue;
                }
                if (roomDescAndChance.RoomDescriptor == null)
                {
                    MagicDebug.DebugLogError(roomTypeDesc.name + " contains a room with a broken roomDescriptor"); 
                    continue;
                }

                if (excludedRooms.Contains(roomDescAndChance.RoomDescriptor.SceneGuid) == false && roomDescAndChance.weight > 0 
                                                                                                && roomDescAndChance.RoomDescriptor.ContainsDoorWithOrientation
                                                                                                    (Door.GetOpposedOrientation(or), excludeDirection))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// True when some outer grid door faces the opposite way and its doorInOut differs from
        /// excludeDirection.
        /// </summary>
        private bool GridContainsDoorWithDirectionOpposedTo(GeneratedGrid grid, Door.Orientation or, DoorData.DoorInOut excludeDirection = DoorData.DoorInOut.None)
        {
            foreach (DoorData door in grid.doors)
            {
                if (door.orientation == Door.GetOpposedOrientation(or) && door.doorInOut != excludeDirection)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Given a nodeData that relates to a nodeType, returns the RoomTypeDescriptor relevant for that node in the LevelDescriptor
        /// </summary>
        /// <param name="nodeDesc"></param>
        /// <returns></returns>
        private RoomTypeDescriptor GetRoomTypeFromNodeType(NodeDescriptor nodeDesc)
        {
            // Room types in AllRoomTypesUnion are searched first, then those inside
            // roomTypeGroups; the first match wins and no match logs an error and returns null.
            foreach (RoomTypeDescriptor roomTypeDesc in level.AllRoomTypesUnion)
            {
                if (roomTypeDesc.associatedGraphNode == nodeDesc)
                {
                    return roomTypeDesc;
                }
            }
            foreach (RoomTypeGroup typeGroup in level.roomTypeGroups)
            {
                foreach (RoomTypeDescriptor roomTypeDescriptor in typeGroup.roomTypeGroup)
                {
                    if (roomTypeDescriptor.associatedGraphNode == nodeDesc)
                    {
                        return roomTypeDescriptor;
                    }
                }
            }

            MagicDebug.DebugLogError("No RoomTypeDescriptor for node type : " + nodeDesc.name);
            return null;
        }

        private bool LevelAndGraphNotNull()
        {
            // All graph entries must be non-null, besides the level and a non-empty graph list.
            return (level != null && level.AllLevelGraphUnion != null && level.AllLevelGraphUnion.Count > 0 && level.AllLevelGraphUnion.All(
                g => g.graph != null));
        }
        
        private bool LevelOrGraphNull()
        {
            return !LevelAndGraphNotNull();
        }

        #region STAT SHIT

        /// <summary>
        /// statRun changes the retry rules, the seed refresh and graph reselection in the
        /// coroutine; successes and genStats gather results.
        /// </summary>
        private bool statRun = false;
        private int successes = 0;
        private GenStats genStats = new GenStats();

        /// <summary>
        /// Generates the level over and over, at least maxTries times and until statMaxSuccesses
        /// layouts are made, then writes the stats of those runs to a CSV file.
        /// </summary>
        public void GenerateStats()
        {
            // The callback is cleared so a stat run notifies no earlier caller, and statRun stays
            // true until RunStats resumes after the generation enumerator.
            onGenerationFinished = null;
            genStats.ClearStats(level);
            successes = 0;
            statRun = true;
            GeneratorUtility.StartCoroutine(RunStats(), Instance);
        }

        private IEnumerator RunStats()
        {
            // Statistics are displayed and statRun cleared only after the generation enumerator
            // yielded back here.
            yield return GenerateLevel(firstTry: true);
            genStats.Display();
            statRun = false;
        }

        #endregion

        /// <summary>
        /// Should we show the settings fold out in the custom inspector ?
        /// </summary>
        public bool ShouldShowGenerationSettings()
        {
            // True when the level, its graphs and its room types are all present and non-empty.
            return (level != null) && level.AllLevelGraphUnion != null && level.AllLevelGraphUnion.Count > 0 && level.AllRoomTypesUnion != null && level.AllRoomTypesUnion.Count > 0;
        }
        
        public List<string> GetRunBannedRooms()
        {
            // Returns the snapshot taken by the last GenerateLevel call, not the live set.
            return alreadyDoneRoomsInRunSave;
        }

        public void SetRunBannedRooms(List<string> bannedRooms)
        {
            // Replaces the run-wide bans; ToHashSet drops duplicates and throws
            // ArgumentNullException on a null list.
            alreadyDoneRoomsInRun = bannedRooms.ToHashSet();
        }
        
        #endregion
        #endregion
        #endregion
    }
}
