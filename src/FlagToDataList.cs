using System;
using System.Collections.Generic;

/// <summary>
/// Data chosen by the flags that are on, with a default when none of them is.
/// </summary>
[Serializable]
public class FlagToDataList<T, TCouple> where TCouple : FlagDataCouple<T>
{
    public T DefaultData;
    public List<TCouple> couples = new List<TCouple>();

    /// <summary>
    /// The data of the first couple whose flag is on, else DefaultData.
    /// </summary>
    public T CurrentData
    {
        get
        {
            foreach (TCouple couple in couples)
            {
                if (couple != null && FlagCategoryList.FlagCatList.GlobalAndManagerFlags.Contains(couple.flag))
                {
                    return couple.data;
                }
            }

            return DefaultData;
        }
    }
}
