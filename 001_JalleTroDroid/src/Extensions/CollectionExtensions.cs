/*
 * Builds a new list in which every element is copied through its own ICloneable.Clone. How deep
 * the copy goes depends on each element's Clone.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Droid.Extensions
{
    public static class CollectionExtensions
    {
        public static IList<T> Clone<T>(this IEnumerable<T> listToClone) where T : System.ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// This overload is chosen for IList arguments. It produces the same result as the
        /// IEnumerable version, and a null element throws when Clone is called on it.
        /// </summary>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : System.ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }
    }
}
