// The start: plays the Unity engine's part for the game scripts and no more. It builds the first
// scene (the persistent scripts and the splash), loads each scene Application.LoadLevel names by
// giving a GameObject the screen script of that name, answers Resources.Load, keeps PlayerPrefs and
// persistent data in a folder of its own, runs the frames and takes typed commands (README "Start").
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

public sealed class Host
{
	const string FirstScene = "Splash";

	// The scripts of the first scene that stay for the whole run (each calls DontDestroyOnLoad).
	static readonly string[] Persistent = { "ResourcesScript", "HeaderScript", "Guide", "Status", "StatisticsLogger" };
	static readonly Assembly Scripts = typeof(SceneScript).Assembly;

	readonly Stopwatch clock = Stopwatch.StartNew();
	double last;
	bool persistentMade;

	/// <summary>Starts at the scene (default the splash) with PlayerPrefs and persistent data in the folder.</summary>
	public Host(string server, string scene, string folder, bool debugBuild)
	{
		Directory.CreateDirectory(folder);
		StandIn.DebugBuild = debugBuild;
		StandIn.PlayerPrefsPath = Path.Combine(folder, "PlayerPrefs.txt");
		StandIn.StreamingAssetsPath = FindStreamingAssets();
		StandIn.LogWriter = TextWriter.Synchronized(new StreamWriter(Path.Combine(folder, "log.txt"), true) { AutoFlush = true });
		StandIn.SceneLoader = LoadScene;
		StandIn.ResourceLoader = LoadResource;
		if (server != null)
		{
			PlayerPrefs.SetString("Server", server);
			PlayerPrefs.Save();
		}
		Application.LoadLevel(scene ?? FirstScene);
		Settle();
	}

	public bool HasQuit
	{
		get { return StandIn.HasQuit; }
	}

	static string FindStreamingAssets()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string path = Path.Combine(dir.FullName, "003_Cobitto", "StreamingAssets");
			if (Directory.Exists(path))
			{
				return path;
			}
		}
		return string.Empty;
	}

	// A scene: the first one also gets the persistent scripts; the splash is a "Logo" and SplashScript,
	// any other scene a GameObject with the screen script of its name (Friends → FriendsScript).
	void LoadScene(string name)
	{
		if (!persistentMade)
		{
			persistentMade = true;
			foreach (string script in Persistent)
			{
				Add(new GameObject(script.Replace("Script", string.Empty)), Scripts.GetType(script));
			}
		}
		if (name == FirstScene)
		{
			new GameObject("Logo").AddComponent<GUITexture>();
			Add(new GameObject(name), typeof(SplashScript));
			return;
		}
		Type screen = Scripts.GetType(name + "Script") ?? Scripts.GetType(name);
		if (screen == null || !typeof(MonoBehaviour).IsAssignableFrom(screen))
		{
			throw new ArgumentException("there is no scene " + name);
		}
		GameObject go = new GameObject(name);
		if (name == "CobittoTest")
		{
			// Its scene: a main camera, and the object that is clicked on its collider and reports in its text.
			new GameObject("Main Camera").AddComponent<Camera>();
			go.AddComponent<Collider>();
			go.AddComponent<GUIText>();
		}
		else if (name == "MilerelImageView")
		{
			// Its scene: the object shows the page's text and image.
			go.AddComponent<GUIText>();
			go.AddComponent<GUITexture>();
		}
		Add(go, screen);
	}

	static Object LoadResource(string path)
	{
		Type type = path == "Resources" ? typeof(ResourcesScript) : path == "Busy" ? typeof(ProgressScript) : path == "Wallpaper" ? typeof(WallpaperScript) : null;
		if (type == null)
		{
			return null;
		}
		GameObject prefab = new GameObject(path);
		Add(prefab, type);
		return prefab;
	}

	// Unity fills a script's serialized fields when it loads a scene: a GUIStyle, GUIContent,
	// AnimationCurve or string left empty in the inspector is an empty one, not null. Of the object
	// references, a Texture2D gets a small blank texture (missing art), a GUIText the object's own,
	// and a GUISkin a plain skin: their scenes give one to the screens that draw nothing without it
	// (Settings) or read its styles (Messages); the others stay null.
	static void Add(GameObject go, Type type)
	{
		Component script = go.AddComponent(type);
		foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			Type t = field.FieldType;
			object empty = t == typeof(string) ? string.Empty
				: t == typeof(GUIStyle) ? new GUIStyle()
				: t == typeof(GUIContent) ? new GUIContent { text = string.Empty }
				: t == typeof(AnimationCurve) ? new AnimationCurve()
				: t == typeof(GUISkin) ? new GUISkin()
				: t == typeof(Texture2D) ? new Texture2D(4, 4)
				: t == typeof(GUIText) ? go.GetComponent<GUIText>()
				: (object)null;
			if (empty != null && field.GetValue(script) == null && !field.IsInitOnly)
			{
				field.SetValue(script, empty);
			}
		}
	}

	/// <summary>One frame, its time the real time since the last one, at most 60 a second.</summary>
	public void Frame()
	{
		double now = clock.Elapsed.TotalSeconds;
		StandIn.RunFrame((float)Math.Min(now - last, 0.1));
		last = now;
		int rest = (int)((now + 1 / 60.0 - clock.Elapsed.TotalSeconds) * 1000);
		if (rest > 0)
		{
			Thread.Sleep(rest);
		}
	}

	public void Run(double seconds)
	{
		double end = clock.Elapsed.TotalSeconds + seconds;
		while (clock.Elapsed.TotalSeconds < end && !HasQuit)
		{
			Frame();
		}
	}

	// After an input the frames run on a little, so the click's queued task and its scene load are done.
	void Settle()
	{
		Run(0.2);
	}

	/// <summary>Runs one typed command and gives what it prints.</summary>
	public string Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 2);
		string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
		try
		{
			switch (words[0])
			{
			case "":
				return string.Empty;
			case "key":
				StandIn.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
				break;
			case "pad":
				Pad(arg);
				break;
			case "click":
				int index;
				if (!int.TryParse(arg, out index))
				{
					DrawnControl control = StandIn.Drawn.FirstOrDefault(c => c.Text == arg && Clickable(c)) ?? StandIn.Drawn.FirstOrDefault(c => c.Name == arg && Clickable(c));
					if (control == null)
					{
						return "nothing to click is labelled " + arg;
					}
					index = control.Index;
				}
				StandIn.Click(index);
				break;
			case "type":
				if (StandIn.Keyboard != null)
				{
					StandIn.SetKeyboardText(arg, true);
				}
				else if (!StandIn.Type(arg))
				{
					return "no keyboard is open and no text field has the focus";
				}
				break;
			case "mouse":
				StandIn.PressButton("Fire1");
				break;
			case "stick":
				Stick(arg);
				break;
			case "send":
				string[] message = arg.Split(new[] { ' ' }, 3);
				GameObject target = GameObject.Find(message[0]);
				if (target == null || message.Length < 2)
				{
					return "send Object Method [argument]: there is no object " + message[0];
				}
				target.SendMessage(message[1], message.Length > 2 ? message[2] : null);
				break;
			case "wait":
				Run(double.Parse(arg, CultureInfo.InvariantCulture));
				return string.Empty;
			case "screen":
				return Screen();
			case "objects":
				return Objects();
			case "scene":
				Application.LoadLevel(arg);
				break;
			case "quit":
				Application.Quit();
				Frame();
				return string.Empty;
			default:
				return "unknown command " + words[0] + " (key, pad, click, type, mouse, stick, send, wait, screen, objects, scene, quit)";
			}
		}
		catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
		{
			return ex.Message;
		}
		Settle();
		return string.Empty;
	}

	static bool Clickable(DrawnControl control)
	{
		return control.Enabled && (control.Kind == "Button" || control.Kind == "Toggle" || control.Kind == "TextArea" || control.Kind == "SelectionGrid");
	}

	static readonly string[] PadNames = { "O", "U", "Y", "A", "L1", "L2", "R1", "R2", "L3", "R3", "DPU", "DPD", "DPL", "DPR", "DPC" };

	// A controller button, named as the screens' guides name it (O, A, L1, DPD, ...), held for one
	// frame; the names are in the order of OuyaSDK.KeyEnum from BUTTON_O.
	void Pad(string name)
	{
		int i = Array.IndexOf(PadNames, name.ToUpperInvariant());
		if (i < 0)
		{
			throw new ArgumentException("no pad button " + name + " (" + string.Join(", ", PadNames) + ")");
		}
		OuyaSDK.KeyEnum button = OuyaSDK.KeyEnum.BUTTON_O + i;
		OuyaStandIn.SetButton(button, true);
		Frame();
		OuyaStandIn.SetButton(button, false);
	}

	// A stick ("left" or "right") held at x, y (each -1 to 1) until it is set again; 0 0 lets it go.
	static void Stick(string arg)
	{
		string[] words = arg.Split(' ');
		string side = words[0].ToLowerInvariant() == "left" ? "L" : words[0].ToLowerInvariant() == "right" ? "R" : null;
		if (side == null || words.Length != 3)
		{
			throw new ArgumentException("stick left|right x y");
		}
		OuyaStandIn.SetAxis(side + "X", float.Parse(words[1], CultureInfo.InvariantCulture));
		OuyaStandIn.SetAxis(side + "Y", float.Parse(words[2], CultureInfo.InvariantCulture));
	}

	/// <summary>The scene and what the last frame drew, one control a line: [index] kind "text" @x,y wxh.</summary>
	static string Screen()
	{
		StringBuilder text = new StringBuilder("scene " + Application.loadedLevelName);
		foreach (DrawnControl c in StandIn.Drawn)
		{
			bool blank = string.IsNullOrEmpty(c.Text) && string.IsNullOrEmpty(c.Name);
			if (blank && (c.Kind == "Label" || c.Kind == "Box" || c.Kind == "Texture"))
			{
				continue;
			}
			text.AppendFormat(CultureInfo.InvariantCulture, "\n[{0}] {1} \"{2}\" @{3:0},{4:0} {5:0}x{6:0}", c.Index, c.Kind, (c.Text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n"), c.Rect.x, c.Rect.y, c.Rect.width, c.Rect.height);
			if (c.Name != null)
			{
				text.Append(" <" + c.Name + ">");
			}
			if (!c.Enabled)
			{
				text.Append(" (disabled)");
			}
		}
		if (StandIn.Keyboard != null)
		{
			text.Append("\nkeyboard open: \"" + StandIn.Keyboard.text + "\"");
		}
		return text.ToString();
	}

	/// <summary>The game objects, their components, mesh sizes, GUIText texts and GUITexture sizes.</summary>
	static string Objects()
	{
		StringBuilder text = new StringBuilder();
		foreach (GameObject go in StandIn.GameObjects)
		{
			text.Append(go.name + (go.activeSelf ? string.Empty : " (inactive)") + ":");
			foreach (Component c in StandIn.ComponentsOf(go))
			{
				text.Append(" " + c.GetType().Name);
				MeshFilter filter = c as MeshFilter;
				SkinnedMeshRenderer skinned = c as SkinnedMeshRenderer;
				Mesh mesh = filter != null ? filter.sharedMesh : skinned != null ? skinned.sharedMesh : null;
				if (mesh != null)
				{
					text.AppendFormat("({0} vertices, {1} triangles)", mesh.vertices.Length, mesh.triangles.Length / 3);
				}
				GUIText label = c as GUIText;
				GUITexture picture = c as GUITexture;
				if (label != null && !string.IsNullOrEmpty(label.text))
				{
					text.Append("(\"" + label.text.Replace("\r", string.Empty).Replace("\n", "\\n") + "\")");
				}
				if (picture != null && picture.texture != null)
				{
					text.AppendFormat("({0}x{1})", picture.texture.width, picture.texture.height);
				}
			}
			text.Append("\n");
		}
		return text.ToString().TrimEnd();
	}

	public static void Main(string[] args)
	{
		// The server stand-in on this machine, unless --server names another.
		string server = "http://127.0.0.1:8080/", scene = null;
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--server")
			{
				server = args[++i];
			}
			else if (args[i] == "--scene")
			{
				scene = args[++i];
			}
		}
		Host host = new Host(server, scene, Path.Combine(AppContext.BaseDirectory, "data"), args.Contains("--debug"));
		BlockingCollection<string> lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				lines.Add(line);
			}
			lines.Add("quit");
		}) { IsBackground = true }.Start();
		while (!host.HasQuit)
		{
			string line;
			if (lines.TryTake(out line))
			{
				string output = host.Execute(line);
				if (output.Length > 0)
				{
					Console.WriteLine(output);
				}
			}
			else
			{
				host.Frame();
			}
		}
		Console.WriteLine("quit");
	}
}
