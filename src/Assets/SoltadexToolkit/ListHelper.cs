/*
 * Shuffles a list in place, Fisher–Yates style: each index, working from the end, swaps with a
 * random index at or below it.
 */
using System.Collections.Generic;

namespace SOLNEVO
{
    public static class ListHelper
    {
        public static void Shuffle<T>(IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
