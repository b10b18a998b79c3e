/*
 * Asset grouping room type descriptors in a list, created from the Magic/Generator/Levels editor
 * menu.
 */
using System.Collections.Generic;
using Magic.Generator;
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/Generator/Levels/Create RoomTypeGroup", order = 1001)]
public class RoomTypeGroup : ScriptableObject
{
	#region Variables Declaration

	public List<RoomTypeDescriptor> roomTypeGroup = default;
	#endregion
}
