using System.Collections.Generic;
using System.Linq;

namespace Cyvanix.Cobitto.Net
{
    public static class NetHelper
    {
        /// <summary>
        /// Range.Create asks for the rows after the last shown (Next) or before the first
        /// (Previous), so a reply with rows is the page, cut to perPage. An empty reply to Next or
        /// Previous keeps the shown page, so paging stops at the ends.
        /// </summary>
        public static List<T> Page<T>(List<T> current, List<T> page, Direction direction, int perPage)
        {
            var paging = direction == Direction.Previous || direction == Direction.Next;
            return paging && page.Count == 0 ? current : page.Take(perPage).ToList();
        }

        public static Friends Page(Friends current, Friends page, Direction direction, int perPage)
        {
            return new Friends { Items = Page(current.Items, page.Items, direction, perPage) };
        }
    }
}
