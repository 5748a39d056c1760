using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Reads paged documents: a folder such as "cache/aspect/&lt;id&gt;.cosv" holding index.xml and,
    /// when the document has binary buffers, index.bin. The files are fetched through WWW, since
    /// on Android the streaming assets sit inside the APK.
    /// </summary>
    public static class PagedAssetsHelper
    {
        /// <summary>
        /// The handle of one read started by ReadPagedCbtx.
        /// </summary>
        public class PagedCbtx
        {
        }

        /// <summary>
        /// Starts reading root + path on the behaviour's coroutines; result is called on the main
        /// thread with the document, and not at all when index.xml cannot be read.
        /// </summary>
        public static PagedCbtx ReadPagedCbtx(MonoBehaviour behaviour, string root, string path, Action<Cbtx> result)
        {
            behaviour.StartCoroutine(Read(root, path, result));
            return new PagedCbtx();
        }

        static IEnumerator Read(string root, string path, Action<Cbtx> result)
        {
            var xml = new WWW(root + path + "/index.xml");
            yield return xml;
            if (xml.bytes == null || xml.bytes.Length == 0)
            {
                Debug.LogWarning("Paged document not found: " + root + path);
                yield break;
            }
            var bin = new WWW(root + path + "/index.bin");
            yield return bin;
            Cbtx document;
            using (var stream = new MemoryStream(xml.bytes))
            {
                document = new CbtxReader().Read(stream, PagedStream.NullIfEmpty(bin.bytes), root);
            }
            result(document);
        }
    }
}
