/*
 * Singleton asset mapping room category indices to names and map colors. The value -1 (None) means
 * no category and uses defaultColor.
 */
#region Libraries
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using Logger = Magic.Logger.Logger;

#endregion

public class RoomCategories : SingletonSerializedScriptableObject<RoomCategories>
{
	#region Variables Declaration

	public Color defaultColor = Color.white;
	public List<RoomCategoryColor> categoryColors;

	[System.Serializable]
	public class RoomCategoryColor
	{
		public string name;
		public Color mapColor;
	}

	public static int None => -1;

	#endregion

	#region Helper Methods

	/// <summary>
	/// None returns defaultColor; any other index reads categoryColors directly, so it must be
	/// between 0 and Count - 1.
	/// </summary>
	public Color GetRoomCategoryColor(int index)
	{
		if (index == None)
		{
			return defaultColor;
		}

		return categoryColors[index].mapColor;
	}

	public int GetValueFromName(string name)
	{
		// Yields None when no name matches, since FindIndex returns -1. It also yields None when
		// categoryColors is null, through the null-conditional and GetValueOrDefault.
		return (categoryColors?.FindIndex(s => s.name == name)).GetValueOrDefault(None);
	}

	/// <summary>
	/// Out-of-range values, including None, give the text "None".
	/// </summary>
	public string GetNameFromValue(int value)
	{
		if (value >= 0 && value < categoryColors.Count)
		{
			return categoryColors[value].name;
		}

		return "None";
	}

	#endregion

	#region Singleton

	public static RoomCategories GetInstance()
	{
		return Instance;
	}

	#endregion
}
