/*
 * Builds and edits avatar aspect lists made of DocumentLink entries. GetDefaultAspect searches the
 * registry once per keyword pair for the given gender, leaving out "suits" and "obsolete", and
 * keeps the first hit of each search. Change adds a link to a list after removing every entry
 * whose comma-split Semantics Searcher.Intersect matches with the new one, so later links displace
 * earlier overlapping ones. The registry overload of Change layers a caller's aspects plus one new
 * aspect on top of a fresh default set. The Cbtx helpers walk avatars, aspects and settings,
 * skipping nulls along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvanix.Cobitto
{
    public static class AspectHelper
    {
        /// <summary>
        /// Each inner array is one search, and searches are applied in order, so a later match
        /// whose semantics overlap an earlier one replaces it.
        /// </summary>
        static readonly string[][] defaultIncludingKeywords = new[]
        {
            new[] { "default", "body" },
            new[] { "default", "head" },
            new[] { "default", "nose" },
            new[] { "default", "eyes" },
            new[] { "default", "eyebrows" },
            new[] { "default", "tops" },
            new[] { "default", "bottoms" },
            new[] { "default", "shoes" },
            new[] { "default", "hair" },
            new[] { "default", "hair color" },
            new[] { "default", "skin color" },
            new[] { "default", "cheek color" },
            new[] { "default", "lip color" },
            new[] { "default", "hair color" },
            new[] { "default", "eyelash color" },
            new[] { "default", "eyeshadow color" },
            new[] { "default", "lip" },
            new[] { "default", "face" }
        };

        static readonly string[] excludingKeywords = new[]
        {
            "suits",
            "obsolete",
        };

        public static List<DocumentLink> GetDefaultAspect(this DocumentRegistry registry, Gender gender)
        {
			// The capacity is only a hint; the list ends shorter when a search finds nothing or a
			// match displaces an earlier one.
			var result = new List<DocumentLink>(defaultIncludingKeywords.Length);

			Array.ForEach(defaultIncludingKeywords, includingKeywords =>
            {
                var document = Searcher.Matches(registry.Items, gender, includingKeywords, excludingKeywords, true).FirstOrDefault();
                if (document != null)
                {
                    result.Change(document);
                }
            });

			return result;
        }

        public static void Change(this List<DocumentLink> olders, DocumentLink newer)
        {
			// Split on ',' without trimming, so "default, hair" gives "default" and " hair" with
			// its leading space.
			var semantics = newer.Semantics.Split(',');

            olders.RemoveAll(aspect => Searcher.Intersect(aspect.Semantics.Split(','), semantics));

			olders.Add(newer);
        }

        public static void Change(this List<DocumentLink> olders, List<DocumentLink> newers)
        {
            newers.ForEach(link => olders.Change(link));
        }

        public static List<DocumentLink> Change(this DocumentRegistry registry, Gender gender, List<DocumentLink> aspects, DocumentLink newAspect)
        {
            var value = registry.GetDefaultAspect(gender);

            // Copies the caller's list so that adding newAspect does not change aspects itself.
            var x = new List<DocumentLink>(aspects);
            x.Change(newAspect);
           
            // The caller's aspects go on top of the defaults, and newAspect was already applied to
            // the copy, so it overrides any caller entry it overlaps.
            value.Change(x);

            return value;
        }
                
        public static AvatarAspect FirstAspectOrDefault(this Cbtx document)
        {
			var avatars = document.Avatars;
			if (avatars != null)
			{
                var firstAvatar = avatars.FirstOrDefault();
                if (firstAvatar != null)
                {
                    var aspects = firstAvatar.Aspects;
                    if (aspects != null)
                    {
                        return aspects.FirstOrDefault();
                    }
                }
            }
            // Null when the document has no avatars, its first avatar is null, or that avatar has
            // no aspects; an empty aspect list also yields null through FirstOrDefault.
            return null;
        }

        public static void ApplyAvatarSettings(this Cbtx document, List<Cbtx> sourceDocuments)
        {
            // Sources are applied in list order, so settings from later documents are applied
            // after those from earlier ones.
            sourceDocuments.ForEach(item => document.ApplyAvatarSettings(item));
        }

        public static void ApplyAvatarSettings(this Cbtx document, Cbtx sourceDocument)
        {
			var avatars = sourceDocument.Avatars;
			if (avatars != null)
			{
                foreach (var avatar in avatars)
                {
					if (avatar != null)
					{
                        var aspects = avatar.Aspects;
                        if (aspects != null)
                        {
                            foreach (var aspect in aspects)
                            {
                                if (aspect != null)
                                {
                                    var settings = aspect.Settings;
                                    if (settings != null)
                                    {
                                        foreach (var setting in settings)
                                        {
                                            setting.Apply(document, sourceDocument);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


    }
}
