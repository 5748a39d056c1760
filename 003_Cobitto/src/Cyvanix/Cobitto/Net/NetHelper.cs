using System.Collections.Generic;
using System.Linq;

namespace Cyvanix.Cobitto.Net
{
    public static class NetHelper
    {
        /// <summary>
        /// Merges a page the server returned into the page on screen, by the direction it was
        /// requested in (see Range.Create), and keeps at most perPage items. Previous puts the
        /// reply before the shown items and keeps the first perPage; Next puts it after them and
        /// keeps the last perPage; an empty reply to either keeps the shown page, so paging stops
        /// at the ends. Any other direction replaces the page with the reply.
        /// </summary>
        public static List<T> Page<T>(List<T> current, List<T> page, Direction direction, int perPage)
        {
            switch (direction)
            {
            case Direction.Previous:
                return page.Count == 0 ? current : page.Concat(current).Take(perPage).ToList();
            case Direction.Next:
                return page.Count == 0 ? current : current.Concat(page).Skip(System.Math.Max(0, current.Count + page.Count - perPage)).ToList();
            default:
                return page.Take(perPage).ToList();
            }
        }

        public static Friends Page(Friends current, Friends page, Direction direction, int perPage)
        {
            return new Friends { Items = Page(current.Items, page.Items, direction, perPage) };
        }
    }
}
