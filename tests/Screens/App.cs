// The harness of the screen tests. App starts the program as the host does (host/Program.cs: first
// scene, scene loading, Resources answers, typed commands), pointed at one server stand-in started
// in this process on a free 127.0.0.1 port. Every App loads the host, the game and the stand-in
// engine into a load context of its own, so each test starts from nothing as a new user would
// (the engine and Core keep their state in statics) and tests may run side by side. The contexts
// are not unloaded: a program's network callbacks and timeouts run on after its test ends, and
// unloading under them broke reflection in the other tests' contexts.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

namespace Tests.Screens
{
    public sealed class App : IDisposable
    {
        static readonly Lazy<string> server = new Lazy<string>(StartServer);
        static int names;

        readonly Context context = new Context();
        readonly string folder = Path.Combine(Path.GetTempPath(), "cobitto-screens", Guid.NewGuid().ToString("N"));
        readonly object host;
        readonly MethodInfo execute;

        /// <summary>The server stand-in's address (it ends with "/").</summary>
        public static string Server
        {
            get { return server.Value; }
        }

        /// <summary>
        /// Starts the program at the scene (default: the splash scene), with no PlayerPrefs but
        /// "Server"; a debug build shows the development-only screens and items.
        /// </summary>
        public App(string scene = null, bool debugBuild = false)
        {
            Type type = context.LoadFromAssemblyName(new AssemblyName("host")).GetType("Host");
            host = Activator.CreateInstance(type, Server, scene, folder, debugBuild);
            execute = type.GetMethod("Execute");
        }

        /// <summary>Runs a host command (key, pad, click N or click a label, type, wait, screen, objects, scene, quit) and gives what it printed.</summary>
        public string Do(string command)
        {
            return (string)execute.Invoke(host, new object[] { command });
        }

        /// <summary>Runs the commands one after another; fails on the first that prints a complaint.</summary>
        public void Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                string output = Do(command);
                Assert.True(output.Length == 0, command + ": " + output);
            }
        }

        /// <summary>The scene and what the last frame drew (host command "screen").</summary>
        public string Screen
        {
            get { return Do("screen"); }
        }

        public string Scene
        {
            get { return Screen.Split('\n')[0].Substring("scene ".Length); }
        }

        public bool HasQuit
        {
            get { return (bool)host.GetType().GetProperty("HasQuit").GetValue(host); }
        }

        /// <summary>Runs frames until the screen shows the text (true) or the seconds are over (false).</summary>
        public bool WaitFor(string text, double seconds = 10)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); ; Do("wait 0.1"))
            {
                if (Screen.Contains(text))
                {
                    return true;
                }
                if (DateTime.Now > end || HasQuit)
                {
                    return false;
                }
            }
        }

        /// <summary>Runs frames until the condition holds; fails with the text after 10 seconds.</summary>
        public void Until(Func<bool> condition, string what)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); !condition(); Do("wait 0.1"))
            {
                Assert.True(DateTime.Now < end, what);
            }
        }

        /// <summary>Runs frames until the scene is loaded and drawn; fails after the seconds.</summary>
        public void WaitForScene(string name, double seconds = 10)
        {
            Assert.True(WaitFor("scene " + name + "\n", seconds) || Scene == name, "still at " + Scene + "\n" + Screen);
            Do("wait 0.1");
        }

        /// <summary>Clicks the control with that label; fails when none is drawn and enabled.</summary>
        public void Click(string label)
        {
            string output = Do("click " + label);
            Assert.True(output.Length == 0, output + "\n" + Screen);
        }

        /// <summary>Whether a control with that label is drawn and enabled.</summary>
        public bool Enabled(string label)
        {
            return Screen.Split('\n').Any(l => l.Contains("] Button \"" + label + "\"") && !l.EndsWith("(disabled)"));
        }

        /// <summary>
        /// Opens the text field under the label (the first control drawn after it), once it is
        /// enabled (a screen that signs in on entry disables it meanwhile), and types the text.
        /// </summary>
        public void Fill(string label, string text)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); ; Do("wait 0.1"))
            {
                string[] lines = Screen.Split('\n');
                int at = Array.FindIndex(lines, l => l.Contains(" \"" + label + "\""));
                if (at > 0 && at + 1 < lines.Length && !lines[at + 1].EndsWith("(disabled)"))
                {
                    Do("click " + lines[at + 1].Substring(1, lines[at + 1].IndexOf(']') - 1), "type " + text);
                    return;
                }
                Assert.True(DateTime.Now < end, "no field " + label + "\n" + string.Join("\n", lines));
            }
        }

        /// <summary>What the program has logged so far (the host's log.txt).</summary>
        public string Log
        {
            get
            {
                using (FileStream file = new FileStream(Path.Combine(folder, "log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(file))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>A PlayerPrefs string of the program.</summary>
        public string Pref(string key)
        {
            Type prefs = context.LoadFromAssemblyName(new AssemblyName("UnityEngine")).GetType("UnityEngine.PlayerPrefs");
            return (string)prefs.GetMethod("GetString", new[] { typeof(string) }).Invoke(null, new object[] { key });
        }

        /// <summary>
        /// Runs a static method of this test assembly inside the program's load context, where the
        /// names it uses (Core, PlayerPrefs, ...) are the running program's.
        /// </summary>
        public object Inside(Type type, string method, params object[] args)
        {
            Assembly tests = context.LoadFromAssemblyName(type.Assembly.GetName());
            return tests.GetType(type.FullName).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
        }

        /// <summary>An account name no one has yet (the server stand-in lives as long as the test run).</summary>
        public static string NewName()
        {
            return "user" + Interlocked.Increment(ref names);
        }

        /// <summary>
        /// Signs up through the app (Create Account screen) with e-mail name@example.com and the
        /// password, and comes back to Top signed in (the new user's Profile is left).
        /// </summary>
        public void SignUp(string name, string password)
        {
            Do("scene CreateAccount");
            WaitForScene("CreateAccount");
            Fill("Username (4-16 characters)", name);
            Fill("Email Address", name + "@example.com");
            Fill("Password (8-16 characters)", password);
            Assert.True(WaitFor("Available."), Screen);
            Click("OK");
            WaitForScene("Profile");
            Do("scene Top");
            WaitForScene("Top");
        }

        public void Dispose()
        {
            if (!HasQuit)
            {
                Do("quit");
            }
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        static string StartServer()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            new Thread(() => ItemManagerServer.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
            for (int i = 0; ; i++)
            {
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                    }
                    return "http://127.0.0.1:" + port + "/";
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        // The program's own copies of the assemblies beside the tests (host, game, library, stand-ins);
        // the framework and xunit are shared.
        sealed class Context : AssemblyLoadContext
        {
            static readonly string[] Shared = { "xunit", "Microsoft.", "testhost" };

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                if (!File.Exists(path) || Shared.Any(s => name.Name.StartsWith(s)))
                {
                    return null;
                }
                return LoadFromAssemblyPath(path);
            }
        }
    }
}
