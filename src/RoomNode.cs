/*
 * Serializable room entry of a level layout. It holds its room descriptor, graph index, position,
 * connections and category and spawn settings. A hidden level descriptor is kept in step with the
 * room descriptor, and each is looked up from the other in LevelDatabase by scene guid.
 */
using System;
using System.Collections.Generic;
using Magic.Generator;
using Magic.SceneManagement;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class RoomNode
{
	[SerializeField, HideInInspector]
	private LevelDescriptor levelDesc = default;

    /// <summary>
    /// Defaults to -1, the same negative marker that RoomConnection treats as invalid.
    /// </summary>
    public int graphIndex = -1;
    public RoomDescriptor roomDesc = default;
    public List<RoomConnection> connections;
    public Vector2 position = default;

	/// <summary>
	/// Keeps values saved under the old roomType name; the attribute asks for the category
	/// dropdown.
	/// </summary>
	[FormerlySerializedAs("roomType")]
	[RoomCategories]
	public int roomCategory;
	public bool isFinishRoom;
    public bool isStartRoom;
    public bool isSecret;
    public float spawnerChance = 1;
    public List<(int, int)> categorySpawnRates;

    public int distanceToFinishRoom
    {
        get;
        set;
    }

    /// <summary>
    /// Fills whichever descriptor is missing by looking it up from the other. When both are null,
    /// nothing changes.
    /// </summary>
    public void Refresh()
    {
        if (roomDesc == null)
        {
            UpdateRoomDescriptorWithLevelDescriptor(levelDesc);
        }

        if (levelDesc == null)
        {
            UpdateLevelDescriptorWithRoomDescriptor(roomDesc);
        }
    }

    private void OdinUpdateRoomDescriptorWithLevelDescriptor()
    {
        UpdateRoomDescriptorWithLevelDescriptor(levelDesc);
    }

    private void OdinUpdateLevelDescriptorWithRoomDescriptor()
    {
        UpdateLevelDescriptorWithRoomDescriptor(roomDesc);
    }

    /// <summary>
    /// Looks the room descriptor up in the level database by the level descriptor's scene guid.
    /// </summary>
    public void UpdateRoomDescriptorWithLevelDescriptor(LevelDescriptor ld)
    {
        if (ld != null)
        {
            roomDesc = LevelDatabase.GetDescriptor<RoomDescriptor>(ld.SceneGuid);
        }
	}

    /// <summary>
    /// A null descriptor leaves levelDesc unchanged, as ld does for roomDesc above.
    /// </summary>
    public void UpdateLevelDescriptorWithRoomDescriptor(RoomDescriptor rd)
    {
        if (rd != null)
        {
            levelDesc = LevelDatabase.GetDescriptor<LevelDescriptor>(rd.SceneGuid);
        }
	}
}

/// <summary>
/// Connection to another monster room
/// </summary>
[System.Serializable]
public class RoomConnection
{
    public Magic.Generator.DoorData connectingDoor = default;
    public int myIndex = 0;
    public int otherRoomDoorIndex = 0;

    /// <summary>
    /// True while otherNodeGraphIndex is still its default of -1 or any other negative value.
    /// </summary>
    public bool GraphIndexInvalid
    {
        get { return otherNodeGraphIndex < 0; }
    }
    public int otherNodeGraphIndex = -1;
    public int myNodeGraphIndex = -1;
}
