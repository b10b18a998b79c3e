using System;
using System.IO;
using Magic.Generator;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Generator.Tests
{
    /// <summary>
    /// The host's part in tests: play mode, fresh singletons, a generation run, and the log.
    /// </summary>
    internal static class TestHost
    {
        public static T Fresh<T>() where T : SingletonScriptableObject<T>
        {
            UnityEngine.Object.DestroyImmediate(SingletonScriptableObject<T>.Instance);
            return SingletonScriptableObject<T>.Instance;
        }

        /// <summary>
        /// Runs GenerateLevel on a fresh generator in play mode; success is null when the callback
        /// was not called.
        /// </summary>
        public static (bool? success, LevelLayout layout) Generate(LevelGenerationDescriptor level, int seed = 1, Action<LevelGenerator> setUp = null)
        {
            Application.isPlaying = true;
            LevelGenerator generator = Fresh<LevelGenerator>();
            generator.level = level;
            generator.runtimeSettings.seed = seed;
            setUp?.Invoke(generator);
            (bool? success, LevelLayout layout) result = (null, null);
            generator.GenerateLevel((success, layout) => result = (success, layout));
            return result;
        }

        /// <summary>
        /// What the action writes to the error log.
        /// </summary>
        public static string CaptureErrors(Action action)
        {
            TextWriter error = Console.Error;
            StringWriter captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }

            return captured.ToString();
        }

        /// <summary>
        /// Each connection meets the other room's door face to face, that door's connection points
        /// back to it, and no two rooms overlap.
        /// </summary>
        public static void AssertConnectedWithoutOverlap(LevelLayout layout)
        {
            for (int i = 0; i < layout.rooms.Count; i++)
            {
                RoomNode room = layout.rooms[i];
                for (int c = 0; c < room.connections.Count; c++)
                {
                    RoomConnection connection = room.connections[c];
                    RoomNode other = layout.rooms[connection.otherNodeGraphIndex];
                    RoomConnection back = other.connections[connection.otherRoomDoorIndex];
                    Assert.Equal((i, c), (back.otherNodeGraphIndex, back.otherRoomDoorIndex));
                    Assert.True(room.position + connection.connectingDoor.localPosition + connection.connectingDoor.GetOrientationVector()
                        == other.position + back.connectingDoor.localPosition, $"rooms {i} and {connection.otherNodeGraphIndex} do not meet");
                }

                for (int j = 0; j < i; j++)
                {
                    Assert.False(RectOf(room).Overlaps(RectOf(layout.rooms[j])), $"rooms {i} and {j} overlap");
                }
            }
        }

        private static Rect RectOf(RoomNode room)
        {
            return new Rect(room.position, room.roomDesc.roomSize);
        }
    }
}
