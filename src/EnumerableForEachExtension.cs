/*
 * Adds ForEach to any sequence, calling the action on each item in order; Core uses it on ToLines
 * output.
 */
using System;
using System.Collections.Generic;

namespace MixedGenderCompanions
{
    internal static class EnumerableForEachExtension
    {
        internal static void ForEach<T>(this IEnumerable<T> enu, Action<T> a)
        {
            foreach (var item in enu)
            {
                a(item);
            }
        }
    }
}
