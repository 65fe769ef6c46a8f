/*
 * Extension helpers: IsEmpty, and GetRandomElement, which copies the sequence to a list and picks
 * a uniform index from one shared Random; an empty sequence makes it throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renvarix.Utility
{
    public static class EnumerableTools
    {
        private static readonly Random _random = new();

        public static bool IsEmpty<T>(this IEnumerable<T> enu) => !enu.Any();

        public static T GetRandomElement<T>(this IEnumerable<T> enu)
        {
            var list = enu.ToList();
            return list[_random.Next(list.Count)];
        }
    }
}
