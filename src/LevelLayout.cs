/*
 * Stores a generated level as room nodes plus its seed, spawn-ID lists and the graph used, and
 * collects the scene references of its rooms.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.SceneManagement;
using Sirenix.OdinInspector;

#region MonsterRoom
public class LevelLayout : SerializedScriptableObject, ILevelBag
{
	#region Variables Declaration
	public List<RoomNode> rooms = default;
	public int generationSeed;

	public List<int> toSpawnIDs = default;
	public List<int> doNotSpawnIDs = default;
	public List<int> inSecretDoorsIDs = default;
	public LevelGraph usedGraph = default;
	public RoomNode finishNode { get; set; }
	public int startToEndCount { get; set; }
	public Vector2 position { get; set; }

	#endregion

	#region Helper Methods

	/// <summary>
	/// Returns null when rooms is empty, because the list is only created inside the loop. Null
	/// rooms and rooms without a descriptor are skipped and reported to issues when a list is
	/// given.
	/// </summary>
	public ICollection<SceneReference> GetScenesReferences(List<object> issues = null)
	{
		List<SceneReference> result = default;
		for (int roomIndex = 0; roomIndex < rooms.Count; roomIndex++)
		{
			result ??= new List<SceneReference>();
			if (rooms[roomIndex] == null || rooms[roomIndex].roomDesc == null)
			{
				issues?.Add($"Room at index {roomIndex} is invalid.");
				continue;
			}

			result.Add(rooms[roomIndex].roomDesc.SceneReference);
		}

		return result;
	}

	#endregion
}
#endregion
