// A stand-in for the item-manager server (a game's server): the HTTP side. It listens on
// 127.0.0.1 at the port given on the command line, reads the query, form and multipart parameters
// the client sends, and answers every request with a Content-Length.
// Usage: dotnet run --project stubs/ItemManagerServer -- <port>

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace ItemManagerServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
            var server = new Server();
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(server, context));
            }
        }

        static void Serve(Server server, HttpListenerContext context)
        {
            Reply reply;
            try
            {
                reply = server.Answer(new Call(context.Request));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                reply = Reply.Xml(Server.ErrorEnvelope(new Fail("E1.00.00.0031", "Internal server error")));
            }
            var response = context.Response;
            try
            {
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception ex)
            {
                // The client may have given up (its timeout aborts the request).
                Console.Error.WriteLine(ex.Message);
            }
        }
    }

    // An error the server answers as <Error Code="…"/> with a Message other than "Success".
    public class Fail : Exception
    {
        public readonly string Code;

        public Fail(string code, string message) : base(message)
        {
            Code = code;
        }
    }

    public class Reply
    {
        public int Status = 200;
        public string ContentType;
        public byte[] Body;

        public static Reply Xml(XElement root, int status = 200)
        {
            return new Reply { Status = status, ContentType = "application/xml; charset=utf-8", Body = Encoding.UTF8.GetBytes(root.ToString(SaveOptions.DisableFormatting)) };
        }

        public static Reply Bytes(byte[] body, string contentType)
        {
            return body == null ? new Reply { Status = 404, ContentType = "text/plain", Body = new byte[0] } : new Reply { ContentType = contentType, Body = body };
        }
    }

    // One request: method, path without leading slashes, parameters from the query string and the
    // body (form or multipart text parts), and the multipart file parts.
    public class Call
    {
        public readonly string Method;
        public readonly string Path;
        public readonly string Base;
        public readonly Dictionary<string, string> Params = new Dictionary<string, string>();
        public readonly Dictionary<string, List<KeyValuePair<string, byte[]>>> Files = new Dictionary<string, List<KeyValuePair<string, byte[]>>>();
        public string[] Args;

        static readonly Regex NamePattern = new Regex("\\bname=\"([^\"]*)\"");
        static readonly Regex FileNamePattern = new Regex("filename=\"([^\"]*)\"");

        public Call(HttpListenerRequest request)
        {
            Method = request.HttpMethod;
            Base = "http://" + request.Headers["Host"] + "/";
            // The raw URL, not request.Url: the client's Ping asks for "//debug/ping.xml".
            var raw = request.RawUrl;
            var q = raw.IndexOf('?');
            Path = (q < 0 ? raw : raw.Substring(0, q)).TrimStart('/');
            if (q >= 0)
            {
                ReadPairs(raw.Substring(q + 1), false);
            }
            if (!request.HasEntityBody)
            {
                return;
            }
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            var contentType = request.ContentType ?? "";
            if (contentType.StartsWith("application/x-www-form-urlencoded"))
            {
                ReadPairs(Encoding.UTF8.GetString(body), true);
            }
            else if (contentType.StartsWith("multipart/form-data"))
            {
                // The client's boundary is unquoted and may hold spaces, slashes and colons: it is
                // everything after "boundary=".
                var boundary = contentType.Substring(contentType.IndexOf("boundary=") + 9);
                ReadMultipart(body, boundary);
            }
        }

        void ReadPairs(string text, bool form)
        {
            foreach (var pair in text.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                var e = pair.IndexOf('=');
                var key = e < 0 ? pair : pair.Substring(0, e);
                var value = e < 0 ? "" : pair.Substring(e + 1);
                if (form)
                {
                    value = value.Replace('+', ' ');
                }
                Params[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
            }
        }

        void ReadMultipart(byte[] body, string boundary)
        {
            // Latin-1 maps each byte to one char, so binary parts survive the string handling.
            var text = Encoding.Latin1.GetString(body);
            var pieces = text.Split("--" + boundary);
            foreach (var piece in pieces.Skip(1))
            {
                if (piece.StartsWith("--"))
                {
                    break;
                }
                var part = piece.StartsWith("\r\n") ? piece.Substring(2) : piece;
                var end = part.IndexOf("\r\n\r\n");
                if (end < 0)
                {
                    continue;
                }
                var headers = part.Substring(0, end);
                var content = part.Substring(end + 4);
                if (content.EndsWith("\r\n"))
                {
                    content = content.Substring(0, content.Length - 2);
                }
                var name = NamePattern.Match(headers).Groups[1].Value;
                var bytes = Encoding.Latin1.GetBytes(content);
                var fileName = FileNamePattern.Match(headers);
                if (fileName.Success)
                {
                    if (!Files.ContainsKey(name))
                    {
                        Files[name] = new List<KeyValuePair<string, byte[]>>();
                    }
                    Files[name].Add(new KeyValuePair<string, byte[]>(fileName.Groups[1].Value, bytes));
                }
                else
                {
                    Params[name] = Encoding.UTF8.GetString(bytes);
                }
            }
        }

        public string this[string key]
        {
            get
            {
                string value;
                return Params.TryGetValue(key, out value) ? value : null;
            }
        }

        public byte[] File(string key)
        {
            List<KeyValuePair<string, byte[]>> list;
            return Files.TryGetValue(key, out list) ? list[0].Value : null;
        }

        // Matches "METHOD path" against a pattern whose segments may be "*" (any segment) or
        // "*.ext" (a segment with that ending); the captured parts go to Args.
        public bool Is(string method, string pattern)
        {
            if (Method != method)
            {
                return false;
            }
            var ps = pattern.Split('/');
            var ss = Path.Split('/');
            if (ps.Length != ss.Length)
            {
                return false;
            }
            var args = new List<string>();
            for (var i = 0; i < ps.Length; i++)
            {
                if (ps[i] == "*")
                {
                    args.Add(ss[i]);
                }
                else if (ps[i].StartsWith("*."))
                {
                    var ending = ps[i].Substring(1);
                    if (!ss[i].EndsWith(ending))
                    {
                        return false;
                    }
                    args.Add(Uri.UnescapeDataString(ss[i].Substring(0, ss[i].Length - ending.Length)));
                }
                else if (ps[i] != ss[i])
                {
                    return false;
                }
            }
            Args = args.ToArray();
            return true;
        }
    }

    // Comma-separated values as the client's Csv class writes and reads them ("" inside quotes).
    public static class Csv
    {
        public static List<string> Decode(string line)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(line))
            {
                return result;
            }
            var text = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (c == '"')
                {
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        text.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                }
                else if (c == ',' && !quoted)
                {
                    result.Add(text.ToString());
                    text.Clear();
                }
                else
                {
                    text.Append(c);
                }
            }
            result.Add(text.ToString());
            return result;
        }

        public static string Encode(IEnumerable<string> items)
        {
            return string.Join(",", items.Select(i => i.IndexOfAny(new[] { '\r', '\n', ',', '"' }) >= 0 ? "\"" + i.Replace("\"", "\"\"") + "\"" : i));
        }
    }
}
