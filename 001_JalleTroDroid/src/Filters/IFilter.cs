using System.Collections.Generic;

namespace JalleTro.Droid.Filters
{
    /// <summary>
    /// Narrows a list in memory; the result is a new list or the one given.
    /// </summary>
    public interface IFilter<T>
    {
        List<T> ApplyFilter(List<T> list);
    }
}
