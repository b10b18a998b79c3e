using UnityEngine;

/// <summary>
/// A named game-state switch; it is on while it is in FlagCategoryList's GlobalAndManagerFlags.
/// </summary>
public class Flag : ScriptableObject
{
}
