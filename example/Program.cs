/*
 * Reads a command and an optional number from the arguments, switches play mode on, and hands off
 * to one of three runners that each fill a generator singleton with sample data and print what it
 * made. The level and stats runners build the sample scene before the sample level and set it on
 * LevelGenerator.Instance. The graph runner needs no scene and sets a graph descriptor on
 * GraphGenerator.Instance. The exit code is 0 on success, 1 when level generation fails and 2 for
 * an unknown command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Magic.Generator;
using Magic.Visual;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Plays the host's part: builds the sample assets and scene, turns play mode on, and runs one
    /// of the generator's jobs.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments the command is level and number is -1. Any negative number, given
            // or defaulted, selects the command's default, so "level -3" runs seed 7. A second
            // argument that is not an integer makes int.Parse throw.
            string command = args.Length > 0 ? args[0] : "level";
            int number = args.Length > 1 ? int.Parse(args[1]) : -1;
            Application.isPlaying = true;
            switch (command)
            {
                case "level":
                    return RunLevel(number < 0 ? 7 : number);
                case "graph":
                    return RunGraph(number < 0 ? 1000 : number);
                case "stats":
                    return RunStats(number < 0 ? 20 : number);
                default:
                    Console.Error.WriteLine("usage: level [seed] | graph [seed] | stats [count]");
                    return 2;
            }
        }

        private static int RunLevel(int seed)
        {
            SampleScene.Build();
            LevelGenerator generator = LevelGenerator.Instance;
            generator.level = SampleLevel.Build();
            generator.runtimeSettings.seed = seed;

            // success stays null unless the callback runs, and the check below treats null like
            // false. A callback that has not fired by the time GenerateLevel returns is therefore
            // reported as a failure.
            bool? success = null;
            LevelLayout layout = null;
            generator.GenerateLevel((done, made) =>
            {
                success = done;
                layout = made;
            });
            if (success != true)
            {
                Console.WriteLine($"Level generation of {generator.level.name} failed (seed {seed}).");
                return 1;
            }

            Console.WriteLine($"Level {generator.level.name} from {layout.usedGraph.name}, seed {layout.generationSeed}: {layout.rooms.Count} rooms");
            for (int i = 0; i < layout.rooms.Count; i++)
            {
                RoomNode room = layout.rooms[i];
                string flags = (room.isStartRoom ? " start" : "") + (room.isFinishRoom ? " finish" : "") + (room.isSecret ? " secret" : "");
                Console.WriteLine($"  [{i}] {room.roomDesc.name} at {room.position}, category {RoomCategories.Instance.GetNameFromValue(room.roomCategory)}{flags}");
                foreach (RoomConnection connection in room.connections)
                {
                    Console.WriteLine($"      {connection.connectingDoor.orientation} door at {connection.connectingDoor.localPosition} -> room {connection.otherNodeGraphIndex}, door {connection.otherRoomDoorIndex}");
                }
            }

            Console.WriteLine("toSpawn: " + string.Join(", ", layout.toSpawnIDs));
            Console.WriteLine("doNotSpawn: " + string.Join(", ", layout.doNotSpawnIDs));
            Console.WriteLine("inSecretDoors: " + string.Join(", ", layout.inSecretDoorsIDs));

            MonoBehaviour.PlayFrameStart();
            Mesh fill = GameObject.Find("Art_OutsideFill").GetComponent<MeshFilter>().sharedMesh;
            GameObject horizon = GameObject.FindGameObjectWithTag("BackgroundArt");
            // Cells are counted as six triangle indices each, so a fill mesh of 48 indices reports
            // 8 cells. When no object is tagged BackgroundArt, 0 horizon tiles are reported.
            Console.WriteLine($"art: {fill.triangles.Length / 6} outside fill cells, {horizon?.transform.childCount ?? 0} horizon tiles, "
                + $"fog {(GlobalFogSetting.singleton.fogData != null ? "applied" : "not applied")}, "
                + $"background colour {BaseArtLevelSetting.Instance.backgroundRendererData.settings.backgroundColor}, "
                + $"light size {RenderTargetManager.singleton.mul} at {RenderTargetManager.singleton.bias}");
            return 0;
        }

        private static int RunGraph(int seed)
        {
            GraphGenerator generator = GraphGenerator.Instance;
            generator.linkedDescriptor = SampleGraph.Build();
            generator.seed = seed;

            GeneratedGraph generated = generator.GenerateGraph();
            // Link targets are printed as positions in this flattened list, found by IndexOf, so a
            // linked node missing from the list prints as -1.
            List<GraphGenerator.GraphNode> nodes = GraphGenerator.GetAllNodes(generated.graph);
            Console.WriteLine($"Graph of {nodes.Count} nodes, seed {generated.additionnalData.seed}, {generated.additionnalData.totalIteration} iterations");
            for (int i = 0; i < nodes.Count; i++)
            {
                Console.WriteLine($"  [{i}] {nodes[i].descriptor.name} -> " + string.Join(", ", nodes[i].linkedNodes.Select(n => nodes.IndexOf(n))));
            }

            return 0;
        }

        private static int RunStats(int count)
        {
            SampleScene.Build();
            LevelGenerator generator = LevelGenerator.Instance;
            generator.level = SampleLevel.Build();
            // The count goes to statMaxSuccesses, and one try per attempt with automatic seed
            // refresh is set before GenerateStats runs.
            generator.statMaxSuccesses = count;
            generator.runtimeSettings.maxTries = 1;
            generator.runtimeSettings.autoSeedRefresh = true;

            generator.GenerateStats();
            // The CSV is read back from a path built from the level's name, for the sample level
            // Application.dataPath + "/Stats/SampleLevelStats.csv", so it has to be written there
            // by GenerateStats.
            string path = Application.dataPath + "/Stats/" + generator.level.name + "Stats.csv";
            Console.WriteLine(path);
            Console.Write(File.ReadAllText(path));
            return 0;
        }
    }
}
