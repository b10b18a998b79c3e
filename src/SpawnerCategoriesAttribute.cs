using UnityEngine;
/// <summary>
/// Add this attribute over an int value to summon a dropdown that contains all the possible spawner categories
/// </summary>
public class SpawnerCategoriesAttribute : PropertyAttribute
{
}
