using System.Collections.Generic;

/// <summary>
/// Asset listing the flags currently on, both global ones and those set by managers.
/// </summary>
public class FlagCategoryList : SingletonScriptableObject<FlagCategoryList>
{
    public static FlagCategoryList FlagCatList => Instance;

    public HashSet<Flag> GlobalAndManagerFlags { get; } = new HashSet<Flag>();
}
