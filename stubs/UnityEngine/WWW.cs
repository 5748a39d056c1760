// A stand-in for the Unity engine: WWW over real HTTP (HttpClient; a WWWForm is posted as a form, or
// as multipart when it holds binary data) and file:// URLs (read at once); a failed download gives
// no bytes. A coroutine that yields a WWW resumes when it is done; bytes waits for the download.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<Binary> files = new List<Binary>();

        internal sealed class Binary
        {
            internal string fieldName;
            internal byte[] contents;
            internal string fileName;
            internal string mimeType;
        }

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            files.Add(new Binary { fieldName = fieldName, contents = contents, fileName = fileName, mimeType = mimeType });
        }

        internal HttpContent ToContent()
        {
            if (files.Count == 0)
            {
                return new FormUrlEncodedContent(fields);
            }
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> field in fields)
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
            foreach (Binary file in files)
            {
                ByteArrayContent part = new ByteArrayContent(file.contents);
                part.Headers.ContentType = new MediaTypeHeaderValue(file.mimeType ?? "application/octet-stream");
                content.Add(part, file.fieldName, file.fileName);
            }
            return content;
        }
    }

    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        private readonly Task download;
        private byte[] data = new byte[0];

        public WWW(string url)
            : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    data = File.ReadAllBytes(Uri.UnescapeDataString(url.Substring("file://".Length)));
                }
                catch (IOException)
                {
                }
                return;
            }
            download = Task.Run(() => Fetch(url, form));
        }

        async Task Fetch(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage response = form == null
                    ? await client.GetAsync(url).ConfigureAwait(false)
                    : await client.PostAsync(url, form.ToContent()).ConfigureAwait(false);
                data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        public bool isDone
        {
            get { return download == null || download.IsCompleted; }
        }

        public byte[] bytes
        {
            get
            {
                if (download != null)
                {
                    download.Wait();
                }
                return data;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            tex.LoadImage(bytes);
        }

        /// <summary>
        /// Unity's Dispose stops a download that is still running, but here it does nothing and the
        /// task runs on.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
