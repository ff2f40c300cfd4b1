/*
 * Copies any sequence into a new ObservableCollection in enumeration order, returning null rather
 * than an empty collection when the source is null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms.Internals;

namespace ZaltaZo
{
    public static class EnumerableHelpers
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                return null;
            }
            else
            {
                var result = new ObservableCollection<T>();
                source.ForEach(result.Add);
                return result;
            }
        }
    }
}
