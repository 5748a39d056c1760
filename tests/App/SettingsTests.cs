/*
 * Checks that a settings write is stored locally and posted to a local HTTP server together with a
 * LastUpdated stamp, and that Synchronize keeps whichever side has the newer stamp. KeyValueServer
 * answers every request with a success result built from its Remote pairs and records each POST
 * body. The test sets what the server holds through Remote and reads what the client sent through
 * Posts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Cyvanix.Cobitto.Net;
using Xunit;

namespace Tests.App
{
    [Collection("App")]
    public class SettingsTests
    {
        [Theory]
        [InlineData(1, "from the server")]   // the server's LastUpdated is newer: its values are taken
        [InlineData(-1, "typed here")]       // the local one is newer: the local values stay
        public void SettingsAreStoredMirroredAndSynchronizedByTheNewerLastUpdated(int remoteHoursNewer, string expected)
        {
            using (var server = new KeyValueServer())
            {
                // The client's server address is static, so it must point at this test's server
                // before the first write.
                ItemManagerClient.ServerUri = server.Url;
                Core.Settings.SetString("SearchGroupTag", "typed here");
                Assert.Equal("typed here", Core.Settings.GetString("SearchGroupTag", null));
                // Each write goes to the server, and a LastUpdated stamp after it.
                Assert.True(World.RunUntil(() => server.Posts.Count == 2));
                Assert.Contains("typed here", server.Posts[0]);
                DateTime local = Core.Settings.GetDateTime("LastUpdated");
                Assert.Contains(local.Ticks.ToString(), server.Posts[1]);

                server.Remote["SearchGroupTag"] = "from the server";
                // The stamp goes to the server as a tick count, the same form the client itself
                // posted in Posts[1].
                server.Remote["LastUpdated"] = local.AddHours(remoteHoursNewer).Ticks.ToString();
                bool done = false;
                Core.Settings.Synchronize((result, ex) => done = true);
                Assert.True(World.RunUntil(() => done));
                Assert.Equal(expected, Core.Settings.GetString("SearchGroupTag", null));
                if (remoteHoursNewer < 0)
                {
                    // The local value goes up again, with a new stamp.
                    Assert.True(World.RunUntil(() => server.Posts.Count == 4));
                    Assert.Contains("typed here", server.Posts[2]);
                }
            }
        }

        // Answers the key-value paths of the item-manager protocol: GET gives the Remote pairs,
        // POST is recorded. A chunked answer carries no Content-Length.
        internal sealed class KeyValueServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly string Url;
            public bool Chunked;
            public readonly List<string> Posts = new List<string>();
            public readonly Dictionary<string, string> Remote = new Dictionary<string, string>();

            public KeyValueServer()
            {
                // Binding a TcpListener to port 0 lets the system pick a free port; it is stopped
                // at once so that HttpListener can take the same port.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
                free.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(Serve);
            }

            async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Closing the listener in Dispose makes this wait throw, and that ends the
                        // loop.
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string items = string.Empty;
                    if (context.Request.HttpMethod == "POST")
                    {
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        lock (Posts)
                        {
                            Posts.Add(body);
                        }
                    }
                    else
                    {
                        items = string.Concat(Remote.Select(p => "<Item Key=\"" + p.Key + "\">" + p.Value + "</Item>"));
                    }
                    // The Count attribute covers all Remote pairs, but a POST answer lists no
                    // items. With Remote holding SearchGroupTag set to from the server, a GET
                    // answer reads <Result><Message>Success</Message><Items Count="1"><Item
                    // Key="SearchGroupTag">from the server</Item></Items></Result>.
                    byte[] answer = Encoding.UTF8.GetBytes("<Result><Message>Success</Message><Items Count=\"" + Remote.Count + "\">" + items + "</Items></Result>");
                    // With Chunked the length is left unset and the body goes out in chunks;
                    // otherwise Content-Length is the byte count of the UTF-8 answer.
                    if (Chunked)
                    {
                        context.Response.SendChunked = true;
                    }
                    else
                    {
                        context.Response.ContentLength64 = answer.Length;
                    }
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
