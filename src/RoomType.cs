/*
 * Singleton asset listing room types by name and map color; a color is looked up by array index.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Logger = Magic.Logger.Logger;

public class RoomType : SingletonSerializedScriptableObject<RoomType>
{
	[System.Serializable]
	public class RoomTypeDescriptor
	{
		public string name;
		public Color mapColor;
	}

	public RoomTypeDescriptor[] roomTypeList;

	public Color GetRoomTypeColor(int index)
	{
		return roomTypeList[index].mapColor;
	}
}
