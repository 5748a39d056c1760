using System.IO;
using UnityEngine;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// One file of a paged document, read whole through WWW so that file:// and jar:file:// URIs
    /// both work; the caller waits until it has arrived.
    /// </summary>
    public class PagedStream : MemoryStream
    {
        public PagedStream(string path)
            : base(ReadAllBytes(path) ?? throw new FileNotFoundException("Paged file not found.", path), false)
        {
        }

        /// <summary>
        /// Returns the file's bytes, or null when there is no such file (index.bin is optional).
        /// </summary>
        public static byte[] ReadAllBytes(string path)
        {
            var www = new WWW(path);
            while (!www.isDone)
            {
            }
            return NullIfEmpty(www.bytes);
        }

        internal static byte[] NullIfEmpty(byte[] bytes)
        {
            return bytes == null || bytes.Length == 0 ? null : bytes;
        }
    }
}
