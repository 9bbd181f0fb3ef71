// Stand-in for the X.PagedList package, which no registry here serves: ToPagedList and the
// IPagedList that the controllers and views use, paging a list that is already in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace X.PagedList
{
    public interface IPagedList<out T> : IEnumerable<T>
    {
        int PageNumber { get; }
        int PageSize { get; }
        int PageCount { get; }
        int TotalItemCount { get; }
    }

    public class PagedList<T> : IPagedList<T>
    {
        private readonly List<T> _items;

        public PagedList(IEnumerable<T> source, int pageNumber, int pageSize)
        {
            var all = source.ToList();
            // A page number below 1 becomes 1 and a page size below 1 takes the whole list here,
            // where X.PagedList throws ArgumentOutOfRangeException for either.
            PageNumber = Math.Max(pageNumber, 1);
            PageSize = pageSize > 0 ? pageSize : Math.Max(all.Count, 1);
            TotalItemCount = all.Count;
            PageCount = (TotalItemCount + PageSize - 1) / PageSize;
            _items = all.Skip((PageNumber - 1) * PageSize).Take(PageSize).ToList();
        }

        public int PageNumber { get; }
        public int PageSize { get; }
        public int PageCount { get; }
        public int TotalItemCount { get; }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class PagedListExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> source, int pageNumber, int pageSize)
            => new PagedList<T>(source, pageNumber, pageSize);
    }
}
