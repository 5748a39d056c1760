/*
 * Filters document links by comma-separated keywords and, optionally, by gender, returning a new
 * list that is sorted by the links' own ordering when asked. A link passes when it has keywords,
 * holds every including keyword and holds none of the excluding ones.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Cyvanix.Cobitto
{
	public static class Searcher
	{
		#region Matches

		public static List<DocumentLink>	Matches(this List<DocumentLink> items, Gender gender, string[] includingKeywords, string[] excludingKeywords, bool sort = true)
		{
			// The inner call skips sorting, so the list is sorted once, after the gender filter.
			var matches	= new List<DocumentLink>(Matches(items, includingKeywords, excludingKeywords, false).Where(item =>
			{
				switch(gender)
				{
				// Male and Female also accept Both, Both accepts every link, and any other value
				// rejects every link.
				default:
					return	false;
				case Gender.Male:
					return	item.Gender == Gender.Male || item.Gender == Gender.Both;
				case Gender.Female:
					return	item.Gender == Gender.Female || item.Gender == Gender.Both;
				case Gender.Both:
					return	true;
				}
			}));

			if(sort)
			{
				matches.Sort();
			}
			return	matches;
		}

		public static List<DocumentLink>	Matches(this List<DocumentLink> items, string[] includingKeywords, string[] excludingKeywords, bool sort = true)
		{
			var matches = new List<DocumentLink>(items.Count);
			foreach(var item in items)
			{
				if(item.Keywords == null)
				{
					continue;
				}

				// The pieces keep any surrounding spaces, so matching is exact per piece, and a
				// space after a comma becomes part of the keyword.
				var keywords	= item.Keywords.Split(new []{','});
				if(keywords.Contains(includingKeywords) == false || keywords.Intersect(excludingKeywords) == true)
				{
					continue;
				}
				matches.Add(item);
			}

			if(sort)
			{
				matches.Sort();
			}
			return	matches;
		}

		#endregion
		#region Utility

		public static bool	Contains(this string[] a, string[] b)
		{
			// Null including keywords accept every link, and so does an empty array.
			if(b == null)
			{
				return	true;
			}
			foreach(var item in b)
			{
				if(a.Contains(item) == false)
				{
					return	false;
				}
			}
			return	true;
		}

		public static bool	Intersect(this string[] a, string[] b)
		{
			// Null excluding keywords exclude nothing.
			if(b == null)
			{
				return	false;
			}
			foreach(var item in b)
			{
				if(a.Contains(item) == true)
				{
					return	true;
				}
			}
			return	false;
		}

		#endregion
	}
}
