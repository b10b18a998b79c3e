/*
 * Serializable random changes for spawned content. Each `ToChangeRandom` pairs a GameObject with a
 * chance value and a `Process(bool)` that sets the object's active state. The groups use the
 * chance values as weights for one pick. `EnableOneInGroup` first deactivates every entry and then
 * activates the one picked, while `DisableOneInGroup` activates every entry and then deactivates
 * the one picked. The first pass runs over the whole list before the pick, so after a call exactly
 * one entry differs from the rest whenever the list is non-empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
    [Serializable]
    public abstract class ToChangeGroup
    {
        /// <summary>
        /// Not read by the ApplyRandom implementations.
        /// </summary>
        public float groupCanHappen = 1f;

        public abstract void ApplyRandom(System.Random rand);
    }
    
    [Serializable]
    public abstract class ToChangeRandom
    {
        /// <summary>
        /// Must be assigned, since `Process` calls `SetActive` on it directly.
        /// </summary>
        public GameObject toChange;
        /// <summary>
        /// Read by the groups as a relative weight, not as a standalone probability.
        /// </summary>
        public float chanceToHappen;

        /// <summary>
        /// True leaves `toChange` active and false leaves it inactive, in both shown subclasses.
        /// </summary>
        public abstract void Process(bool good);
    }
    
    [Serializable]
    public class EnableDisableRandom : ToChangeRandom
    {
        public override void Process(bool good)
        {
            toChange.SetActive(good);
        }
    }
    
    [Serializable]
    public class ChangeRotationRandom : ToChangeRandom
    {
        public override void Process(bool good)
        {
            toChange.SetActive(good);
        }
    }
    
    [Serializable]
    public class EnableOneInGroup : ToChangeGroup
    {
        public List<EnableDisableRandom> canHappenE = new List<EnableDisableRandom>();

        /// <summary>
        /// An empty list does nothing: the total stays 0 and neither loop runs.
        /// </summary>
        public override void ApplyRandom(System.Random rand)
        {
            float totalChanceToHappen = 0f;
            for (int i = 0; i < canHappenE.Count; i++)
            {
                totalChanceToHappen += canHappenE[i].chanceToHappen;
                // Deactivating every entry in the summing pass ensures only the pick below ends up
                // active.
                canHappenE[i].Process(false);
            }
        
            // Weighted pick: with weights 1 and 3, values up to 1 select the first and 1 to 4 the
            // second. If every weight is zero, both chances are 0, so the first entry is
            // picked.
            float targetChance = (float)rand.NextDouble() * totalChanceToHappen;
            float currentChance = 0f;

            for (int i = 0; i < canHappenE.Count; i++)
            {
                currentChance += canHappenE[i].chanceToHappen;
                // Uses `<=`, so a target exactly on a boundary selects the earlier entry.
                if (targetChance <= currentChance)
                {
                    canHappenE[i].Process(true);
                    return;
                }
            }
        }
    }
    
    [Serializable]
    public class DisableOneInGroup : ToChangeGroup
    {
        public List<EnableDisableRandom> canHappenD = new List<EnableDisableRandom>();

        /// <summary>
        /// Mirrors `EnableOneInGroup`: all entries are switched on, then the weighted pick switches
        /// one off.
        /// </summary>
        public override void ApplyRandom(System.Random rand)
        {
            float totalChanceToHappen = 0f;
            for (int i = 0; i < canHappenD.Count; i++)
            {
                totalChanceToHappen += canHappenD[i].chanceToHappen;
                canHappenD[i].Process(true);
            }

            // With weights 2, 0 and 2 the total is 4, and a target of 2.0 stops on the first entry
            // because 2 <= 2.
            float targetChance = (float)rand.NextDouble() * totalChanceToHappen;
            float currentChance = 0f;

            for (int i = 0; i < canHappenD.Count; i++)
            {
                currentChance += canHappenD[i].chanceToHappen;
                // Because the test is `<=`, when all weights are zero the target and the first
                // running sum are both 0, so the first entry is disabled.
                if (targetChance <= currentChance)
                {
                    canHappenD[i].Process(false);
                    return;
                }
            }
        }
    }
}
