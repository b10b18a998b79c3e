/*
 * Runs LevelGenerator end to end on small hand-built graphs and checks the layouts it produces.
 * Levels are built with the AssetBuilder helpers: room types holding one or more rooms, graph
 * nodes linked by Link, and a level that lists the types. TestHost.Generate runs generation, often
 * once per seed over a range, and returns the success flag and the layout. The tests cover the
 * sample level, grid nodes, condition overrides, random-input nodes, and the corridor fix that
 * pushes a room past an overlap. They also cover missing spawn amounts, failure when no room fits,
 * room choice by exits, spawner selection, and the error check for an empty room type.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Magic.Generator;
using Magic.SceneManagement;
using Xunit;
using static Example.AssetBuilder;
using Orientation = Magic.Generator.Door.Orientation;

namespace Generator.Tests
{
    public class LevelGeneratorTests
    {
        /// <summary>
        /// Builds a type holding a single FourDoorRoom of 20 by 12, named after the type with _Room
        /// appended. RoomNames reports it under that name.
        /// </summary>
        private static RoomTypeDescriptor FourDoorType(string name)
        {
            return RoomType(Node(name), FourDoorRoom(name + "_Room", 20, 12));
        }

        /// <summary>
        /// Gives the level an empty spawn amount list. The test that needs a null list calls Level
        /// directly instead.
        /// </summary>
        private static LevelGenerationDescriptor LevelOf(LevelGraph graph, params RoomTypeDescriptor[] roomTypes)
        {
            LevelGenerationDescriptor level = Level("TestLevel", graph, roomTypes);
            level.spawnCategoryAmounts = new List<LevelGenerationDescriptor.SpawnCategoryAmount>();
            return level;
        }

        /// <summary>
        /// Returns room descriptor names in layout order, where room 0 is the start room.
        /// </summary>
        private static string[] RoomNames(LevelLayout layout)
        {
            return layout.rooms.Select(room => room.roomDesc.name).ToArray();
        }

        [Fact]
        public void SampleLevelGivesAConnectedLayoutWithoutOverlap()
        {
            LevelGenerationDescriptor level = SampleLevel.Build();
            // Dropping the default art keeps this test to the layout alone.
            level.levelArtDescriptors.DefaultData = null;
            for (int seed = 1; seed <= 5; seed++)
            {
                (bool? success, LevelLayout layout) = TestHost.Generate(level, seed);

                Assert.True(success);
                // Every seed must give the same shape: nine rooms, the start first, a single
                // finish and four arena rooms, all joined and none overlapping.
                Assert.Equal(9, layout.rooms.Count);
                Assert.True(layout.rooms[0].isStartRoom);
                Assert.Single(layout.rooms, room => room.isFinishRoom);
                Assert.Equal(4, layout.rooms.Count(room => room.roomDesc.name.StartsWith("A_Arena")));
                TestHost.AssertConnectedWithoutOverlap(layout);
            }
        }

        [Fact]
        public void GridCellsSitSideBySideAndPairDoorsOnTheSameRow()
        {
            // The right doors are listed in the other order than the left ones, so pairing doors by
            // list index would join doors on different rows.
            RoomDescriptor cell = Room("Cell", 20, 12, Door(Orientation.left, 0, 2), Door(Orientation.left, 0, 8),
                Door(Orientation.right, 19, 8), Door(Orientation.right, 19, 2), Door(Orientation.down, 10, 0));
            RoomTypeDescriptor cellType = RoomType(Node("Cell"), cell);
            RoomTypeDescriptor startType = FourDoorType("GridStart");
            LevelGraph.LevelNodeData start = LevelNode(startType.associatedGraphNode);
            // Two cell nodes form the grid, with the entrance fixed at (1, 0) and one output. The
            // start links to the grid as a whole.
            LevelGraph.GridNodeData grid = new LevelGraph.GridNodeData
            {
                guid = NewGuid(),
                levelNodeGrid = new[,] { { LevelNode(cellType.associatedGraphNode) }, { LevelNode(cellType.associatedGraphNode) } },
                isFixedEntrance = true,
                fixedEntranceCoords = new UnityEngine.Vector2Int(1, 0),
                outputCount = 1,
            };
            Link(start, grid);
            // Copy must carry over the grid's entrance and output settings.
            LevelGraph.GridNodeData copy = (LevelGraph.GridNodeData)grid.Copy();
            Assert.Equal((true, new UnityEngine.Vector2Int(1, 0), 1), (copy.isFixedEntrance, copy.fixedEntranceCoords, copy.outputCount));
            LevelGenerationDescriptor level = LevelOf(Graph("GridGraph", start, grid), startType, cellType);

            for (int seed = 1; seed <= 8; seed++)
            {
                (bool? success, LevelLayout layout) = TestHost.Generate(level, seed);

                Assert.True(success);
                Assert.Equal(new[] { "GridStart_Room", "Cell", "Cell" }, RoomNames(layout));
                // A 20 offset in x with none in y puts the second cell right against the first,
                // since cells are 20 wide. Equal y also means the joined right and left doors are
                // on the same row.
                Assert.True(layout.rooms[2].position - layout.rooms[1].position == new UnityEngine.Vector2(20, 0));
                // The first cell must link to the second, at graph index 2.
                Assert.Contains(layout.rooms[1].connections, connection => connection.otherNodeGraphIndex == 2);
                TestHost.AssertConnectedWithoutOverlap(layout);
            }
        }

        [Fact]
        public void ConditionOverrideChoosesItsBranch()
        {
            RoomTypeDescriptor startType = FourDoorType("CondStart");
            RoomTypeDescriptor yesType = FourDoorType("Yes");
            RoomTypeDescriptor noType = FourDoorType("No");
            LevelGraph.LevelNodeData start = LevelNode(startType.associatedGraphNode);
            LevelGraph.LevelNodeData yes = LevelNode(yesType.associatedGraphNode);
            LevelGraph.LevelNodeData no = LevelNode(noType.associatedGraphNode);
            RandomChanceGraphCondition always = UnityEngine.ScriptableObject.CreateInstance<RandomChanceGraphCondition>();
            // A 100% success rate makes the condition true on every run, so without overrides the
            // graph picks the Yes branch.
            always.successRate = 100;
            LevelGraph.ConditionNodeData condition = new LevelGraph.ConditionNodeData
            {
                guid = NewGuid(), condition = always, trueOutputGuid = yes.guid, falseOutputGuid = no.guid,
            };
            Link(start, condition);
            Link(condition, yes);
            Link(condition, no);
            LevelGraph graph = Graph("ConditionGraph", start, condition, yes, no);
            LevelGenerationDescriptor level = LevelOf(graph, startType, yesType, noType);

            Assert.Equal(new[] { "CondStart_Room", "Yes_Room" }, RoomNames(TestHost.Generate(level).layout));

            // The override stored in the graph is ignored until the generator's runtime setting
            // turns on condition overrides. Then it forces the No branch.
            graph.conditionOverride[always] = false;
            Assert.Equal(new[] { "CondStart_Room", "Yes_Room" }, RoomNames(TestHost.Generate(level).layout));
            LevelLayout overridden = TestHost.Generate(level, 1, generator => generator.runtimeSettings.useConditionNodeOverrides = true).layout;
            Assert.Equal(new[] { "CondStart_Room", "No_Room" }, RoomNames(overridden));
        }

        [Fact]
        public void RandomInputJoinsOneInputToTheOutputAndCutsTheOther()
        {
            RoomTypeDescriptor startType = FourDoorType("InStart");
            RoomTypeDescriptor aType = FourDoorType("InA");
            RoomTypeDescriptor bType = FourDoorType("InB");
            RoomTypeDescriptor outType = FourDoorType("Out");
            LevelGraph.LevelNodeData start = LevelNode(startType.associatedGraphNode);
            LevelGraph.LevelNodeData a = LevelNode(aType.associatedGraphNode);
            LevelGraph.LevelNodeData b = LevelNode(bType.associatedGraphNode);
            LevelGraph.LevelNodeData output = LevelNode(outType.associatedGraphNode);
            // A random-input node with two inputs: both In rooms link into it, and it passes on to
            // Out.
            LevelGraph.RandomInputNodeData randomInput = new LevelGraph.RandomInputNodeData { guid = NewGuid(), inputCount = 2 };
            Link(start, a);
            Link(start, b);
            Link(a, randomInput);
            Link(b, randomInput);
            Link(randomInput, output);
            LevelGenerationDescriptor level = LevelOf(Graph("InputGraph", start, a, b, randomInput, output), startType, aType, bType, outType);

            HashSet<string> joined = new HashSet<string>();
            for (int seed = 1; seed <= 10; seed++)
            {
                LevelLayout layout = TestHost.Generate(level, seed).layout;

                RoomNode outRoom = Assert.Single(layout.rooms, room => room.roomDesc.name == "Out_Room");
                // Out has exactly one connection. The room at its other end is its parent and must
                // be one of the two In rooms.
                string parent = layout.rooms[Assert.Single(outRoom.connections).otherNodeGraphIndex].roomDesc.name;
                Assert.Contains(parent, new[] { "InA_Room", "InB_Room" });
                // The other In room keeps only its start connection. rooms[0] is excluded because
                // InStart_Room also starts with In.
                Assert.Single(layout.rooms.Single(room => room.roomDesc.name != parent && room.roomDesc.name.StartsWith("In") && room != layout.rooms[0]).connections);
                TestHost.AssertConnectedWithoutOverlap(layout);
                joined.Add(parent);
            }

            // Over ten seeds both inputs get chosen at least once, so the choice is not fixed.
            Assert.Equal(2, joined.Count);
        }

        [Fact]
        public void CorridorFixesMoveARoomPastTheRoomInItsWayWithoutUsingOneCorridorTwiceInARow()
        {
            // The box overlaps the wall when placed on the start, and again after one corridor.
            RoomTypeDescriptor startType = RoomType(Node("CorStart"), Room("CorStart", 20, 12, Door(Orientation.right, 19, 6), Door(Orientation.down, 10, 0)));
            // Joined door to door, the wall's door at y 30 meets the start's at y 6, which leaves
            // about 24 units of wall below the start's bottom. The 30-wide box hung from x 10
            // reaches about 10 past the start's right side into that wall. Each 12-tall corridor
            // lowers the box by 12, so one corridor is not enough and two clear the 24.
            RoomTypeDescriptor wallType = RoomType(Node("Wall"), Room("Wall", 20, 40, Door(Orientation.left, 0, 30)));
            RoomTypeDescriptor boxType = RoomType(Node("Box"), Room("Box", 30, 12, Door(Orientation.up, 10, 11)));
            RoomTypeDescriptor corridorType = RoomType(Node("Corridor"), Room("CorridorA", 4, 12, Door(Orientation.up, 1, 11), Door(Orientation.down, 1, 0)),
                Room("CorridorB", 4, 12, Door(Orientation.up, 1, 11), Door(Orientation.down, 1, 0)));
            // once is set on the corridor type. The expected layout then holds one CorridorA and
            // one CorridorB, never the same room twice in a row.
            corridorType.once = true;
            LevelGraph.LevelNodeData start = LevelNode(startType.associatedGraphNode);
            LevelGraph.LevelNodeData wall = LevelNode(wallType.associatedGraphNode);
            LevelGraph.LevelNodeData box = LevelNode(boxType.associatedGraphNode);
            Link(start, wall);
            Link(start, box);
            LevelGenerationDescriptor level = LevelOf(Graph("CorridorGraph", start, wall, box), startType, wallType, boxType, corridorType);
            // corridorFix names the type the generator inserts when a placement overlaps.
            level.corridorFix = corridorType;

            for (int seed = 1; seed <= 6; seed++)
            {
                (bool? success, LevelLayout layout) = TestHost.Generate(level, seed);

                Assert.True(success);
                string[] names = RoomNames(layout);
                // With the corridors left out, the rooms come in the order start, wall, box.
                Assert.Equal(new[] { "CorStart", "Wall", "Box" }, names.Where(name => !name.StartsWith("Corridor")));
                // Rooms 2 and 3 are the two corridors, one of each. Sorting them makes the check
                // independent of order.
                Assert.Equal(new[] { "CorridorA", "CorridorB" }, names.Skip(2).Take(2).OrderBy(name => name));
                // Room 4, the box, hangs off room 3, the second corridor, so both corridors stand
                // between the box and the start.
                Assert.Equal(3, Assert.Single(layout.rooms[4].connections).otherNodeGraphIndex);
                TestHost.AssertConnectedWithoutOverlap(layout);
            }
        }

        [Fact]
        public void CorridorFixIsAllowedOnTheLastDoorLeftAfterAnotherDoorFailed()
        {
            // Walls stand on both sides, so the box overlaps one below either of the two down doors.
            RoomTypeDescriptor startType = RoomType(Node("TwinStart"), Room("TwinStart", 20, 12, Door(Orientation.right, 19, 6),
                Door(Orientation.left, 0, 6), Door(Orientation.down, 3, 0), Door(Orientation.down, 16, 0)));
            RoomTypeDescriptor eastType = RoomType(Node("EastWall"), Room("EastWall", 20, 40, Door(Orientation.left, 0, 30)));
            RoomTypeDescriptor westType = RoomType(Node("WestWall"), Room("WestWall", 20, 40, Door(Orientation.right, 19, 30)));
            // The box's door at x 15 centres it. Under the down door at x 3 the box spreads about
            // 12 past the start's left side. Under the door at x 16 it spreads about 11 past the
            // right side. Either way it runs into the west or the east wall.
            RoomTypeDescriptor boxType = RoomType(Node("TwinBox"), Room("TwinBox", 30, 12, Door(Orientation.up, 15, 11)));
            RoomTypeDescriptor corridorType = RoomType(Node("TwinCorridor"), Room("TwinCorridor", 4, 12, Door(Orientation.up, 1, 11), Door(Orientation.down, 1, 0)));
            LevelGraph.LevelNodeData start = LevelNode(startType.associatedGraphNode);
            LevelGraph.LevelNodeData east = LevelNode(eastType.associatedGraphNode);
            LevelGraph.LevelNodeData west = LevelNode(westType.associatedGraphNode);
            LevelGraph.LevelNodeData box = LevelNode(boxType.associatedGraphNode);
            Link(start, east);
            Link(start, west);
            Link(start, box);
            LevelGenerationDescriptor level = LevelOf(Graph("TwinGraph", start, east, west, box), startType, eastType, westType, boxType, corridorType);
            level.corridorFix = corridorType;

            for (int seed = 1; seed <= 6; seed++)
            {
                (bool? success, LevelLayout layout) = TestHost.Generate(level, seed);

                Assert.True(success);
                // Whichever down door the box is tried on first, the layout ends with a corridor
                // in it.
                Assert.Contains("TwinCorridor", RoomNames(layout));
                TestHost.AssertConnectedWithoutOverlap(layout);
            }
        }

        [Fact]
        public void LevelWithoutSpawnCategoryAmountsStillFinishes()
        {
            RoomTypeDescriptor startType = FourDoorType("NoAmountStart");
            LevelGenerationDescriptor level = Level("NoAmountLevel", Graph("NoAmountGraph", LevelNode(startType.associatedGraphNode)), startType);
            // Unlike the empty list that LevelOf sets, a null list must still let generation
            // finish, with nothing to spawn.
            level.spawnCategoryAmounts = null;

            (bool? success, LevelLayout layout) = TestHost.Generate(level);

            Assert.True(success);
            Assert.Empty(layout.toSpawnIDs);
        }

        [Fact]
        public void RoomTypeWithoutTheNeededDoorFailsAfterMaxTries()
        {
            RoomTypeDescriptor startType = RoomType(Node("EastStart"), Room("EastStart", 10, 10, Door(Orientation.right, 9, 5)));
            // Both rooms have only a right door, so East has no door that can face the start's
            // right door, and every try fails.
            RoomTypeDescriptor eastType = RoomType(Node("East"), Room("East", 10, 10, Door(Orientation.right, 9, 5)));
            LevelGraph.LevelNodeData start = LevelNode(startType.associatedGraphNode);
            LevelGraph.LevelNodeData east = LevelNode(eastType.associatedGraphNode);
            Link(start, east);

            (bool? success, LevelLayout layout) = TestHost.Generate(LevelOf(Graph("EastGraph", start, east), startType, eastType));

            // A failed generation gives false and no layout.
            Assert.False(success);
            Assert.Null(layout);
        }

        [Fact]
        public void ChooseRoomPicksOnlyRoomsWithTheExitsTheNodeNeeds()
        {
            RoomTypeDescriptor hall = RoomType(Node("Hall"), Room("DeadEnd", 10, 10, Door(Orientation.left, 0, 5)),
                Room("Through", 10, 10, Door(Orientation.left, 0, 5), Door(Orientation.right, 9, 5)));
            LevelGraph.LevelNodeData node = LevelNode(hall.associatedGraphNode);
            // The node links on to Next, so it needs an exit besides the door it is entered
            // through.
            Link(node, LevelNode(Node("Next")));

            for (int seed = 0; seed < 40; seed++)
            {
                // When a room is entered from the left with one outgoing link, only Through has
                // the extra door. Across 40 seeds, DeadEnd with its single left door must never be
                // picked.
                RoomTypeDescriptor.RoomDescAndChances room = hall.ChooseRoom(new System.Random(seed), Orientation.left, node, new HashSet<string>());
                Assert.Equal("Through", room.RoomDescriptor.name);
            }
        }

        [Fact]
        public void SpawnersArePickedWithinTheAmountsAndNotOnUnconnectedDoors()
        {
            RoomTypeDescriptor startType = FourDoorType("SpawnStart");
            RoomTypeDescriptor firstType = FourDoorType("SpawnFirst");
            RoomTypeDescriptor secondType = FourDoorType("SpawnSecond");
            LevelGraph.LevelNodeData start = LevelNode(startType.associatedGraphNode);
            LevelGraph.LevelNodeData first = LevelNode(firstType.associatedGraphNode);
            LevelGraph.LevelNodeData second = LevelNode(secondType.associatedGraphNode);
            Link(start, first);
            Link(first, second);
            LevelGenerationDescriptor level = LevelOf(Graph("SpawnGraph", start, first, second), startType, firstType, secondType);
            // Category 0 is limited to 2 or 3 spawns across the whole level, while category 1 has
            // no limit.
            level.spawnCategoryAmounts.Add(new LevelGenerationDescriptor.SpawnCategoryAmount { category = 0, minAmount = 2, maxAmount = 3, noLimit = false });
            level.spawnCategoryAmounts.Add(new LevelGenerationDescriptor.SpawnCategoryAmount { category = 1, noLimit = true });

            for (int seed = 1; seed <= 5; seed++)
            {
                LevelLayout layout = TestHost.Generate(level, seed).layout;

                int categoryZero = 0;
                foreach (RoomNode room in layout.rooms)
                {
                    foreach (RoomDescriptor.DoorAndSpawners door in room.roomDesc.doorSpawners)
                    {
                        // A door's first spawner is banned exactly when that door has no
                        // connection.
                        bool connected = room.connections.Exists(connection => connection.connectingDoor.IsSame(door.door));
                        Assert.Equal(!connected, layout.doNotSpawnIDs.Contains(door.spawnerIds[0]));
                    }

                    // Spawners come from the room scene's descriptor in the level database.
                    // Category 0 spawns are summed over all rooms.
                    foreach (var spawner in LevelDatabase.GetDescriptor<LevelDescriptor>(room.roomDesc.SceneGuid).toLoadDynamic)
                    {
                        int spawned = layout.toSpawnIDs.Count(id => id == spawner.ID);
                        categoryZero += spawner.Category == 0 ? spawned : 0;
                        if (spawner.Category == 1)
                        {
                            // With no limit, every category 1 spawner that isn't banned is spawned
                            // exactly once.
                            Assert.Equal(layout.doNotSpawnIDs.Contains(spawner.ID) ? 0 : 1, spawned);
                        }
                    }
                }

                // The category 0 total must fall within its min and max.
                Assert.InRange(categoryZero, 2, 3);
            }
        }

        [Fact]
        public void CheckLevelForErrorsReportsARoomTypeWithNoRooms()
        {
            RoomTypeDescriptor startType = FourDoorType("LoneStart");
            LevelGraph.LevelNodeData start = LevelNode(startType.associatedGraphNode);
            // This type has no rooms and is listed in the level but not in the graph.
            RoomTypeDescriptor empty = RoomType(Node("Empty"));
            LevelGenerationDescriptor level = LevelOf(Graph("LoneGraph", start), startType, empty);

            // The check runs during generation and logs the empty type by name.
            string errors = TestHost.CaptureErrors(() => TestHost.Generate(level));

            Assert.Contains("EmptyType roomTypeDescriptor is NULL or empty", errors);
            // With the empty type removed from allUsedRoomTypes, a second run must not log the
            // marker checked below.
            level.allUsedRoomTypes.Remove(empty);
            Assert.DoesNotContain("errors #$#$#$", TestHost.CaptureErrors(() => TestHost.Generate(level)));
        }
    }
}
