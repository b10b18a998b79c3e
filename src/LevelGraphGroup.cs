/*
 * Asset holding a list of level graphs paired with weights, created from the
 * Magic/Generator/Levels editor menu.
 */
using System.Collections.Generic;
using Magic.Generator;
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/Generator/Levels/Create LevelGraphGroup", order = 1002)]
public class LevelGraphGroup : ScriptableObject
{
	#region Variables Declaration

	public List<LevelGenerationDescriptor.LevelGraphAndWeight> levelGraphGroup = default;
	#endregion
}
