// The item-manager client's transport: answers of unknown length, and requests that get no answer
// at all. ServerUri is static, so these run in the App collection with the other tests that set it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using Tests.App;
using Xunit;

namespace Tests.Library;

[Collection("App")]
public class ClientTests
{
    [Fact]
    public void ChunkedAnswersAreReadWhole()
    {
        // Chunked makes the test server answer without a content length.
        using (var server = new SettingsTests.KeyValueServer { Chunked = true })
        {
            server.Remote["k"] = "v";
            using (var stream = ItemManagerClient.ToMemoryStream(WebRequest.Create(server.Url)))
            {
                Assert.Contains("<Item Key=\"k\">v</Item>", new StreamReader(stream).ReadToEnd());
            }
            // Points the static client address at this server before GetKeyValues sends its
            // request.
            ItemManagerClient.ServerUri = server.Url;
            var (result, error) = Wait<Dictionary<string, string>>(r => new ItemManagerClient().GetKeyValues(null, r));
            Assert.Null(error);
            Assert.Equal("v", result.Content["k"]);
        }
    }

    [Fact]
    public void ARequestThatGetsNoAnswerReportsItsError()
    {
        // Port 0 lets the OS pick a free port. Stopping the listener leaves nothing on that port,
        // so requests to it get no answer.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        ItemManagerClient.ServerUri = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();

        // The direct call throws, while the client methods below pass the WebException to their
        // callback instead.
        Assert.Throws<WebException>(() => ItemManagerClient.ToMemoryStream(WebRequest.Create(ItemManagerClient.ServerUri)));
        var client = new ItemManagerClient();
        Assert.IsType<WebException>(Wait<bool>(r => client.SignOut(r)).Failure);
        Assert.IsType<WebException>(Wait<bool>(r => client.IsAccountAvailable(new Account { Name = "nobody" }, r)).Failure);
    }

    /// <summary>
    /// Turns a callback call into a blocking one. It waits up to ten seconds for the callback and
    /// returns whatever answer and exception it received.
    /// </summary>
    static (Result<T> Answer, Exception Failure) Wait<T>(Action<React<T>> call)
    {
        Result<T> result = null;
        Exception error = null;
        using (var done = new ManualResetEventSlim())
        {
            call((r, ex) => { result = r; error = ex; done.Set(); });
            Assert.True(done.Wait(10000), "no answer");
        }
        return (result, error);
    }
}
