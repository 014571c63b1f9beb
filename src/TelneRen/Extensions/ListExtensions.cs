/*
 * Adds an in-place shuffle to List<T>, drawing its indices from UnityEngine.Random.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelneRen.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // Random.Range excludes its int maximum, so j runs from 0 to i; e.g. at i = 1, j
                // is 0 or 1.
                int j = Random.Range(0, i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }
    }
}
