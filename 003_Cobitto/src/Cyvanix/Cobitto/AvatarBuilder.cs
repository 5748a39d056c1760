/*
 * Assembles the first model of a Cbtx document from the part documents listed by its first
 * avatar's first aspect. BuildModel makes sure a model and a camera exist, clears that model and
 * marks the document invalid. It then asks the DocumentLoader for the parts. When they arrive, it
 * copies, joins and merges them into the model and reports through the response callback. If the
 * avatar or aspect list is empty, only the log is written and response is not invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvanix.Cobitto
{
    public static class AvatarBuilder
    {
        public static void BuildModel(this DocumentLoader loader, Cbtx document, System.Text.StringBuilder log, Action<Exception> response)
        {
            // Checks run before any mutation, so a null document leaves nothing changed.
            if (document == null)
            {
                throw new NullReferenceException("document");
            }

            if (document.Models == null)
            {
                document.Models = new List<Model>();
            }
            
            if (document.Models.Count <= 0)
            {
                document.Models.Add(Model.CreateEmpty());
            }

            if (document.Cameras.Count == 0)
            {
                document.Cameras.Add(new Camera());
            }

            // The model is cleared and IsValid set to false before loading starts, so the document
            // stays in this reset state until the callback below has filled the model.
            var model = document.Models[0];
            model.Clear();
            document.IsValid = false;

            if (document.Avatars.Count <= 0)
            {
                log.AppendLine("Avatar list is empty.");
            }
            else if (document.Avatars[0].Aspects.Count <= 0)
            {
                log.AppendLine("Aspect list is empty.");
            }
            else
            {
                var aspect = document.Avatars[0].Aspects[0];
                if (loader == null)
                {
                    UnityEngine.Debug.LogError("loader is null");
                }
                // The callback can run before Load returns, when every part is already cached, or
                // later, when the last fetched part arrives.
                loader.Load(aspect, documents =>
                {
                    try
                    {
                        // Parts without models are skipped. With parts A (no models), B and C, B
                        // is copied into the model and C is joined onto it.
                        var orderedDocuments = documents.Where(item => item.Models != null && item.Models.Count > 0);
                        var firstDocument = orderedDocuments.FirstOrDefault();
                        if (firstDocument != null)
                        {
                            model.Copy(document, firstDocument.Models[0]);
                        }

                        foreach (Cbtx target in orderedDocuments.Skip(1))
                        {
                            model.Join(document, target.Models[0]);
                        }

                        // Images from every part are appended after any images the document
                        // already has; the existing list is not emptied first.
                        document.Images.AddRange(documents.Where(item => item.Images != null).SelectMany(i => i.Images));
                        AspectHelper.ApplyAvatarSettings(document, documents);

                        // Grouping uses the documents' identities, so two parts with one Id are
                        // reported as a conflict.
                        foreach (var group in documents.GroupBy(i => i.Id).Where(g => g.Count() > 1))
                        {
                            log.AppendFormat("An identity {0} is conflicted.", group.Key);
                        }

                        // A null argument signals success; any exception thrown while merging is
                        // passed to response instead of propagating.
                        response(null);
                    }
                    catch (Exception e)
                    {
                        response(e);
                    }
                });
            }
        }

        /// <summary>
        /// Replaces the target's whole avatar list with one avatar holding one aspect. That
        /// aspect's Settings are the settings of each source's first aspect, flattened in source
        /// order.
        /// </summary>
        private static void BuildAvatarSettings(this Cbtx targetDocument, List<Cbtx> sourceDocuments)
        {
            var settingTable = (from c in sourceDocuments
                                from d in c.Avatars.Take(1).Where(i => i != null)
                                from e in d.Aspects.Take(1).Where(i => i != null)
                                where e.Settings != null
                                select e.Settings);
            targetDocument.Avatars = new List<Avatar>
            {
                new Avatar
                {
                    Aspects = new List<AvatarAspect>
                    {
                        new AvatarAspect
                        {
                            Settings = settingTable.SelectMany(i => i).ToList()
                        }
                    }
                }
            };
        }
    }
}
