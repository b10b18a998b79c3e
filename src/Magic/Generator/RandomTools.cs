/*
 * An extension method that picks up to `num_values` distinct items from a list at random. It does
 * this by running a partial Fisher–Yates shuffle over an array of indices.
 */
using System.Collections.Generic;
using System.Linq;

namespace Magic.Generator
{
    public static class RandomTools
    {
        

        /// <summary>
        /// The caller can pass a seeded `rand` to get the same picks again; without one, a new
        /// unseeded generator is made for each call.
        /// </summary>
        public static List<T> PickRandoms<T>(this List<T> values, int num_values, System.Random rand = null)
        {
            if (rand == null)
                rand = new System.Random();

            // The count is clamped to the list size, so asking for 10 of 4 items returns all 4 in
            // random order. A zero or negative count returns an empty list.
            if (num_values >= values.Count)
                num_values = values.Count;
                              
            var indices = Enumerable.Range(0, values.Count)
                                    .ToArray();

            var result = new List<T>();

            for (var i = 0; i < num_values; i++)
            {
                // Each step swaps a random not-yet-chosen index into slot `i`. For example, with 5
                // items, i=0 and r=3, index 3 is taken and index 0 moves to slot 3, where it can
                // still be picked later. No item is returned twice.
                var r = rand.Next(i, values.Count);
                var tmp = indices[i];

                indices[i] = indices[r];
                indices[r] = tmp;

                result.Add(values[indices[i]]);
            }
            
            return result;
        }
    }
}
