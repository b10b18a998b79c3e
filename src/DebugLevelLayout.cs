/*
 * Builds and resynchronises each room's connection list from the door list of its room descriptor.
 * InitScenes replaces the connections outright with one entry per door. RefreshDoors trims or
 * extends the list to the door count, then rewrites every entry's door orientation and local
 * position from the descriptor. Rooms without a descriptor are skipped by both methods.
 */
using Magic.Generator;
using UnityEngine;

public class DebugLevelLayout : LevelLayout
{
    public void InitScenes()
    {
        foreach (RoomNode room in rooms)
        {
            if (room.roomDesc)
            {
                // This replaces any existing list, so other-room door indices stored on earlier
                // connections are discarded. The capacity is set to the door count.
                room.connections = new(room.roomDesc.doors.Count);
                for (int i = 0; i < room.roomDesc.doors.Count; i++)
                {
                    RoomConnection connection = new RoomConnection
                    {
                        connectingDoor = room.roomDesc.doors[i],
                    };
                    room.connections.Add(connection);
                }
            }
        }
    }

    //If the RoomDescriptor was modified, this will allow for the door settings to refresh
    public void RefreshDoors()
    {
        foreach (RoomNode room in rooms)
        {
            if (room.roomDesc)
            {
                // Removing from the end keeps each remaining connection paired with the door at
                // the same index. For example, 5 connections and 3 doors drops entries 4 and 3.
                while (room.connections.Count > room.roomDesc.doors.Count)
                {
                    room.connections.RemoveAt(room.connections.Count - 1);
                }

                if (room.connections.Count < room.roomDesc.doors.Count)
                {
                    // New entries start from the descriptor's door data and carry the default
                    // other-room door index.
                    for (int i = room.connections.Count; i < room.roomDesc.doors.Count; i++)
                    {
                        RoomConnection connection = new RoomConnection();
                        connection.connectingDoor = new DoorData();
                        connection.connectingDoor.orientation = room.roomDesc.doors[i].orientation;
                        connection.connectingDoor.localPosition = room.roomDesc.doors[i].localPosition;
                        room.connections.Add(connection);
                    }
                }

                // After resizing, the connection count equals the door count, so doors[i] is in
                // range for every i.
                for (int i = 0; i < room.connections.Count; i++)
                {
                    //I create a new struct as accessing a structured variable from the list does not work
                    //as c# thinks we are shenanigning it so it refuses to compile
                    RoomConnection newData = new RoomConnection();
                    newData.connectingDoor = new DoorData();
                    newData.connectingDoor.orientation = room.roomDesc.doors[i].orientation;
                    newData.connectingDoor.localPosition = room.roomDesc.doors[i].localPosition;
                    // The other-room door index is the only value kept from the old entry.
                    // Orientation and position always come fresh from the descriptor.
                    newData.otherRoomDoorIndex = room.connections[i].otherRoomDoorIndex;

                    Debug.Log($"{i} : {newData.connectingDoor.orientation}");

                    room.connections[i] = newData;
                }
            }
        }
    }
}
