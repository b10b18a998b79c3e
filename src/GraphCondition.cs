/*
 * Defines graph conditions as assets, each tested against the generator's random source. The flag
 * condition passes when its flag is among the global and manager flags.
 */
using System;
using UnityEngine;

public class FlagEnabledCondition : GraphCondition
{
    public Flag flagToCheck;
    public override bool IsValid(System.Random currentRandom)
    {
        return FlagCategoryList.FlagCatList.GlobalAndManagerFlags.Contains(flagToCheck);
    }
}
public abstract class GraphCondition : ScriptableObject
{
    public abstract bool IsValid(System.Random currentRandom);
}
