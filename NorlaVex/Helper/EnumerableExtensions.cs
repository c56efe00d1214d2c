using System.Collections.Generic;

namespace NorlaVex.Helper
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Like Enumerable.ToList, but reserves room for capacity items up front.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable<T> source, int capacity)
        {
            var list = new List<T>(capacity);
            list.AddRange(source);
            return list;
        }
    }
}
