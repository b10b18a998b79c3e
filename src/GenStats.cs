/*
 * Accumulates statistics over repeated level generation runs and writes them to a CSV file.
 * ClearStats must run first. It resets every counter and seeds the per-room and per-room-type
 * tables with zero for each room the level descriptor offers, so rooms that are never picked still
 * appear in the output. CalculateStats is called once per successful layout and raises the
 * success, per-graph, per-room and per-node counts. tries is not incremented anywhere in this
 * class, so its value must be kept by the caller. Display sorts the counts in descending order and
 * writes them as sections of one file under Application.dataPath.
 */
using Magic.Generator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class GenStats
{
    public string levelName;
    public int successes, tries;

    /// <summary>
    /// Holds one graph's room and arena counts, taken from the first layout that used it, together
    /// with the number of layouts built from it.
    /// </summary>
    public class PerGraphStat
    {
        public int roomCount, arenaCount, uses;
    }

    public Dictionary<LevelGraph, PerGraphStat> graphStats = new();
    public Dictionary<NodeDescriptor, int> usesPerNode = new();
    public Dictionary<RoomDescriptor, int> usesPerRoom = new();
    public Dictionary<RoomTypeDescriptor, Dictionary<RoomDescriptor, int>> usesPerRoomTypeDesc = new();

    public void ClearStats(LevelGenerationDescriptor level)
    {
        successes = tries = 0;
        graphStats.Clear();
        usesPerNode.Clear();
        usesPerRoom.Clear();
        usesPerRoomTypeDesc.Clear();

        levelName = level.name;
        // A room offered by several room types gets a zero entry in each of their tables but only
        // one entry in usesPerRoom.
        foreach (RoomTypeDescriptor roomType in level.AllRoomTypesUnion)
        {
            usesPerRoomTypeDesc.Add(roomType, new Dictionary<RoomDescriptor, int>());
            foreach (RoomTypeDescriptor.RoomDescAndChances roomDesc in roomType.allRooms)
            {
                if (roomDesc != null)
                {
                    // Using the indexer instead of Add lets a room listed twice in the same room
                    // type collapse into one entry without throwing.
                    usesPerRoomTypeDesc[roomType][roomDesc.RoomDescriptor] = 0;
                    if (!usesPerRoom.ContainsKey(roomDesc.RoomDescriptor))
                        usesPerRoom.Add(roomDesc.RoomDescriptor, 0);
                }
            }
        }
    }

    public void CalculateStats(LevelLayout ll, List<LevelGraph.NodeData> alreadyDoneNodes)
    {
        successes++;
        int aCount = 0;
        foreach (RoomNode roomNode in ll.rooms)
        {
            // Rooms whose descriptor name starts with "A_" are counted as arenas.
            if (roomNode.roomDesc.name.StartsWith("A_"))
                aCount++;
            // Rooms that ClearStats did not seed are still counted, starting from zero.
            if (!usesPerRoom.ContainsKey(roomNode.roomDesc))
                usesPerRoom.Add(roomNode.roomDesc, 0);

            // A room is counted only under room types that ClearStats seeded with it. A room
            // shared by two room types raises both counts.
            foreach (var pair in usesPerRoomTypeDesc)
            {
                if (pair.Value.ContainsKey(roomNode.roomDesc))
                {
                    pair.Value[roomNode.roomDesc]++;
                }
            }

            usesPerRoom[roomNode.roomDesc]++;
        }

        // Room and arena counts are stored only on a graph's first use. Later layouts that use the
        // same graph only increase uses.
        if (!graphStats.ContainsKey(ll.usedGraph))
        {
            PerGraphStat stat = new()
            {
                arenaCount = aCount,
                roomCount = ll.rooms.Count,
                uses = 0
            };

            graphStats.Add(ll.usedGraph, stat);
        }
        graphStats[ll.usedGraph].uses++;


        foreach (var nodeData in alreadyDoneNodes)
        {
            // A grid node yields every cell, so each cell's descriptor is counted separately.
            foreach (var levelNode in nodeData.GetLevelNodes())
            {
                if (!usesPerNode.ContainsKey(levelNode.nodeDescriptor))
                    usesPerNode.Add(levelNode.nodeDescriptor, 0);

                usesPerNode[levelNode.nodeDescriptor]++;
            }
        }
    }


    
    public void Display()
    {
        // Descending order puts the most used entries first. Entries with equal counts keep the
        // dictionary's order.
        List<KeyValuePair<RoomDescriptor, int>> roomuses = usesPerRoom.OrderByDescending(key => key.Value).ToList();
        List<KeyValuePair<NodeDescriptor, int>> nodeuses = usesPerNode.OrderByDescending(key => key.Value).ToList();
        List<KeyValuePair<RoomTypeDescriptor, List<KeyValuePair<RoomDescriptor, int>>>> roomTypeRoomuses = new();

        foreach (var pair in usesPerRoomTypeDesc)
        {
            roomTypeRoomuses.Add(new(
                pair.Key,
                pair.Value.OrderByDescending(key => key.Value).ToList()));
        }


        if (!Directory.Exists(Application.dataPath + "/Stats"))
        {
            Directory.CreateDirectory(Application.dataPath + "/Stats");
        }
        using StreamWriter outputFile = new(Application.dataPath + "/Stats/" + levelName + "Stats.csv");
        outputFile.WriteLine(levelName);
        // The rate is a percentage, so 45 successes out of 60 tries writes 75. With tries at zero,
        // the float division gives infinity or NaN instead of throwing.
        outputFile.WriteLine($"success rate,{(((float)successes / tries) * 100)}");
        outputFile.WriteLine("");
        outputFile.WriteLine("PER_GRAPH_STATS");
        outputFile.WriteLine("NAME,TIMES_USED,ROOM_COUNT,ARENA_COUNT");
        foreach (var stat in graphStats)
        {
            // The arena and room counts written here come from the graph's first recorded layout.
            outputFile.WriteLine($"{stat.Key.name},{stat.Value.uses},{stat.Value.roomCount},{stat.Value.arenaCount}");
        }
        outputFile.WriteLine("");
        outputFile.WriteLine("NODE_USAGE");
        foreach (var nodeUse in nodeuses)
        {
            outputFile.WriteLine($"{nodeUse.Key.name},{nodeUse.Value}");
        }
        outputFile.WriteLine("");
        outputFile.WriteLine("ROOM_USAGE");
        foreach (var roomUse in roomuses)
        {
            outputFile.WriteLine($"{roomUse.Key.name},{roomUse.Value}");
        }
        outputFile.WriteLine("");
        outputFile.WriteLine("ROOMTYPE_ROOM_USAGE");
        // Each room type gets a blank line and its name, followed by its own rooms sorted by use.
        foreach (var roomtypeRoomUse in roomTypeRoomuses)
        {
            outputFile.WriteLine("");
            outputFile.WriteLine(roomtypeRoomUse.Key.name);
            foreach (var roomUse in roomtypeRoomUse.Value)
            {
                outputFile.WriteLine($"{roomUse.Key.name},{roomUse.Value}");
            }
        }
        outputFile.Flush();
    }
}
