using System.Collections;
using System.Collections.Generic;

namespace RalviTra.Library.IO
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Copies the items into an ArrayList, the list type MiniJSON writes as a JSON array.
        /// </summary>
        public static ArrayList ToArrayList<T>(this IEnumerable<T> list)
        {
            var arrayList = new ArrayList();
            foreach (var item in list)
            {
                arrayList.Add(item);
            }

            return arrayList;
        }
    }
}
