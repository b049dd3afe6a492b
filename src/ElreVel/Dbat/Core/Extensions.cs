/*
 * Adds RemoveLast to List<T>: it removes and returns the final element, or returns default(T) for
 * a null or empty list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElreVel.Dbat.Core
{
    public static class Extensions
    {
        public static T RemoveLast<T>(this List<T> lhs)
        {
            if (lhs == null || lhs.Count == 0)
            {
                return default(T);
            }

            var i = lhs.Count -1;
            var element = lhs[i];
            lhs.RemoveAt(i);
            return element;
        }
    }
}
