// Stand-in for the platform's collection extensions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xiap.Framework.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>True for null or for a sequence without items.</summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
