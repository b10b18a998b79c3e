/*
 * Runs the level generator's statistics mode on a tiny level and reads back the CSV file it
 * writes. AssetBuilder helpers build a start room type with one layout and a hall type with two,
 * and a three-node chain: start, hall, hall. Four successful generations are asked for, so every
 * expected count is a per-level count times four. The test points the static Application.dataPath
 * at a new temporary folder and deletes that folder at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Magic.Generator;
using UnityEngine;
using Xunit;
using static Example.AssetBuilder;

namespace Generator.Tests
{
    public class GenStatsTests
    {
        /// <summary>
        /// Finds the line equal to section, skips it, and takes the second comma-separated field of
        /// each following line until the first empty one. For the lines "NODE_USAGE", "X,8", "Y,4",
        /// "" it gives {8, 4}. A missing section gives an empty array.
        /// </summary>
        private static int[] Counts(string[] lines, string section)
        {
            return lines.SkipWhile(line => line != section).Skip(1).TakeWhile(line => line != "")
                .Select(line => int.Parse(line.Split(',')[1])).ToArray();
        }

        [Fact]
        public void StatRunWritesTheUsesOfTheLayoutsMade()
        {
            RoomTypeDescriptor startType = RoomType(Node("StatStart"), FourDoorRoom("StatStart_A", 20, 12));
            RoomTypeDescriptor hallType = RoomType(Node("StatHall"), FourDoorRoom("StatHall_A", 20, 12), FourDoorRoom("A_StatHall_B", 16, 16));
            LevelGraph.LevelNodeData start = LevelNode(startType.associatedGraphNode);
            LevelGraph.LevelNodeData first = LevelNode(hallType.associatedGraphNode);
            LevelGraph.LevelNodeData second = LevelNode(hallType.associatedGraphNode);
            Link(start, first);
            Link(first, second);
            LevelGenerationDescriptor level = Level("StatLevel", Graph("StatGraph", start, first, second), startType, hallType);
            level.spawnCategoryAmounts = new List<LevelGenerationDescriptor.SpawnCategoryAmount>();
            Application.isPlaying = true;
            // A new GUID folder keeps this run's Stats file apart from other runs.
            Application.dataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            LevelGenerator generator = TestHost.Fresh<LevelGenerator>();
            generator.level = level;
            generator.statMaxSuccesses = 4;
            generator.runtimeSettings.maxTries = 1;
            generator.runtimeSettings.autoSeedRefresh = true;

            generator.GenerateStats();

            string[] lines = File.ReadAllLines(Application.dataPath + "/Stats/StatLevelStats.csv");
            // The file opens with the level name, then the success rate as a whole number. 100
            // means no attempt failed.
            Assert.Equal(new[] { "StatLevel", "success rate,100" }, lines.Take(2));
            string graphLine = lines.SkipWhile(line => line != "NAME,TIMES_USED,ROOM_COUNT,ARENA_COUNT").ElementAt(1);
            // Graph row: "StatGraph" was used in all 4 runs, with 3 rooms each. The arena count
            // that follows is not checked.
            Assert.StartsWith("StatGraph,4,3,", graphLine);
            // Node usage over four runs: the hall node appears twice per level (8) and the start
            // node once (4).
            Assert.Equal(new[] { 8, 4 }, Counts(lines, "NODE_USAGE"));
            // Three rooms a level over four levels gives 12 room uses, however they split between
            // the three layouts.
            Assert.Equal(12, Counts(lines, "ROOM_USAGE").Sum());
            // The hall type's section sums to its two rooms a level times four levels.
            Assert.Equal(8, Counts(lines, "StatHallType").Sum());
            // Runs only when every assertion above passed, so a failure leaves the temporary
            // folder behind.
            Directory.Delete(Application.dataPath, true);
        }
    }
}
