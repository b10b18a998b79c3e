/*
 * A graph condition that passes with successRate percent probability, drawn from the supplied
 * random source. For example, 25 passes on about a quarter of draws.
 */
using System;
using UnityEngine;

public class RandomChanceGraphCondition : GraphCondition
{
    [Range(0, 100)]
    public float successRate;

    public override bool IsValid(System.Random currentRandom)
    {
        return currentRandom.NextDouble() * 100 < successRate;
    }
}
