/*
 * Keeps a Guid-keyed cache of part documents and fetches missing ones through PagedAssetsHelper
 * under the "aspect" type. Load(AvatarAspect) first trims the cache to the ids the aspect lists.
 * It serves cached parts at once and counts the requests still outstanding. Response fires once
 * with the gathered list, either when the last fetch arrives or immediately when nothing had to be
 * fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvanix.Cobitto
{
    public class DocumentLoader
    {
        private readonly UnityEngine.MonoBehaviour behaviour;
        /// <summary>
        /// Keyed by each loaded document's own Id. Clear empties it, and Compact swaps in a new
        /// dictionary.
        /// </summary>
        private Dictionary<Guid, Cbtx> cachedItems = new Dictionary<Guid, Cbtx>();

        public DocumentLoader(UnityEngine.MonoBehaviour behaviour)
        {
            this.behaviour = behaviour;
        }

        public void Clear()
        {
            cachedItems.Clear();
        }

        public void Load(string type, Guid id, Action<Cbtx> result)
        {
            PagedAssetsHelper.ReadPagedCbtx(
                behaviour,
                CobittoLoaderScript.GetStreamingAssetsPath(),
                CobittoLoaderScript.GetPagedPath(type, id),
                result);
        }

        /// <summary>
        /// Keeps only cached entries whose id appears in keepModels, so parts that an aspect no
        /// longer lists are dropped. Links with Guid.Empty are ignored.
        /// </summary>
        private void Compact(List<DocumentLink> keepModels)
        {
            var newItems = new Dictionary<Guid, Cbtx>(keepModels.Count);
            keepModels.ForEach(
                link =>
                    {
                        var id = link.Id;
                        Cbtx document;
                        if (id != Guid.Empty && cachedItems.TryGetValue(id, out document))
                        {
                            newItems[id] = document;
                        }
                    });
            cachedItems = newItems;
        }

        public void Load(AvatarAspect aspect, Action<List<Cbtx>> response)
        {
            var result = new List<Cbtx>();
            int requested = 0;
            int responded = 0;
            if (aspect.Models == null)
            {
                // A null model list yields a null response, not an empty list.
                response(null);
            }
            else
            {
                Compact(aspect.Models);
                // With ids X (cached), Y and Z (uncached), the result starts as [X] and requested
                // reaches 2. Response then fires on the second arrival, with Y and Z in arrival
                // order.
                foreach (Guid id in aspect.Models.Where(c => c.Id != Guid.Empty).Select(c => c.Id))
                {
                    Cbtx cachedDocument;
                    if (cachedItems.TryGetValue(id, out cachedDocument))
                    {
                        result.Add(cachedDocument);
                    }
                    else
                    {
                        ++requested;
                        Load("aspect", id, new Action<Cbtx>(document =>
                                                            {
                                                                // The cache key comes from the returned document's
                                                                // Id, not from the id that was requested.
                                                                cachedItems[document.Id] = document;
                                                                ++responded;
                                                                result.Add(document);
                                                                if (requested == responded)
                                                                {
                                                                    response(result);
                                                                }
                                                            }));
                    }
                }

                if (requested == 0)
                {
                    // to return synchronously if all documents are cached.
                    response(result);
                }
            }
        }
    }
}
