/*
 * A static hub for a Unity IMGUI client that lays out every screen on a 1920x1080 virtual canvas,
 * keeps account, avatar and preference values in PlayerPrefs, signs in through ItemManagerClient
 * and turns server results into dialogs. Network callbacks reach the UI through EnqueueTask, so
 * dialog state, the busy counter and scene changes are applied later, when ProcessTasks drains the
 * queue. Scene navigation keeps a stack of level names through PushLevel and PopLevel. Button
 * helpers merge mouse, keyboard and gamepad input into InputDeviceType flags. A single dialog at a
 * time lives in static fields, and OnDialogGUI draws it over the screen and disables the GUI
 * beneath it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using UnityEngine;
using Group = Cyvanix.Cobitto.Net.Group;
using KeyValuePair_string_string=System.Collections.Generic.KeyValuePair<string,string>;

/// <summary>
/// All state is static and shared by every scene. EnterGUI and LeaveGUI must be called as a pair,
/// and the dialog and busy fields change only inside queued tasks.
/// </summary>
public static class Core
{
	/// <summary>
	/// Virtual canvas width in layout units. GetX, GetRect and the GUI matrix scale from this size
	/// to the real screen.
	/// </summary>
	public const float Width = 1920f;
	public const float Height = 1080f;
	/// <summary>
	/// 1920 / 1080, about 1.778.
	/// </summary>
	public const float AspectRatio = Width / Height;
	/// <summary>
	/// Besides limiting names, this value also sets the skin font size in InitializeGUISettings and
	/// the maximum length of the account-name and password fields.
	/// </summary>
	public const int FrenbeeNameMaximumLength = 16;
	public const int UserAboutMaximumLength = 150;
	public const int GroupNameMaximumLength = 32;
	public const int GroupAboutMaximumLength = 150;
	public const int GroupTagMaximumLength = 32;
	public const int FriendRequestTextMaximumLength = 150;
	public const float ListArrowWidth = 64f;
	public const float ListArrowHeight = 64f;
	public const float BodyHeight = 730f;

	/// <summary>
	/// When false, GetThumbnail assigns placeholder tags instead of queueing profile image
	/// downloads.
	/// </summary>
	public static bool AvatarEnabled = false;
	public static bool NotificationEnabled = false;
	static Group group = new Group();
	public static int Money = 0;
	public static MemberStatus TargetMemberStatus = MemberStatus.Joined;
	/// <summary>
	/// Seeded with one user holding one empty avatar, so the Aspects setter can reach
	/// users[0].Avatars[0].Aspects[0] before GetUsers replaces the list with the server copy.
	/// </summary>
	static List<User> users = new List<User>{ new User { Avatars = new List<Avatar>{ CreateEmptyAvatar() } } };
	public static readonly ItemManagerClient Client = new ItemManagerClient();
	static readonly Account account = new Account();
	/// <summary>
	/// The pattern has no anchors, so the callers use IsCompleteMatch. One letter followed by 3 to
	/// 15 letters, digits or underscores gives 4 to 16 characters in total.
	/// </summary>
	public static readonly Regex AccountNamePattern = new Regex(@"[a-z][0-9a-z_]{3,15}", RegexOptions.IgnoreCase);
	public static readonly Regex EmailPattern = new Regex(@"[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+(?:[a-z]{2}|com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)\b", RegexOptions.IgnoreCase);
	/// <summary>
	/// Printable ASCII from space through tilde, 8 to 16 characters, checked as a whole-string
	/// match by IsValidPassword.
	/// </summary>
	public static readonly Regex PasswordPattern = new Regex(@"[\u0020-\u007e]{8,16}", RegexOptions.IgnoreCase);
	/// <summary>
	/// Cached ResourcesScript, filled lazily by the ResourcesScript property and by GetStyle.
	/// </summary>
	static ResourcesScript script;
	public static Group Group{
		get { return group; }
		set { group = value; }
	}
	static string[] fontNames = new string[]{ "Arial" };
	/// <summary>
	/// Fixed buffer of button hints for the current frame. Hints past the 32nd are dropped by
	/// AddGuide.
	/// </summary>
	static Guide[] guides = new Guide[32];
	static int guideCount = 0;

	/// <summary>
	/// Scales a rectangle from virtual to screen pixels. On a 1280x720 screen, GetRect(960, 540,
	/// 192, 108) gives (640, 360, 128, 72).
	/// </summary>
	public static Rect GetRect(float x, float y, float width, float height)
	{
		return new Rect(GetX(x), GetY(y), GetX(width), GetY(height));
	}

	public static Vector2 Get(Vector2 point)
	{
		return new Vector2(GetX(point.x), GetY(point.y));
	}

	/// <summary>
	/// Proportional scaling: with Screen.width 1280, x = 1920 maps to 1280 and x = 96 maps to 64.
	/// </summary>
	public static float GetX(float x)
	{
		return x * Screen.width / Width;
	}

	public static float GetY(float y)
	{
		return y * Screen.height / Height;
	}

	/// <summary>
	/// Stored as the enum name. A missing key reads as an empty string, Enum.Parse throws, and the
	/// catch returns Gender.None, as it does for any unparsable text.
	/// </summary>
	public static Gender Gender{
		get{
			try{
				return (Gender) Enum.Parse (typeof(Gender), PlayerPrefs.GetString ("Gender"));
			}catch{
				return Gender.None;
			}
		}
		set{
			PlayerPrefs.SetString ("Gender", value.ToString ());
		}
	}

	/// <summary>
	/// Builds an avatar whose single aspect is marked "Current", has no models and takes the gender
	/// stored at the time of the call.
	/// </summary>
	static Avatar CreateEmptyAvatar()
	{
		return new Avatar
		{
			Gender = Gender,
			LastUpdated = DateTime.UtcNow, 
			Aspects = new List<AvatarAspect>
			{
				new AvatarAspect
				{
					Gender = Gender,
					Models = new List<DocumentLink>(), 
					Semantic = "Current"
				}
			}
		};
	}

	/// <summary>
	/// Persists gender and aspect id first, then the sorted model list, so the three PlayerPrefs
	/// keys describe the same aspect.
	/// </summary>
	public static void SetDownloadedAspects(AvatarAspect value)
	{
		Gender = value.Gender;
		AspectId = value.Id;
		SetDownloadedAspects(value.Models);
	}

	/// <summary>
	/// Sorts the caller's list in place before writing it as XML under "Aspects". A null list skips
	/// both the sort and the serialization.
	/// </summary>
	public static void SetDownloadedAspects(List<DocumentLink> value)
	{
		if(value != null)
		{
			value.Sort();
		}
		string text = value == null ? null : new DocumentRegistry{ Items = value }.ToXmlString();
		Debug.Log(string.Format("SetDownloadedAspects: {0}", text));
		PlayerPrefs.SetString("Aspects", text);
	}

	/// <summary>
	/// The default of null tells a missing key apart from a stored value. A missing key or text
	/// that is not a valid GUID both yield Guid.Empty.
	/// </summary>
	public static Guid AspectId
	{
		get{
			string value = PlayerPrefs.GetString ("AspectId", null);
			if(value == null)
			{
				return Guid.Empty;
			}
			try{
				return new Guid(value);
			}catch{
				return Guid.Empty;
			}
		}
		set{
			PlayerPrefs.SetString ("AspectId", value.ToString ());
		}
	}

	[System.Obsolete]
	public static Action<Member, GetListHandler<bool, Member, MemberStatus>> ActionToMember;
	public static bool AddGroupMembersEnabled = false;
	public static string MembersHeader = string.Empty;

	/// <summary>
	/// Reads the XML written by SetDownloadedAspects. Any failure to read or parse it gives null
	/// rather than an exception.
	/// </summary>
	public static List<DocumentLink> Aspects{
		get{
			try{
				string text = PlayerPrefs.GetString ("Aspects");
				return DocumentRegistryReader.Read (text).Items;
			}catch{
				return null;
			}
		}
		// Always saves locally. It uploads only when the value is non-null and the client is
		// signed in, writing the models, gender and id into the first aspect of the first avatar
		// of the first cached user and sending the whole users list.
		set{
			SetDownloadedAspects(value);
			if(value != null && Client.IsSignedIn){
				Avatar a = users[0].Avatars[0];
				a.LastUpdated = DateTime.UtcNow;
				AvatarAspect r = a.Aspects[0];
				r.Models = value;
				r.Gender = Gender;
				r.Id = AspectId;
				// The upload callback only logs success. Failures are logged by TestResult and
				// produce no dialog.
				Client.SetUsers (users, null, 
				                 delegate(Result<bool> react, Exception ex) {
					if(TestResult (react, ex))
						Log ("Aspects uploaded sucessfully.");
				});
			}
		}
	}
	
    /// <summary>
    /// Returns true only when the match starts at index 0 and covers the whole string. For
    /// AccountNamePattern, "ab_cdef!" matches "ab_cdef" with length 7, which is not 8, so the
    /// result is false.
    /// </summary>
    public static bool IsCompleteMatch(Regex pattern, string value)
	{
		if(value == null) return false;
		Match match = pattern.Match(value, 0);
		if(match == null) return false;
		return match.Index == 0 && match.Length == value.Length;
	}

	/// <summary>
	/// "abc" fails because the pattern needs at least four characters.
	/// </summary>
	public static bool IsValidAccountName(string accountName)
	{
		return !string.IsNullOrEmpty(accountName) && IsCompleteMatch(AccountNamePattern, accountName);
	}
	
	public static bool IsValidEmailAddress(string email)
	{
		return !string.IsNullOrEmpty(email) && IsCompleteMatch(EmailPattern, email);
	}
	
	/// <summary>
	/// Accepts input that is valid either as an account name or as an email address, as used by
	/// sign-in forms that take both.
	/// </summary>
	public static bool IsValidAccountNameOrEmailAddress(string value)
	{
		return IsValidAccountName(value) || IsValidEmailAddress(value);
	}
	
	public static bool IsValidPassword(string password)
	{
		return !string.IsNullOrEmpty(password) && IsCompleteMatch(PasswordPattern, password);
	}

	/// <summary>
	/// Compares against the cached account name, which LoadAccount and SaveAccount keep current.
	/// </summary>
	public static bool IsMine(Message message)
	{
		return message.AccountName == AccountName;
	}

	public static string AccountName
	{
		get{
			return account.Name;
		}
	}

	public static string SafeFrenbeeName
	{
		get{
			return FrenbeeName;
		}
	}

	/// <summary>
	/// Reloads the stored credentials into the cached account on every read. LoadAccount sets Email
	/// to empty, so the result depends on the stored name and password.
	/// </summary>
	public static bool HasAccount
	{
		get{
			LoadAccount(account);
			return !string.IsNullOrEmpty(account.Name) || !string.IsNullOrEmpty(account.Email) || !string.IsNullOrEmpty(account.Password);
		}
	}

	/// <summary>
	/// Reads the "Email" key, which SaveAccount writes.
	/// </summary>
	public static string Email
	{
		get{
			return PlayerPrefs.GetString("Email", string.Empty);
		}
	}

	/// <summary>
	/// Copies the stored name and password into both the given account and Core's cached account.
	/// Email is set empty in both.
	/// </summary>
	public static void LoadAccount(Account account)
	{
		account.Name = PlayerPrefs.GetString("Account", string.Empty);
		account.Email = string.Empty;
		account.Password = PlayerPrefs.GetString("Password", string.Empty);
		Core.account.Name = account.Name;
		Core.account.Email = account.Email;
		Core.account.Password = account.Password;
	}

	public static void LoadAccount1(Account account)
	{
		LoadAccount(account);
	}

	public static void LoadAccount2(Account account)
	{
		LoadAccount(account);
	}

	/// <summary>
	/// A name that passes the account-name rules stays a name. Anything else, such as text
	/// containing '@', is moved into Email with Name cleared, so the server receives exactly one
	/// identifier.
	/// </summary>
	public static Account ConvertAccount(Account account)
	{
		if(IsValidAccountName(account.Name))
		{
			return new Account{ Name = account.Name, Email = string.Empty, Password = account.Password };
		}
		else
		{
			return new Account{ Name = string.Empty, Email = account.Name, Password = account.Password };
		}
	}

	/// <summary>
	/// Writes the three keys and flushes them with PlayerPrefs.Save before updating the cached
	/// account, so a restart sees the same credentials.
	/// </summary>
	public static void SaveAccount(Account account)
	{
		PlayerPrefs.SetString("Account", account.Name);
		PlayerPrefs.SetString("Email", account.Email);
		PlayerPrefs.SetString("Password", account.Password);
		PlayerPrefs.Save();
		Core.account.Name = account.Name;
		Core.account.Email = account.Email;
		Core.account.Password = account.Password;
	}

	/// <summary>
	/// Defaults to 60 when nothing is stored. The setter flushes immediately.
	/// </summary>
	public static int TargetFramerate
	{
		get{
			return PlayerPrefs.GetInt("TargetFramerate", 60);
		}
		set{
			PlayerPrefs.SetInt("TargetFramerate", value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Wipes every preference except "Server", which is read first and written back after
	/// DeleteAll. It then resets FrenbeeName, which writes "Name" again as an empty value, and
	/// Money.
	/// </summary>
	public static void Clear()
	{
		string server = PlayerPrefs.GetString("Server", "https://improd.cyvanix.com/");
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("Server", server);
		PlayerPrefs.Save();
		FrenbeeName = string.Empty;
		Money = 0;
	}

	/// <summary>
	/// Signs in with the stored credentials and without error dialogs, since showError is false.
	/// </summary>
	public static bool SignIn(React<bool> react)
	{
		Account account = new Account();
		LoadAccount(account);
		return SignIn(account, false, react);
	}

	/// <summary>
	/// Shows the busy indicator for the whole attempt. On success it waits for Settings.Synchronize
	/// before calling react, and on failure it calls react straight away. Returns true only when
	/// the client was already signed in.
	/// </summary>
	public static bool SignIn(Account account, bool showError, React<bool> react)
	{
		EnterBusy();
		return SignInInternal(account, (react2, ex2) =>{
			// showError picks Test, which shows dialogs and handles auth errors, or TestResult,
			// which only logs.
			if(showError ? Test(react2, ex2) : TestResult(react2, ex2)){
				Settings.Synchronize((react3, ex3)=>{
					react(react2, ex3);
					LeaveBusy();
				});
			}else{
				// The finally makes sure LeaveBusy runs even if the caller's react throws, so
				// busyLevel does not stay raised.
				try{
					react(react2, ex2);
				}finally{
					LeaveBusy();
				}
			}
		});
	}
	
	/// <summary>
	/// Applies server settings and credentials before every real request. The Sign callback does
	/// its work in enqueued tasks, so FrenbeeName, SaveAccount and react run during ProcessTasks
	/// instead of on the network callback's thread.
	/// </summary>
	static bool SignInInternal(Account account, React<bool> react)
	{
		if(!Client.IsSignedIn)
		{
			InitializeServerSettings();
			Client.SetAccount(account);
			Debug.Log(string.Format("Try to Sign-in: username = {0}, email = {1}", account.Name, account.Email));
			Client.Sign(SignAction.SignIn, (react2, ex2) =>{
				if(TestResult(react2, ex2)){
					EnqueueTask(()=>{
						FrenbeeName = Client.User.DisplayName;
						// Saves the account name and email returned by the server together with
						// the locally entered password, so later automatic sign-ins use the
						// server's spelling.
						SaveAccount(new Account{ Name = Client.User.AccountName, Email = Client.User.Profile.Account.Email, Password = account.Password });
						react(react2, ex2);
	                });
				}else{
					EnqueueTask(()=>{
						react(react2, ex2);
					});
				}
			});
			return false;
		}
		else
		{
			// Already signed in: reports success synchronously without contacting the server.
			react(new Result<bool>{ Content = true }, null);
			return true;
		}
	}
	
	public static void InitializeGUISettings()
	{
		// The font size is taken from the name length constant, giving 16 for every listed skin
		// style.
		int fontSize = FrenbeeNameMaximumLength;
		GUI.skin.label.fontSize = fontSize;
		GUI.skin.box.fontSize = fontSize;
		GUI.skin.textArea.fontSize = fontSize;
		GUI.skin.textField.fontSize = fontSize;
		GUI.skin.toggle.fontSize = fontSize;
		GUI.skin.button.fontSize = fontSize;
	}
	
	/// <summary>
	/// Searches the scene first. If no instance exists, it takes the component from the "Resources"
	/// prefab asset without instantiating it. The result is cached in script.
	/// </summary>
	public static ResourcesScript ResourcesScript
	{
		get
		{
			if(script == null)
			{
				script = (ResourcesScript)UnityEngine.Object.FindObjectOfType(typeof(ResourcesScript));
			}
			if(script == null)
			{
				GameObject prefab = (GameObject)Resources.Load("Resources");
				script = prefab.GetComponent<ResourcesScript>();
				if(script == null) Log("ResourcesScript instance/resource not found.");
			}
			return script;
		}
	}
	
	/// <summary>
	/// Unlike the ResourcesScript property, this lookup has no prefab fallback. A null result makes
	/// DrawButton skip the hint.
	/// </summary>
	private static GUIStyle GetStyle(Buttons buttons)
	{
		if(script == null)
		{
			script = (ResourcesScript)UnityEngine.Object.FindObjectOfType(typeof(ResourcesScript));
		}
		if(script == null)
		{
			Log("ResourcesScript instance not found.");
			return null;
		}
		switch(buttons)
		{
		case Buttons.O: return script.O;
		case Buttons.U: return script.U;
		case Buttons.Y: return script.Y;
		case Buttons.A: return script.A;
		case Buttons.L1: return script.L1;
		case Buttons.L2: return script.L2;
		case Buttons.L3: return script.L3;
		case Buttons.R1: return script.R1;
		case Buttons.R2: return script.R2;
		case Buttons.R3: return script.R3;
		case Buttons.DPU: return script.DPU;
		case Buttons.DPD: return script.DPD;
		case Buttons.DPL: return script.DPL;
		case Buttons.DPR: return script.DPR;
		default: return null;
		}
	}
	
	/// <summary>
	/// Queues a pulsing button hint only during Repaint and only while the GUI is enabled. The
	/// point is scaled by 1080 / Screen.height before conversion, so on a 720-pixel screen (100,
	/// 200) becomes (150, 300) first.
	/// </summary>
	public static void DrawButton(Buttons button, float x, float y)
	{
		if(!GUI.enabled) return;
		if(Event.current.type != EventType.Repaint) return;
		GUIStyle style = GetStyle(button);
		if(style != null)
		{
			// Guides are drawn later by OnGuideGUI, so hints appear above the controls drawn
			// during this frame.
			AddGuide(new Guide{ Style = style, Position = GUIUtility.GUIToScreenPoint(new Vector2(x, y) * (Height / Screen.height)) });
		}
	}

	/// <summary>
	/// Silently ignores hints beyond the capacity of guides.
	/// </summary>
	static void AddGuide(Guide guide)
	{
		if(guideCount < guides.Length)
		{
			guides[guideCount++] = guide;
		}
	}

	/// <summary>
	/// Draws every queued hint and empties the buffer. Without this call each frame, the buffer
	/// fills to 32 and later hints are dropped.
	/// </summary>
	public static void OnGuideGUI()
	{
		for(int i = 0; i < guideCount; i++)
		{
			guides[i].OnGUI();
		}
		guideCount = 0;
	}

	/// <summary>
	/// Anchors the hint at the top-left corner of the last GUILayout control.
	/// </summary>
	public static void DrawButton(Buttons button)
	{
		Rect lastRect = GUILayoutUtility.GetLastRect();
		DrawButton(button, lastRect.x, lastRect.y);
	}

	/// <summary>
	/// Same as above, offset by (x, y) from that corner.
	/// </summary>
	public static void DrawButtonRelative(Buttons button, float x, float y)
	{
		Rect lastRect = GUILayoutUtility.GetLastRect();
		DrawButton(button, lastRect.x + x, lastRect.y + y);
	}

	public static void DrawButton(Rect rect, Buttons button)
	{
		DrawButton(button, rect.x, rect.y);
	}

	public static void OnBackGUI()
	{
		OnBackGUI((string)null);
	}

	/// <summary>
	/// Uses the shared back style. Does nothing if ResourcesScript cannot be found.
	/// </summary>
	public static void OnBackGUI(string targetScene)
	{
		ResourcesScript script = ResourcesScript;
		if(script == null)
		{
			return;
		}
		OnBackGUIWithConfirmation(script.BackStyle, targetScene, null, null);
	}

	public static void OnBackGUI(GUIStyle style, string targetScene)
	{
		OnBackGUIWithConfirmation(style, targetScene, null, null);
	}

	/// <summary>
	/// Unmodified screens, or calls without a confirmation text, go back directly. Otherwise a save
	/// dialog opens: "Discard" (Message "Revert") leaves without saving, "OK" runs save and leaves
	/// only if it succeeds, and "Edit" returns Content false, so TestResult fails and the screen
	/// stays.
	/// </summary>
	public static void OnBackGUIWithConfirmToSave(string targetScene, bool modified, string confirmation, Action<React<bool>> save)
	{
		ResourcesScript script = ResourcesScript;
		if(script == null)
		{
			return;
		}
		if(!modified || confirmation == null)
		{
			OnBackGUI(script.BackStyle, targetScene, null);
		}
		else
		{
			OnBackGUI(script.BackStyle, targetScene, ()=>{
				ShowDialog(confirmation, SaveDialogGUI, (react, ex)=>{
					if(TestResult(react, ex)){
						// The "Revert" message is set only by the Discard button in SaveDialogGUI.
						if(react.Message == "Revert"){
							EnqueueTask(()=>{
								PopLevel(targetScene);
							});
						}else{
							save((react2, ex2)=>{
								if(TestResult(react2, ex2)){
									EnqueueTask(()=>{
										PopLevel(targetScene);
									});
								}
							});
						}
					}
				});
			});
		}
	}

	/// <summary>
	/// Draws the back control and then the gamepad A hint at (180, 150), next to the back button
	/// area.
	/// </summary>
	public static void OnBackGUIWithConfirmation(GUIStyle style, string targetScene, string confirmation, GUI.WindowFunction window)
	{
		OnBackGUIInternal(style, targetScene, confirmation, window);
		DrawButton(Buttons.A, 180, 150);
	}

	/// <summary>
	/// With a confirmation text, back opens an OK dialog. Only OK gives Content true and pops the
	/// level; the dialog's close item sends an empty result, so the screen stays.
	/// </summary>
	static void OnBackGUIInternal(GUIStyle style, string targetScene, string confirmation, GUI.WindowFunction window)
	{
		if(confirmation == null)
		{
			OnBackGUI(style, targetScene, null);
		}
		else
		{
			OnBackGUI(style, targetScene, ()=>{
				ShowDialog(confirmation, (react, ex)=>{
					if(TestResult(react, ex)){
						PopLevel(targetScene);
					}
				});
			});
		}
	}

	/// <summary>
	/// Back control in a 260x240 area at the top-left. It triggers on a click, on an Escape or
	/// Backspace KeyDown, or on gamepad A during Repaint. Nothing happens while a dialog is open,
	/// because dialogReact is then non-null.
	/// </summary>
	public static void OnBackGUI(GUIStyle style, string targetScene, Action confirm)
	{
		int width = 260;
		int height = 240;
		EnterGUI(true, false);
		GUILayout.BeginArea(new Rect(0, 0, width, height));
		GUI.SetNextControlName("Back");
		if(GUILayout.Button(string.Empty, style, GUILayout.Width(width), GUILayout.Height(height))
		   || (Event.current.type == EventType.KeyDown && (Input.GetKey(KeyCode.Escape) || Input.GetKey(KeyCode.Backspace)))
		   || (Event.current.type == EventType.Repaint && GUI.enabled && ResourcesScript.GetButtonDown(Buttons.A)))
		{
			// Consuming the event keeps the same keypress or click from also reaching controls
			// drawn later in this pass.
			Event.current.Use();
			if(dialogReact == null)
			{
				if(confirm == null)
				{
					PopLevel(targetScene);
				}
				else
				{
					confirm();
				}
			}
		}
		GUILayout.EndArea();
		LeaveGUI();
		// Disables the GUI for the rest of this frame's drawing while busy. The back control
		// itself was drawn before this check.
		if(Busy)
		{
			GUI.enabled = false;
		}
	}

	/// <summary>
	/// A one-finger drag moves the content opposite to x and along y, because touch y grows upward.
	/// The left stick is cubed for fine control near the centre: 0.5 becomes 0.125, or 1.25 units
	/// per call, while full deflection gives 10.
	/// </summary>
	public static void HandleScroll(ref Vector2 scrollPosition)
	{
		if(Input.touchCount == 1)
		{
			if(Input.GetTouch(0).phase == TouchPhase.Moved)
			{
				Vector2 delta = Input.GetTouch(0).deltaPosition;
				scrollPosition.x -= delta.x;
				scrollPosition.y += delta.y;
			}
		}
		float x = ResourcesScript.GetAxis(Axes.LSX);
		float y = ResourcesScript.GetAxis(Axes.LSY);
		x *= x * x;
		y *= y * y;
		scrollPosition.x += x * 10;
		scrollPosition.y += y * 10;
	}

	/// <summary>
	/// A queued button hint. It pulses its alpha between 0.5 and 1.0 and bobs 2 pixels up and down.
	/// </summary>
	struct Guide{
		public GUIStyle Style;
		public Vector2 Position;

		public void OnGUI(){
			float scale = 1;
			DateTime n = DateTime.Now;
			// The argument advances by pi every 1000 ms, so one full wave takes 2 seconds. A
			// minute is a whole number of periods, so the wave stays continuous when the seconds
			// wrap.
			float wave = (float)Math.Sin(((n.Second * 1000 + n.Millisecond) * 0.0005) * 2 * Math.PI);
			Color col = GUI.color;
			GUI.color = new Color(1, 1, 1, 0.75f + 0.25f * wave);
			Texture2D source = Style.normal.background;
			if(source != null)
				GUI.Button(new Rect(Position.x - 8, Position.y - 8 - wave * 2, source.width * scale, source.height * scale), string.Empty, Style);
			// Restores the caller's GUI.color so the alpha pulse does not leak into later
			// controls.
			GUI.color = col;
		}
	}

	/// <summary>
	/// Built once from ErrorTextResource.Source when Core is first used.
	/// </summary>
	static readonly ErrorTextResources errorTextResources = new ErrorTextResources(ErrorTextResource.Source);

	/// <summary>
	/// Maps server error codes to display texts. Lookups return the first entry whose key Matches
	/// the code, so order in the source matters. With no match, Find returns a default pair whose
	/// Value is null.
	/// </summary>
	public class ErrorTextResources{
		private readonly List<KeyValuePair<ErrorCode, string>> errorTexts = new List<KeyValuePair<ErrorCode, string>>();

		public ErrorTextResources(List<KeyValuePair_string_string> source)
		{
			// Entries whose key does not parse as an ErrorCode are skipped.
			source.ForEach(i =>{
				ErrorCode? key = ErrorCode.Parse(i.Key);
				if(key != null){
					errorTexts.Add(new KeyValuePair<ErrorCode, string>(key.Value, i.Value));
				}
			});
		}

		/// <summary>
		/// An unparsable code yields the generic failure text. A parsable code with no entry yields
		/// null.
		/// </summary>
		public string this[string errorCode]{
			get{
				ErrorCode? key = ErrorCode.Parse(errorCode);
				if(key == null){
					return TextResource.failed;
				}
				return errorTexts.Find(i =>i.Key.Matches(key.Value)).Value;
			}
		}

		public string this[ErrorCode e]{
			get{
				return errorTexts.Find(i =>i.Key.Matches(e)).Value;
			}
		}
	}

	/// <summary>
	/// State of the debug log window. logRect starts with an int.MinValue y as a marker that is
	/// replaced by half the screen height on first draw.
	/// </summary>
	public static bool LogVisible = false;
	static Rect logRect = new Rect(16, int.MinValue, 0, 0);
	static Vector2 logScrollPosition;
	static readonly List<string> Logs = new List<string>();

	/// <summary>
	/// False when either code fails to parse. Otherwise it uses ErrorCode.Matches, as the error
	/// text lookups do.
	/// </summary>
	public static bool IsMatched(string errorCode1, string errorCode2)
	{
		ErrorCode? e1 = ErrorCode.Parse(errorCode1);
		ErrorCode? e2 = ErrorCode.Parse(errorCode2);
		if(e1 == null || e2 == null) return false;
		return e1.Value.Matches(e2.Value);
	}

	public static string GetTextFromErrorCode(ErrorCode e)
	{
		return errorTextResources[e];
	}

	/// <summary>
	/// Returns null for unparsable codes, so GetText can fall back to its unknown-error text.
	/// </summary>
	public static string GetTextFromErrorCodeText(string errorCode)
	{
		if(ErrorCode.Parse(errorCode) == null) return null;
		return errorTextResources[errorCode];
	}

	/// <summary>
	/// Message text, a line break, then the error code in parentheses, or "NO_CODE" when there is
	/// no result or no error.
	/// </summary>
	public static string FormatText<T>(Result<T> input)
	{
		return string.Format("{0}\r\n({1})", GetText(input), input == null || input.Error == null ? "NO_CODE" : input.Error.Code);
	}

	/// <summary>
	/// Order of precedence: null result gives unknown error, "Success" without an error gives
	/// succeeded, an error-free failure gives failed, and otherwise the code's text is used. A code
	/// with no entry gives unknown error, and an entry mapped to an empty string shows the server
	/// message after "* ".
	/// </summary>
	public static string GetText<T>(Result<T> input)
	{
		if(input == null)
		{
			return TextResource.unknown_error;
		}
		else
		{
			if(input.Message == "Success" && input.Error == null)
			{
				return TextResource.succeeded;
			}
			if(input.Error == null)
			{
				return TextResource.failed;
			}
			string message = GetTextFromErrorCodeText(input.Error.Code) ?? TextResource.unknown_error;
			if(message == string.Empty) {
				message = "* " + input.Message;
			}
			return message;
		}
	}

	[System.Obsolete]
	public static string GetTextOld<T>(Result<T> input)
	{
		if(input == null)
		{
			return TextResource.unknown_error;
		}
		else
		{
			switch(input.Message)
			{
			default: return TextResource.failed;
			case "Success": return TextResource.succeeded;
			case "Passed account_name is not registered.": return TextResource.account_name_is_not_found;
			case "Account_Name is already registered." : return TextResource.account_name_already_registered;
			case "Email is already registered.": return TextResource.email_address_is_already_registered;
			case "Validation failed: Account name is too short (minimum is 4 characters)": return TextResource.account_name_is_too_short;
			case "Validation failed: Password accepts US ASCII only.": return TextResource.invalid_password_characters;
				
			case "Invalid password.": return TextResource.invalid_password;
			case "Invalid parameters to create an account.": return TextResource.invalid_parameters_to_create_account;
			case "Already requested": return TextResource.request_already_sent;
			case "Requesting a Friend failed due to Server side error.": return TextResource.failed_to_friend_request;
				case "You've been requested by this user. Please accept it.": return TextResource.friend_request_already_sent;
			case "Already friend": return TextResource.already_friends;
			case "Request a Friendship to auth_token User itself.": return TextResource.friend_request_to_me;
			case "No matched Group": return TextResource.no_matched_group;
			case "You don't have the permission: add_message": return TextResource.no_permission_to_add_message;
			case "You don't have the permission: set_group_permission": return TextResource.no_permission_to_set_group_permission;
			case "Searching Users failed due to Server side error." : return TextResource.failed_to_find_users;
			case "Name can't be blank.": return TextResource.name_cant_be_blank;
			case "base_uuid is not registered for User.": return TextResource.irrelevant_user_id;
				
			case "Validation failed: Name can't be blank, Name is too short (minimum is 4 characters)": return TextResource.name_cant_be_blank;
				case "Validation failed: Group Name is too short (minimum is 4 characters)":
				case "Updating group name: Validation failed: Name is too short (minimum is 4 characters)": return TextResource.group_tag_is_too_short;
				case "Updating group name: Validation failed: Name is too long (maximum is 32 characters)": return TextResource.group_tag_is_too_long;
					case "Validation failed: GroupTag Name is too short (minimum is 4 characters)":
					case "Updating group tags: Validation failed: Name is too short (minimum is 4 characters)": return TextResource.group_tag_is_too_short;
					case "Updating group tags: Validation failed: Name is too long (maximum is 32 characters)": return TextResource.group_tag_is_too_long;
					case "Updating group about: Validation failed: About is too long (maximum is 150 characters)": return TextResource.about_group_is_too_long;
						
						case "You are not blocking this user.": return TextResource.failed_to_unblock_friend_due_to_not_blocking;
			}
		}
	}

	/// <summary>
	/// Draws the current group's header: status icons, member count, name and formatted number.
	/// Tags are drawn only in debug builds.
	/// </summary>
	public static void OnGroupGUI()
	{
		if(Group == null)
		{
			return;
		}
		GUILayout.BeginArea(new Rect(548, 160, 120, 120));
		OnGroupStatusGUI(Group);
		GUILayout.EndArea();
		GUILayout.BeginArea(new Rect(1282, 184, 90, 36));
		OnMemberCountGUI(Group);
		GUILayout.EndArea();

		ResourcesScript script = ResourcesScript;
		GUI.Box(new Rect(668, 170, 614, 72), Group.Name ?? string.Empty, script.GroupNameStyle);
		GUI.Box(new Rect(668, 242, 614, 36), FormatGroupNumber(Group), script.GroupNumberStyle);

		if(Group.Tags != null && Debug.isDebugBuild)
		{
			GUILayout.BeginArea(new Rect((Width - 1728) / 2, 278, 1728, 36));
			GUILayout.BeginHorizontal(script.TagFrameStyle);
			// Centres the tag row: with 3 tags, (1728 - 3 * 154) / 2 = 633 units of leading space.
			GUILayout.Space((1728 - 154 * Group.Tags.Count) / 2);
			Group.Tags.ForEach(tag =>{
				GUILayout.Box(tag, script.TagStyle, GUILayout.Width(154));
			});
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
		}
	}

	/// <summary>
	/// Numbers shorter than 8 characters, or null, are returned unchanged. Longer ones get a hyphen
	/// before the last three characters, so "12345678" becomes "12345-678".
	/// </summary>
	public static string FormatGroupNumber(Group group)
	{
		if(group.Number == null || group.Number.Length < 8){
			return group.Number;
		}
		int sep = group.Number.Length - 3;
		return string.Format("{0}-{1}", group.Number.Substring(0, sep), group.Number.Substring(sep));
	}

	/// <summary>
	/// Debug builds only. The window is 128x64 when folded and spans the screen width minus 32 and
	/// nearly half its height when expanded. Its dragged position is kept in logRect.
	/// </summary>
	public static void OnLogGUI()
	{
		if(!Debug.isDebugBuild){
			return;
		}
		if(logRect.y == int.MinValue)
		{
			logRect.y = Screen.height / 2;
		}
		if(LogVisible)
		{
			logRect.width = Screen.width - 32;
			logRect.height = Screen.height / 2 - 32; 
		}
		else
		{
			logRect.width = 128;
			logRect.height = 64; 
		}

		logRect = GUI.Window(1, logRect, OnLogGUIContent, "[dev] Log");
	}

	/// <summary>
	/// Locks Logs because Log may be called from network callbacks while the window draws.
	/// </summary>
	public static void OnLogGUIContent(int id)
	{
		if(!Debug.isDebugBuild){
			return;
		}
		GUILayout.BeginHorizontal();
		LogVisible = GUILayout.Toggle(LogVisible, LogVisible ? "Fold" : "Expand");

		if(LogVisible)
		{
			if(GUILayout.Button("Clear"))
			{
				lock(Logs)
				{
					Logs.Clear();
				}
			}
			GUILayout.EndHorizontal();
			logScrollPosition = GUILayout.BeginScrollView(logScrollPosition);
			lock(Logs)
			{
				Logs.ForEach(log =>{
					GUILayout.TextArea(log ?? string.Empty);
				});
			}
			GUILayout.EndScrollView();
		}
		else
		{
			GUILayout.EndHorizontal();
		}
		
		GUILayout.Space(8);
		GUI.DragWindow();
	}

	public static void Log(System.Text.StringBuilder text)
	{
		Log(text.ToString());
	}

	public static void Log(Exception ex)
	{
		if(ex != null)
		{
			// Adds one line of the current stack trace above the exception text to mark where it
			// was logged.
			Log(string.Format("====AT====\r\n{0}\r\n====EXCEPTION====\r\n{1}", Environment.StackTrace.Split('\n')[2], ex.ToString()));
		}
	}

	public static void Log(string format, object arg0)
	{
		Log(string.Format(format, arg0));
	}

	public static void Log(string format, object arg0, object arg1)
	{
		Log(string.Format(format, arg0, arg1));
	}

	public static void Log(string format, object arg0, object arg1, object arg2)
	{
		Log(string.Format(format, arg0, arg1, arg2));
	}

	public static void Log(string format, params object[] args)
	{
		Log(string.Format(format, args));
	}

	/// <summary>
	/// Keeps at most 10 entries, newest first: the 11th call removes the oldest entry at the end
	/// before inserting at the front. This list is shown only in the in-app window, not the Unity
	/// console.
	/// </summary>
	public static void Log(string text)
	{
		lock(Logs)
		{
			if(Logs.Count >= 10)
			{
				Logs.RemoveAt(Logs.Count - 1);
			}
			Logs.Insert(0, text);
		}
	}

	public static void LogWarning(string text)
	{
		Debug.LogWarning(text);
		Log(text);
	}

	/// <summary>
	/// The exception goes to the in-app log. The result summary goes only to the Unity console.
	/// </summary>
	public static void Log<T>(Result<T> result, Exception ex)
	{
		Log(ex);
		if(result != null)
		{
			Debug.Log((result.Error == null ? "(NO ERROR)" : result.Error.Code ?? "NO_CODE") + ": " + (result.Message ?? string.Empty) + " / Content = " + result.Content + "\r\n" + (result.SourceAsString ?? string.Empty));
		}
	}

	/// <summary>
	/// For bool results, success also needs Content to be true, so a reply with Content false
	/// counts as a failure even without an error.
	/// </summary>
	public static bool TestResult(Result<bool> react, Exception ex)
	{
		Log(react, ex);
		return react != null && react.Content && react.Error == null;
	}

	/// <summary>
	/// For a non-nullable value type T the Content null check always passes, so success then
	/// depends only on Error. Result&lt;bool&gt; is handled by the overload above.
	/// </summary>
	public static bool TestResult<T>(Result<T> react, Exception ex)
	{
		Log(react, ex);
		return react != null && react.Content != null && react.Error == null;
	}

	/// <summary>
	/// Auth-related codes show a dialog, sign out locally without a server request, reset the
	/// avatar with Gender.None and return to "Top" once the avatar world is ready. Other errors
	/// only show the dialog. With no error, a dialog appears only when there is an exception.
	/// </summary>
	public static void HandleError<T>(Result<T> react, Exception ex)
	{
		Debug.Log(string.Format("HandleError: react = {0}, error = {1}", react, react == null ? "N/A" : (object)react.Error));
		if(react != null && react.Error != null)
		{
			ErrorCode? key = ErrorCode.Parse(react.Error.Code);
			if(key != null
				&& (key.Value.Matches(ErrorCode.InvalidAccount)
				|| key.Value.Matches(ErrorCode.AuthenticationTokenCannotBeBlank)
				|| key.Value.Matches(ErrorCode.AuthenticationTokenNotRegistered)
				|| key.Value.Matches(ErrorCode.InvalidAuthenticationToken)))
			{
				ShowOkDialog(react, ex);
				SignOutWithoutRequest();
				// The busy indicator stays up until the avatar reset finishes, and LeaveBusy runs
				// inside that callback.
				EnterBusy(); SetAvatarToDefault(ResourcesScript, Gender.None, ()=>{ LeaveBusy(); PopLevel("Top"); });
			}else{
				ShowOkDialog(react, ex);
			}
		}
		else
		{
			if(ex != null)
			{
				ShowOkDialog(react, ex);
			}
		}
	}

	/// <summary>
	/// TestResult, plus user-facing error handling when it fails.
	/// </summary>
	public static bool Test(Result<bool> react, Exception ex)
	{
		bool succeeded = TestResult(react, ex);
		if(!succeeded) HandleError(react, ex);
		return succeeded;
	}

	public static bool Test<T>(Result<T> react, Exception ex)
	{
		bool succeeded = TestResult<T>(react, ex);
		if(!succeeded) HandleError(react, ex);
		return succeeded;
	}

	/// <summary>
	/// A deleted group shows its own dialog and goes back to "Groups" through a queued task. Every
	/// other failure goes through HandleError.
	/// </summary>
	public static bool GroupTalkTest<T>(Result<T> result, Exception ex)
	{
		if(TestResult(result, ex))
		{
			return true;
		}
		if(result != null && result.Error != null)
		{
			ErrorCode? key = ErrorCode.Parse(result.Error.Code);
			if(key != null){
				if(key.Value.Matches(ErrorCode.GroupDoesNotExists))
				{
					EnqueueTask(()=>{
						ShowOkDialog(TextResource.group_is_deleted);
						PopLevel("Groups");
					});
					return false;
				}
			}
		}
		HandleError(result, ex);
		return false;
	}

	public static void SignOut()
	{
		if(Client.IsSignedIn)
		{
			// Passes Log as the callback, so the sign-out result is only logged.
			Client.SignOut(Log);
		}
	}
	
	public static void SignOutWithoutRequest()
	{
		if(Client.IsSignedIn)
		{
			Client.SignOutWithoutRequest();
		}
	}

	/// <summary>
	/// The whole request starts inside a queued task, so the FrenbeeScript lookup runs during
	/// ProcessTasks. On success it replaces the cached users, gives the first user an avatar if
	/// needed and applies its "Current" aspect unless that aspect's gender is None.
	/// </summary>
	public static void GetUsers(React<List<User>> react2 = null){
		EnqueueTask(()=>{
			GameObject frenbeeWorldGameObject = null;
			FrenbeeScript frenbee = FrenbeeScript.GetFrenbeeWorldGameObject(ref frenbeeWorldGameObject);
			Client.GetUsers(true, true, (react, ex) =>{
				if(Test(react, ex)){
					users = react.Content;
					try{
						User user = react.Content.FirstOrDefault();
						if(user.Avatars.Count == 0)
						{
							user.Avatars.Add(CreateEmptyAvatar());
						}
						Avatar avatar = user.Avatars.FirstOrDefault();
						AvatarAspect currentAspect = avatar.Aspects.Find(aspect => aspect.Semantic == "Current");
						if(currentAspect.Gender == Gender.None)
						{
							Debug.Log("Server-side current aspect is empty.");
						}
						else
						{
							// Applying the aspect is queued again so it runs on a later
							// ProcessTasks.
							EnqueueTask(()=>{
								frenbee.OnDownloaded(currentAspect);
							});
						}
					}catch(Exception ex2){
						Log(ex2);
					}
				}
				// The caller's callback runs for success and failure alike.
				if(react2 != null) react2(react, ex);
			});
		});
	}

	/// <summary>
	/// Two queues: tasks holds what the next ProcessTasks runs, and nextTasks collects new work.
	/// Work added while tasks run is therefore deferred, not run in the same pass.
	/// </summary>
	static readonly Queue<Action> tasks = new Queue<Action>();
	static readonly Queue<Action> nextTasks = new Queue<Action>();

	/// <summary>
	/// A task queued before ProcessTasks call N is moved at the end of call N and runs in call N+1.
	/// A task queued by a running task follows the same path.
	/// </summary>
	public static void EnqueueTask(Action task)
	{
		// Logs the caller's stack trace for every queued task.
		Debug.Log ("EnqueueTask: "+StackTraceUtility.ExtractStackTrace ());
		lock(nextTasks)
		{
			nextTasks.Enqueue(task);
		}
	}

	/// <summary>
	/// Each task runs in its own try, so one exception is logged and does not stop the rest. Locks
	/// are taken in the order tasks then nextTasks, and EnqueueTask takes only nextTasks, so
	/// queuing from inside a task does not block.
	/// </summary>
	public static void ProcessTasks()
	{
		lock(tasks)
		{
			foreach(Action task in tasks)
			{
				try
				{
					task();
				}catch(Exception ex){
					Debug.LogError(ex);
				}
			}
			tasks.Clear();
			lock(nextTasks)
			{
				foreach(Action task in nextTasks)
				{
					tasks.Enqueue(task);
				}
				nextTasks.Clear();
			}
		}
	}

	/// <summary>
	/// Previous sits at the top of rect and next at its bottom. Both pressed in one frame gives 3,
	/// which falls to Direction.None.
	/// </summary>
	public static Direction OnPageGUI(Rect rect)
	{
		ResourcesScript script = ResourcesScript;
		int result = 0;
		if(Button(new Rect(rect.xMin, rect.yMin, 84, 96), script.PreviousStyle, true, Buttons.L1, KeyCode.PageUp) > 0) result |= 1;
		if(Button(new Rect(rect.xMin, rect.yMax - 96, 84, 96), script.NextStyle, true, Buttons.R1, KeyCode.PageDown) > 0) result |= 2;
		switch(result)
		{
		default:
			return Direction.None;
		case 1:
			return Direction.Previous;
		case 2:
			return Direction.Next;
		}
	}

	/// <summary>
	/// Layout version of the pager: previous above next in a vertical group, with the same result
	/// mapping.
	/// </summary>
	public static Direction OnPageGUI()
	{
		ResourcesScript script = ResourcesScript;
		int result = 0;
		GUILayout.BeginVertical();
		if(Button(script.PreviousStyle, true, Buttons.L1, KeyCode.PageUp) > 0) result |= 1;
		if(Button(script.NextStyle, true, Buttons.R1, KeyCode.PageDown) > 0) result |= 2;
		GUILayout.EndVertical();

		switch(result)
		{
		default:
			return Direction.None;
		case 1:
			return Direction.Previous;
		case 2:
			return Direction.Next;
		}
	}

	/// <summary>
	/// Down and up wrap around: with 5 items, down from index 4 goes to 0 and up from 0 goes to 4.
	/// Page keys and L1/R1 call the optional callbacks. An empty list ignores all input.
	/// </summary>
	public static void HandleListInput<T>(List<T> items, ref int selectedIndex, int itemsPerPage, Action previous = null, Action next = null)
	{
		if(items.Count > 0)
		{
			if(Input.GetKeyDown(KeyCode.DownArrow) || ResourcesScript.GetButtonDown(Buttons.DPD))
			{
				if(++selectedIndex >= items.Count) selectedIndex = 0;
			}
			if(Input.GetKeyDown(KeyCode.UpArrow) || ResourcesScript.GetButtonDown(Buttons.DPU))
			{
				if(--selectedIndex < 0) selectedIndex = items.Count - 1;
			}
			if(Input.GetKeyDown(KeyCode.PageDown) || ResourcesScript.GetButtonDown(Buttons.R1))
			{
				if(next != null) next();
			}
			if(Input.GetKeyDown(KeyCode.PageUp) || ResourcesScript.GetButtonDown(Buttons.L1))
			{
				if(previous != null) previous();
			}
		}
	}
	
	/// <summary>
	/// Returns None when the gamepad is disabled. A pressed key consumes the event and sets
	/// Keyboard. The gamepad button is checked only during Repaint so it is counted once per frame.
	/// The hint is queued each time.
	/// </summary>
	public static InputDeviceType DrawButton(Rect? rect, bool gamePadEnabled, Buttons buttons, KeyCode key)
	{
		InputDeviceType result = InputDeviceType.None;
		if(gamePadEnabled)
		{
			if(GUI.enabled && key != KeyCode.None && GetKey(key))
			{
				Event.current.Use();
				result = InputDeviceType.Keyboard;
			}
			if(rect != null) DrawButton(rect.Value, buttons); else DrawButton(buttons);
			if(GUI.enabled && Event.current.type == EventType.Repaint && ResourcesScript.GetButtonDown(buttons)){
				result |= InputDeviceType.GameController;
			}
		}
		return result;
	}

	/// <summary>
	/// Same key and gamepad test as DrawButton, without a hint and without the gamepad-enabled
	/// switch.
	/// </summary>
	public static InputDeviceType TestButton(Buttons buttons, KeyCode key)
	{
		InputDeviceType result = InputDeviceType.None;
		if(GUI.enabled && key != KeyCode.None && GetKey(key))
		{
			Event.current.Use();
			result = InputDeviceType.Keyboard;
		}
		if(GUI.enabled && Event.current.type == EventType.Repaint && ResourcesScript.GetButtonDown(buttons)){
			result |= InputDeviceType.GameController;
		}
		return result;
	}

	/// <summary>
	/// The Pointer flag needs both a true GUILayout.Button and a consumed event. It is ORed with
	/// the key and gamepad flags, so one press can report for example Pointer | Keyboard.
	/// </summary>
	public static InputDeviceType Button(string text, Texture image, bool gamePadEnabled, Buttons buttons, KeyCode key, GUIStyle style, params GUILayoutOption[] options)
	{
		InputDeviceType click = (GUILayout.Button(image, style, options) && WhenMouseClick) ? InputDeviceType.Pointer : 0;
		return click | DrawButton(null, gamePadEnabled, buttons, key);
	}

	public static InputDeviceType Button(string text, bool gamePadEnabled, Buttons buttons, KeyCode key, params GUILayoutOption[] options)
	{
		ResourcesScript script = ResourcesScript;
		InputDeviceType click = (GUILayout.Button(text, script.ButtonStyle, options) && WhenMouseClick) ? InputDeviceType.Pointer : 0;
		return click | DrawButton(null, gamePadEnabled, buttons, key);
	}

	public static InputDeviceType Button(GUIStyle style, bool gamePadEnabled, Buttons buttons, KeyCode key, params GUILayoutOption[] options)
	{
		InputDeviceType click = (GUILayout.Button(string.Empty, style, options) && WhenMouseClick) ? InputDeviceType.Pointer : 0;
		return click | DrawButton(null, gamePadEnabled, buttons, key);
	}

	public static InputDeviceType Button(string text, GUIStyle style, bool gamePadEnabled, Buttons buttons, KeyCode key, params GUILayoutOption[] options)
	{
		InputDeviceType click = (GUILayout.Button(text, style, options) && WhenMouseClick) ? InputDeviceType.Pointer : 0;
		return click | DrawButton(null, gamePadEnabled, buttons, key);
	}

	public static InputDeviceType Button(Rect rect, string text, GUIStyle style, bool gamePadEnabled, Buttons buttons, KeyCode key)
	{
		InputDeviceType click = (GUI.Button(rect, text, style) && WhenMouseClick) ? InputDeviceType.Pointer : 0;
		return click | DrawButton(rect, gamePadEnabled, buttons, key);
	}

	public static InputDeviceType Button(Rect rect, GUIStyle style, bool gamePadEnabled, Buttons buttons, KeyCode key)
	{
		InputDeviceType click = (GUI.Button(rect, string.Empty, style) && WhenMouseClick) ? InputDeviceType.Pointer : 0;
		return click | DrawButton(rect, gamePadEnabled, buttons, key);
	}

	public static InputDeviceType Button(Rect rect, string text, bool gamePadEnabled, Buttons buttons, KeyCode key)
	{
		ResourcesScript script = ResourcesScript;
		InputDeviceType click = (GUI.Button(rect, text, script.ButtonStyle) && WhenMouseClick) ? InputDeviceType.Pointer : 0;
		return click | DrawButton(rect, gamePadEnabled, buttons, key);
	}
	
	/// <summary>
	/// Checked right after a button call, this tells whether that call consumed the current event.
	/// </summary>
	static bool WhenMouseClick
	{
		get{
			return Event.current.type == EventType.Used;
		}
	}

	/// <summary>
	/// Returns null for values not listed and when ResourcesScript is missing.
	/// </summary>
	public static Texture2D GetImage(FriendStatus value)
	{
		ResourcesScript script = ResourcesScript;
		if(script == null){
			return null;
		}
		switch(value)
		{
		default: return null;
		case FriendStatus.None: return script.FriendStatusNone;
		case FriendStatus.Me: return script.FriendStatusMe;
		case FriendStatus.Connected: return script.FriendStatusConnected;
		case FriendStatus.Received: return script.FriendStatusReceived;
		case FriendStatus.Sent: return script.FriendStatusSent;
		case FriendStatus.Blocking: return script.FriendStatusBlocking;
		case FriendStatus.Blocked: return script.FriendStatusBlocked;
		}
	}

	public static Texture2D GetImage(GroupPermission permission)
	{
		ResourcesScript script = ResourcesScript;
		if(script == null){
			return null;
		}
		switch(permission)
		{
		default: return null;
		case GroupPermission.Public: return script.Public;
		case GroupPermission.Private: return script.Private;
		case GroupPermission.Pair: return script.Pair;
		case GroupPermission.Forum: return script.Forum;
		}
	}

	public static Texture2D GetImage(MemberStatus value)
	{
		ResourcesScript script = ResourcesScript;
		if(script == null){
			return null;
		}
		switch(value)
		{
		default: return null;
		case MemberStatus.NotJoined: return script.NotJoined;
		case MemberStatus.Joined: return script.Joined;
		case MemberStatus.Waiting: return script.Waiting;
		case MemberStatus.Blocked: return script.Blocked;
		}
	}

	public static Texture2D GetOwnerImage(bool value)
	{
		ResourcesScript script = ResourcesScript;
		if(script == null){
			return null;
		}
		return value ? script.Owner : script.NotOwner;
	}

	/// <summary>
	/// Draws the publicity icon at a fixed 120x120 spot at (128, 32).
	/// </summary>
	public static void DrawPublicity(GroupPermission permission)
	{
		GUI.DrawTexture(new Rect(128, 32, 120, 120), GetImage(permission));
	}
	
	/// <summary>
	/// Removes the target from the filtered list when its new status shares no bits with the
	/// filter. With filter bits 0b0011 and a new status of 0b0100, the AND is 0 and every entry
	/// with the target's Id is removed. Nothing changes when the action failed.
	/// </summary>
	public static void RemoveTargetIfLeft<T, TStatus>(List<T> list, TStatus filter, bool succeeded, T target, TStatus targetWillBe) where T : Entity where TStatus : IConvertible
	{
		if(succeeded && targetWillBe != null)
		{
			long filterValue = filter.ToInt64(CultureInfo.InvariantCulture);
			long statusValue = targetWillBe.ToInt64(CultureInfo.InvariantCulture);
			if((statusValue & filterValue) == 0){
				list.RemoveAll(i => i.Id == target.Id);
			}
		}
	}

	/// <summary>
	/// Callback that reloads a list after an action, given the result, the affected item and its
	/// expected new status.
	/// </summary>
	public delegate bool GetListHandler<T, TItem, TStatus>(Result<T> result, Exception ex, TItem target, TStatus willBe) where TStatus : struct;

	public delegate bool IsCurrentSelection();

	/// <summary>
	/// Clicking the row opens an action dialog for the friend. The version of the text that
	/// includes a message is used when the friend carries a request message.
	/// </summary>
	public static ItemFolder CreateFriendItem(Friend friend, GetListHandler<bool, Friend, FriendStatus> getFriends)
	{
		return new ItemFolder(2){ 
			Tag = friend, 
			GUI = (item2, selected)=> UserGUI(item2, selected, getFriends), 
			Click = delegate{
			ShowDialog(string.Format(friend.Message == null ? TextResource.action_to_user : TextResource.action_to_user_with_received_message, friend.User.DisplayName, friend.Message), 
					new ItemList(0){ Items = FriendsScript.CreateActionItems (friend, getFriends).ToList () });
		}};
	}

	/// <summary>
	/// Same pattern for group members, with the action items built by GroupMembers.
	/// </summary>
	public static ItemFolder CreateMemberItem(Member member, GetListHandler<bool, Member, MemberStatus> getMembers)
	{
		return new ItemFolder(2){ 
			Tag = member, 
			GUI = (item2, selected)=> MemberGUI(item2, selected, getMembers), 
			Click = delegate{
				ShowDialog(string.Format(TextResource.action_to_user, member.User.DisplayName),
			           new ItemList(0){ Items = GroupMembers.CreateActionItems(member, getMembers).ToList() });
		}};
	}

	[System.Obsolete]
	public static bool MemberGUIOld(ItemFolder item, bool selected, GetListHandler<bool, Member, MemberStatus> getList)
	{
		Member member = (Member)item.Tag;
		User user = member.User;
		ResourcesScript script = ResourcesScript;
		bool result = false;
		if(Button(member.Name, selected ? script.UserButtonSelectedStyle : script.UserButtonUnselectedStyle, selected, Buttons.O, KeyCode.Return, GUILayout.Width(752), GUILayout.Height(96)) > 0){
			item.PerformClick();
			result = true;
		}
		Rect lastRect = GUILayoutUtility.GetLastRect();
		GUI.BeginGroup(lastRect);
		if(user == null)
		{
			Debug.LogWarning("Member.User is null.");
		}
		UserTag d = user == null ? null : (user.Tag as UserTag);
		Texture2D thumbnail = d == null ? null : d.Thumbnail;
		GUI.Label(new Rect(0f, 0f, 96, 96), thumbnail, script.UserSmallThumbnailStyle);
		if(selected){
			GUI.Label(new Rect(lastRect.width - 16, 0, 16, 96), string.Empty, script.UserButtonSelectedAccentStyle);
		}
		GUI.EndGroup();
		return result;
	}

	/// <summary>
	/// Members are drawn with the friend-row layout, with no Friend and with the member's friend
	/// status icon.
	/// </summary>
	public static bool MemberGUI(ItemFolder item, bool selected, GetListHandler<bool, Member, MemberStatus> getList)
	{
		Member member = (Member)item.Tag;
		User user = member.User;
		return UserGUI(item, null, member.FriendStatus, user, selected, getList);
	}

	public static bool UserGUI(ItemFolder item, bool selected, GetListHandler<bool, Friend, FriendStatus> getList)
	{
		Friend friend = (Friend)item.Tag;
		User user = friend.User;
		return UserGUI(item, friend, friend.Status, user, selected, getList);
	}

	public static bool UserGUI(ItemFolder item, bool selected, GetListHandler<bool, Friend, MemberStatus> getList)
	{
		Friend friend = (Friend)item.Tag;
		User user = friend.User;
		return UserGUI(item, friend, friend.Status, user, selected, getList);
	}
	
	/// <summary>
	/// Draws a 752x96 name button with a 96x96 thumbnail over its left edge, a 16-wide accent on
	/// the right when selected, and a status icon placed 40 units from the right. The gamepad and
	/// Return key are active only for the selected row.
	/// </summary>
	public static bool UserGUI<T, TStatus>(ItemFolder item, Friend friend, FriendStatus status, User user, bool selected, GetListHandler<bool, T, TStatus> getList) where TStatus : struct
	{
		ResourcesScript script = ResourcesScript;
		EnterGUI(item.Enabled, selected);
		bool result = false;
		if(Button(user.DisplayName, 
		          selected ? script.UserButtonSelectedStyle : script.UserButtonUnselectedStyle, 
		          selected, Buttons.O, KeyCode.Return, GUILayout.Width(752), GUILayout.Height(96)) > 0){
			item.PerformClick();
			result = true;
		}
		Rect lastRect = GUILayoutUtility.GetLastRect();
		GUI.BeginGroup(lastRect);
		// A user whose Tag is not yet a UserTag draws without a thumbnail until GetThumbnail fills
		// it in.
		UserTag d = user.Tag as UserTag;
		Texture2D thumbnail = d == null ? null : d.Thumbnail;
		GUI.Label(new Rect(0f, 0f, 96, 96), thumbnail, script.UserSmallThumbnailStyle);
		if(selected){
			GUI.Label(new Rect(lastRect.width - 16, 0, 16, 96), string.Empty, script.UserButtonSelectedAccentStyle);
		}
		Texture2D image = GetImage(status);
		if(image != null){
			GUI.Label(new Rect(lastRect.width - image.width - 40, 0, image.width + 20, image.height + 20), image, script.FriendStatusStyle);
		}
		GUI.EndGroup();
		LeaveGUI();
		return result;
	}

	/// <summary>
	/// Shows "?" when the member list is unknown and caps the display at "999+", which already
	/// applies at exactly 999.
	/// </summary>
	public static void OnMemberCountGUI(Group group)
	{
		ResourcesScript script = ResourcesScript;
		string count;
		if(group.Members == null){
			count = "?";
		}else{
			int n = group.JoinedMemberCount;
			if(n >= 999){
				count = "999+";
			}else{
				count = n.ToString();
			}
		}
		GUILayout.Label(count, script.MemberCountStyle, GUILayout.Height(120));
	}

	/// <summary>
	/// The publicity image is the background. The owner icon (84 high) sits above the membership
	/// status icon (36 high).
	/// </summary>
	public static void OnGroupStatusGUI(Group group)
	{
		ResourcesScript script = ResourcesScript;
		GUILayout.BeginVertical(GetImage(group.Permission), script.GroupStatusStyle, GUILayout.Width(120), GUILayout.Height(120));
		GUILayout.BeginHorizontal();
		GUILayout.Label(GetOwnerImage(group.IsOwner), script.OwnerStyle, GUILayout.Width(120), GUILayout.Height(84));
		GUILayout.EndHorizontal();
		GUILayout.Label(GetImage(group.MemberStatus), script.MemberStatusStyle, GUILayout.Width(120), GUILayout.Height(36));
		GUILayout.EndVertical();
	}

	/// <summary>
	/// Returns true when the name is clicked or, for the selected row, on gamepad O during Repaint
	/// or a Return KeyDown. The caller opens the group.
	/// </summary>
	public static bool OnGroupGUI(Group group, bool selected)
	{
		bool result = false;
		ResourcesScript script = ResourcesScript;
		EnterGUI(true, selected);
		GUILayout.BeginHorizontal(script.GroupButtonStyle, GUILayout.Height(120));
		OnGroupStatusGUI(group);
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		if(GUILayout.Button(group.Name, 
		                    selected ? script.GroupButtonNameSelectedStyle : script.GroupButtonNameStyle, 
		                    GUILayout.Width(512), GUILayout.Height(72)))
		{
			result = true;
		}

		string messageBody = string.Empty;
		if(group.Message != null && group.Message.Body != null)
		{
			messageBody = group.Message.Body;
		}

		GUILayout.Label(messageBody, script.LastGroupMessageText, GUILayout.Width(512), GUILayout.Height(48));
		GUILayout.EndVertical();
		OnMemberCountGUI(group);
		GUILayout.Label(string.Empty, selected ? script.GroupButtonSelectedStyle : script.GroupButtonUnselectedStyle, GUILayout.Width(16), GUILayout.Height(120));
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		if(selected)
		{
			DrawButton(Buttons.O);
			if((Event.current.type == EventType.Repaint 
			    && GUI.enabled 
			    && ResourcesScript.GetButtonDown(Buttons.O))
			   || (GUI.enabled && GetKey(KeyCode.Return)))
			{
				result = true;
			}
		}
		GUILayout.EndHorizontal();
		LeaveGUI();
		return result;
	}

	public static User User { get; set; }
	public static Friend Friend { get; set; }

	/// <summary>
	/// Loads a cached thumbnail from streaming assets at
	/// cache/&lt;type&gt;/&lt;id&gt;.cosv/thumbnail and passes it to result at 150x150.
	/// </summary>
	public static System.Collections.IEnumerator LoadThumbnailCoroutine(string type, DocumentLink link, System.Action<Texture2D> result)
	{
		string path = CobittoLoaderScript.GetStreamingAssetsPath() + "cache/" + type + "/" + link.Id + ".cosv/thumbnail";
		WWW www = new WWW(path);
		yield return www;
		using(MemoryStream stream = new MemoryStream(www.bytes))
		{
			result(LoadCachedThumbnailImage(stream).Resize(150, 150).ToTexture2D());
		}
	}

	/// <summary>
	/// Same as above with a caller-chosen size.
	/// </summary>
	public static System.Collections.IEnumerator LoadThumbnailCoroutine(string type, DocumentLink link, int width, int height, System.Action<Texture2D> result)
	{
		string path = CobittoLoaderScript.GetStreamingAssetsPath() + "cache/" + type + "/" + link.Id + ".cosv/thumbnail";
		WWW www = new WWW(path);
		yield return www;
		using(MemoryStream stream = new MemoryStream(www.bytes))
		{
			result(LoadCachedThumbnailImage(stream).Resize(width, height).ToTexture2D());
		}
	}
	
	/// <summary>
	/// Format: two Int32 values (width, height) followed by width * height * 4 bytes of RGBA. A
	/// 150x150 image is an 8-byte header plus 90000 bytes.
	/// </summary>
	public static Image LoadCachedThumbnailImage(Stream stream)
	{
		using(BinaryReader reader = new BinaryReader(stream))
		{
			int width = reader.ReadInt32();
			int height = reader.ReadInt32();
			return new Image{ Width = width, Height = height, Format = Format.Rgba32, Data = reader.ReadBytes(width * height * 4) };
		}
	}
	
	/// <summary>
	/// Clamps a negative index to 0, leaves an out-of-range index alone, and keeps the current item
	/// if it is a stop at this level. Otherwise it moves by step until it lands on a stop.
	/// </summary>
	public static void ResetSelection(List<ItemFolder> menuItems, ref int menuSelectedIndex, int step, int stopLevel)
	{
		LogMenu(menuItems, menuSelectedIndex, step, stopLevel);
		if(menuSelectedIndex < 0) menuSelectedIndex = 0;
		if(menuSelectedIndex >= menuItems.Count) return;
		if(menuItems[menuSelectedIndex].TestStop(stopLevel)) return;
		MoveSelection(menuItems, ref menuSelectedIndex, step, stopLevel);
	}
	
	/// <summary>
	/// Moves one item at a time in the direction of step until |step| stop items have been passed
	/// or Count moves are used up. Wrapping keeps the column of a grid whose width is |step|.
	/// </summary>
	public static void MoveSelection(List<ItemFolder> menuItems, ref int menuSelectedIndex, int step, int stopLevel)
	{
		LogMenu(menuItems, menuSelectedIndex, step, stopLevel);
		if(menuSelectedIndex < 0) return;
		// An index past the end is first pulled back to the last item.
		if(menuSelectedIndex >= menuItems.Count)
		{
			menuSelectedIndex = Math.Max(0, menuItems.Count - 1);
			if(menuSelectedIndex >= menuItems.Count) return;
		}
		if(step == 0) return;
		int remain = Math.Abs(step);
		for(int loop = 0, i = 0; i < menuItems.Count && loop < remain; i++)
		{
			menuSelectedIndex += Math.Sign(step);
			if(menuSelectedIndex < 0)
			{
				// Backward wrap to the same column: Count 7, step -3, index -1 gives -1 + 9 = 8,
				// which is past the end, so 8 - 3 = 5.
				menuSelectedIndex += (menuItems.Count + remain - 1) / remain * remain;
				if(menuSelectedIndex >= menuItems.Count)
				{
					menuSelectedIndex -= remain;
				}
			}else if(menuSelectedIndex >= menuItems.Count){
				// Forward wrap to the same column: Count 7, step 3, index 7 gives 7 % 3 = 1.
				menuSelectedIndex %= Math.Abs(step);
				if(menuSelectedIndex >= menuItems.Count)
				{
					menuSelectedIndex = 0; 
				}
			}
			if(menuItems[menuSelectedIndex].TestStop(stopLevel))
			{
				++loop;
			}
		}
	}
	
	[System.Obsolete]
	public static void OnMenuGUI(List<ItemFolder> menuItems, ref int menuSelectedIndex)
	{
		ResourcesScript script = ResourcesScript;
		if(script == null)
		{
			return;
		}
		GUILayout.BeginHorizontal();

		if(Button("<", true, Buttons.DPL, KeyCode.LeftArrow, GUILayout.Width(32), GUILayout.Height(64)) > 0 
		   || GetKey(KeyCode.LeftArrow))
		{
			if(--menuSelectedIndex < 0)
			{
				menuSelectedIndex = menuItems.Count - 1;
			}
		}

		int old = menuSelectedIndex;
		int i = 0;
		menuItems.ForEach(item =>{
			bool itemSelected = old == i;
			if(item.Style != null)
			{
				if(Button(item.GetStyle(itemSelected), itemSelected, Buttons.Y, KeyCode.Y, GUILayout.Width(64), GUILayout.Height(64)) > 0 
				   || Input.GetKey(KeyCode.Y))
				{
					item.PerformClick();
				}
			}
			else if(Button((item.Name ?? string.Empty), itemSelected, Buttons.Y, KeyCode.Y, GUILayout.Width(64), GUILayout.Height(64)) > 0 
			   || Input.GetKey(KeyCode.Y))
			{
				item.PerformClick();
			}
			++i;
		});

		if(Button(">", true, Buttons.DPR, KeyCode.RightArrow, GUILayout.Width(32), GUILayout.Height(64)) > 0 
		   || GetKey(KeyCode.RightArrow))
		{
			if(++menuSelectedIndex >= menuItems.Count)
			{
				menuSelectedIndex = 0;
			}
		}

		GUILayout.EndHorizontal();

	}

	/// <summary>
	/// True only on KeyDown events while the key is held, so layout and repaint passes do not
	/// trigger it, though OS key repeat can.
	/// </summary>
	public static bool GetKey(KeyCode key)
	{
		return Event.current.type == EventType.KeyDown && Input.GetKey(key);
	}

	public static bool DebugMenu = false;

	/// <summary>
	/// Logs the selection state only when DebugMenu is set and the index is in range.
	/// </summary>
	public static void LogMenu(List<ItemFolder> menuItems, int menuSelectedIndex, int step, int stopLevel)
	{
		if(DebugMenu && menuSelectedIndex >= 0 && menuSelectedIndex < menuItems.Count)
		{
			Log(string.Format("Menu Selection: select={0}, count={1}, step={2} : {3}, {4}", 
			                  menuSelectedIndex, menuItems.Count, step, menuItems[menuSelectedIndex].Stop, stopLevel));
		}
	}

	/// <summary>
	/// A 3x3 grid of arrow buttons at (1536, 200). Up and down move by a whole row (columns, at
	/// least 1) at stop level 2. Left and right move by one item at stop level 1.
	/// </summary>
	static void OnArrowGUI(List<ItemFolder> menuItems, ref int menuSelectedIndex, int columns)
	{
		ResourcesScript script = ResourcesScript;
		bool gui = GUI.enabled;
		bool gpe = true;
		
		GUILayout.BeginArea(new Rect(1536, 200, 0, 0), script.ArrowAreaStyle);
		GUILayout.BeginVertical();
		
		Buttons bU = gpe ? Buttons.DPU : Buttons.None;
		Buttons bD = gpe ? Buttons.DPD : Buttons.None;
		Buttons bL = gpe ? Buttons.DPL : Buttons.None;
		Buttons bR = gpe ? Buttons.DPR : Buttons.None;
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty, GUILayout.Width(ListArrowWidth), GUILayout.Height(ListArrowHeight));
		if(Button("<UP>", gui, bU, KeyCode.UpArrow, GUILayout.Width(ListArrowWidth), GUILayout.Height(ListArrowHeight)) != 0){
			MoveSelection(menuItems, ref menuSelectedIndex, -Math.Max(1, columns), 2);
		}
		GUILayout.Label(string.Empty, GUILayout.Width(ListArrowWidth), GUILayout.Height(ListArrowHeight));
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if(Button("<LEFT>", gui, bL, KeyCode.LeftArrow, GUILayout.Width(ListArrowWidth), GUILayout.Height(ListArrowHeight)) != 0){
			MoveSelection(menuItems, ref menuSelectedIndex, -1, 1);
		}
		GUILayout.Label(string.Empty, GUILayout.Width(ListArrowWidth), GUILayout.Height(ListArrowHeight));
		if(Button("<RIGHT>", gui, bR, KeyCode.RightArrow, GUILayout.Width(ListArrowWidth), GUILayout.Height(ListArrowHeight)) != 0){
			MoveSelection(menuItems, ref menuSelectedIndex, 1, 1);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty, GUILayout.Width(ListArrowWidth), GUILayout.Height(ListArrowHeight));
		if(Button("<DOWN>", gui, bD, KeyCode.DownArrow, GUILayout.Width(ListArrowWidth), GUILayout.Height(ListArrowHeight)) != 0){
			MoveSelection(menuItems, ref menuSelectedIndex, Math.Max(1, columns), 2);
		}
		GUILayout.Label(string.Empty, GUILayout.Width(ListArrowWidth), GUILayout.Height(ListArrowHeight));
		GUILayout.EndHorizontal();

		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	/// <summary>
	/// Selected rows use the focused variant of the shared button style.
	/// </summary>
	public static GUIStyle GetDefaultButtonStyle(bool focused)
	{
		ResourcesScript script = Core.ResourcesScript;
		return focused ? script.ButtonFocusedStyle : script.ButtonStyle;
	}

	public static void PerformClick(ItemFolder item)
	{
		item.PerformClick();
	}

	/// <summary>
	/// Any input device counts as activation and runs the item's click.
	/// </summary>
	public static bool OnDefaultClickableGUI(ItemFolder item, bool selected)
	{
		bool result = OnDefaultGUI(item, selected, Buttons.O, KeyCode.Return) != InputDeviceType.None;
		if(result)
		{
			PerformClick(item);
		}
		return result;
	}

	/// <summary>
	/// One saved slot only: a second EnterGUI before LeaveGUI overwrites the saved state, so the
	/// pair cannot be nested.
	/// </summary>
	static bool oldEnabled;
	static Color oldColor;
	/// <summary>
	/// Can disable but never re-enable the GUI. Disabled controls are tinted grey. A selected
	/// control pulses once per second by plus or minus 0.15, shifted down by 0.15 when enabled,
	/// giving a brightness change from -0.3 to 0.
	/// </summary>
	public static void EnterGUI(bool enabled, bool selected)
	{
		oldEnabled = GUI.enabled;
		oldColor = GUI.color;

		if(GUI.enabled) GUI.enabled = enabled;
		Color color = GUI.enabled ? oldColor : new Color(0.5f, 0.5f, 0.5f, 2);
		if(oldEnabled && selected)
		{
			float level = Mathf.Sin(DateTime.Now.Millisecond / 1000f * 2 * Mathf.PI) * 0.15f;
			if(enabled) level -= 0.15f;
			color.r += level;
			color.g += level;
			color.b += level;
		}
		GUI.color = color;
	}

	public static void LeaveGUI()
	{		
		GUI.enabled = oldEnabled;
		GUI.color = oldColor;
	}

	public static float ListItemWidth = 706f;
	public static float ListItemHeight = 96f;
	public static float ListItemMinimumWidth = 300f;

	/// <summary>
	/// Items with a Rect are drawn at that absolute position, and others through GUILayout using
	/// the item size or the list defaults. A width of 0 means fit to the text, with a minimum of
	/// 300.
	/// </summary>
	public static InputDeviceType OnDefaultGUI(ItemFolder item, bool selected, Buttons button, KeyCode key)
	{
		InputDeviceType click = InputDeviceType.None;
		bool oldEnabled = GUI.enabled;
		EnterGUI(item.Enabled, selected);
		if(item.Rect != null)
		{
			if(item.Style != null)
			{
				click |= Button(item.Rect.Value, item.GetStyle(selected), selected, button, key);
			}
			else
			{
				click |= Button(item.Rect.Value, (item.Name ?? string.Empty), Core.GetDefaultButtonStyle(selected), selected, button, key);
			}
		}else{
			if(item.Style != null)
			{
				click |= Button((item.GetStyle(selected)), selected, button, key, GUILayout.Width(item.Width ?? Core.ListItemWidth), GUILayout.Height(item.Height ?? Core.ListItemHeight));
			}
			else
			{
				float w = item.Width ?? Core.ListItemWidth;
				GUIStyle s = Core.GetDefaultButtonStyle(selected);
				if(w == 0){
					w = Mathf.Max(s.CalcSize(new GUIContent{ text = item.Name ?? string.Empty }).x, Core.ListItemMinimumWidth);
				}
				click |= Button((item.Name ?? string.Empty), s,
					selected, button, key, GUILayout.Width(w), GUILayout.Height(item.Height ?? Core.ListItemHeight));
			}
		}
		LeaveGUI();
		return click;
	}

	/// <summary>
	/// While the list's selection is elsewhere, the close item is drawn highlighted and listens for
	/// A or Escape. A pointer click closes at once, while keyboard or gamepad only move the
	/// selection onto it, so a second press closes. Once selected, it behaves as a normal item, and
	/// A or Escape also closes.
	/// </summary>
	public static bool CloseGUI(ItemList list, int index, ItemFolder item, bool selected)
	{
		if(GUI.enabled && list.Items.Count > 0 && list.SelectedIndex != index)
		{
			InputDeviceType clicked = OnDefaultGUI(item, true, Buttons.A, KeyCode.Escape);
			if(clicked != InputDeviceType.None)
			{
				selected = true;
				if((clicked & InputDeviceType.Pointer) != InputDeviceType.None)
				{
					PerformClick(item);
				}
			}
		}
		else if(OnDefaultClickableGUI(item, selected))
		{
			selected = true;
		}
		else if(TestButton(Buttons.A, KeyCode.Escape) != InputDeviceType.None)
		{
			Debug.Log("Close clicked (by Cancel Input): " + item.Click);
			PerformClick(item);
			selected = true;
		}
		return selected;
	}

	/// <summary>
	/// Lays out items in rows of columns. Five items in 2 columns give 3 rows, the last holding one
	/// item. With columns 0, every item is drawn in one pass without horizontal groups. The
	/// selection moves to any item whose GUI returns true.
	/// </summary>
	public static void OnListGUIDirect(ItemList list, int columns = 1)
	{
		ResourcesScript script = ResourcesScript;
		if(script == null)
		{
			return;
		}
		List<ItemFolder> menuItems = list.Items;
		OnArrowGUI(menuItems, ref list.SelectedIndex, columns);

		int i = 0;
		List<ItemFolder> c = menuItems;
		int r = columns > 0 ? (menuItems.Count + columns - 1) / columns : c.Count;
		int k = columns > 0 ? columns : r;
		for(int row = 0; row < r; ++row)
		{
			if(i >= c.Count)
				break;
			if(columns > 0)
			{
				GUILayout.BeginHorizontal();
			}
			for(int x = 0; x < k; ++x)
			{
				if(i >= c.Count)
				{
					break;
				}
				ItemFolder item = c[i];
				// IsCollapsed items are skipped without using a column slot, through --x, so the
				// visible items still fill each row.
				if(item.IsCollapsed == null || !item.IsCollapsed())
				{
					bool itemSelected = list.SelectedIndex == i;
					if(item.ListGUI != null)
					{
						if(item.ListGUI(list, i, item, itemSelected)){
							list.SelectedIndex = i;
						}
					}
					else if(item.GUI != null)
					{
						if(item.GUI(item, itemSelected)){
							list.SelectedIndex = i;
						}
					}
					else
					{
						if(Core.OnDefaultClickableGUI(item, itemSelected)){
							list.SelectedIndex = i;
						}
					}
				}
				else
				{
					--x;
				}
				++i;
			}
			if(columns > 0)
			{
				GUILayout.EndHorizontal();
			}
		}
	}
	
	/// <summary>
	/// Header state. The rect's x is 1920 - 654 * HeaderPosition, so 0 puts the header just off the
	/// right edge and 1 puts it flush right at 1266.
	/// </summary>
	public static ItemFolder Header;
	public static ItemFolder NextHeader;
	public static float HeaderFade = 0;
	public static float HeaderPosition = 0;
	public static Rect HeaderRect = new Rect(0f, 38f, 654f, 72f);

	/// <summary>
	/// Only stores the next header. Header itself is not changed here.
	/// </summary>
	public static void ShowHeader(GUIContent content)
	{
		NextHeader = new ItemFolder(2){ Name = content == null ? string.Empty : content.text };
	}

	public static void OnHeaderGUI()
	{
		// Depth 500 places the header behind controls with lower depth values.
		GUI.depth = 500;
		ItemFolder header = Header;
		ResourcesScript script = ResourcesScript;
		Rect rect = new Rect(Width - HeaderRect.width * HeaderPosition, HeaderRect.yMin, HeaderRect.width, HeaderRect.height);
		if(header != null)
		{
			GUI.Box(rect, header.Name, script.HeaderStyle);
		}
		else
		{
			// Without a header, the loaded scene's name is shown.
			GUI.Box(rect, Application.loadedLevelName, script.HeaderStyle);
		}
	}

	/// <summary>
	/// If any other instance of T exists, the given behaviour's whole GameObject is destroyed at
	/// once and true is returned, so the caller should stop using it.
	/// </summary>
	public static bool AvoidDuplication<T>(T behaviour) where T : MonoBehaviour
	{
		UnityEngine.Object[] behaviours = UnityEngine.Object.FindObjectsOfType(typeof(T));
		foreach(T i in behaviours)
		{
			if(i != behaviour)
			{
				UnityEngine.Object.DestroyImmediate(behaviour.gameObject);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Users waiting for a thumbnail download. ProcessUserLoading fills and drains this list under
	/// a lock.
	/// </summary>
	static readonly List<User> loadingUsers = new List<User>();
	public static GameObject Camera = null;
	static Vector3 cameraRotation = default(Vector3);
	/// <summary>
	/// Camera tilt is limited to plus or minus 10 degrees on both axes.
	/// </summary>
	static Vector3 cameraRotationLimit = new Vector3(10, 10, 0);

	/// <summary>
	/// Chooses the first profile image that is at least 256 on either axis when the original size
	/// is wanted, and otherwise the first image under 256 on both. The result is written into a 1x1
	/// texture that LoadImageIntoTexture resizes.
	/// </summary>
	static System.Collections.IEnumerator GetThumbnailCoroutine(User user)
	{
		UserTag tag = (UserTag)user.Tag ?? new UserTag();
		Texture2D thumbnail = new Texture2D(1, 1);
		ImageLink image = tag.UseOriginalSize ? user.Profile.Images.FirstOrDefault(i => i.DisplaySize.x >= 256 || i.DisplaySize.y >= 256) : user.Profile.Images.FirstOrDefault(i => i.DisplaySize.x < 256 && i.DisplaySize.y < 256);
		// A profile without an image of that size keeps the blank thumbnail.
		if(image != null)
		{
			Debug.Log("GetThumbnailCoroutine: " + image.Link);
			WWW www = new WWW(image.Link);
			yield return www;
			www.LoadImageIntoTexture(thumbnail);
		}
		tag.Thumbnail = thumbnail;
		Debug.Log(string.Format("GetThumbnailCoroutine {0}: {1}x{2}", user.AccountName, tag.Thumbnail.width, tag.Thumbnail.height));
		// Tells listeners, such as list rows, that the tag now holds a thumbnail.
		if(user.TagChanged != null) user.TagChanged(user);
	}

	/// <summary>
	/// With avatars disabled, the message gets an empty tag. A null account name is only logged.
	/// </summary>
	public static void GetThumbnail(Message message)
	{
		if(message.AccountName == null)
		{
			Log("Message.AccountName is null.");
		}
		else if(!AvatarEnabled){
			message.Tag = new UserTag();
		}
	}

	public static void GetThumbnail(Member member)
	{
		if(member.User == null)
		{
			Log("Member.User is null.");
		}
		else
		{
			GetThumbnail(member.User);
		}
	}

	public static void GetThumbnail(Friend friend)
	{
		if(friend.User == null)
		{
			Log("Friend.User is null.");
		}
		else
		{
			GetThumbnail(friend.User);
		}
	}

	/// <summary>
	/// With avatars disabled, the tag is set in a queued task, with the default user image only for
	/// original-size requests. Otherwise the tag is created at once and the user waits in
	/// loadingUsers for ProcessUserLoading.
	/// </summary>
	public static void GetThumbnail(User user, bool originalSize = false)
	{
		if(user == null)
		{
			return;
		}
		if(!AvatarEnabled)
		{
			EnqueueTask(()=>{
				user.Tag = new UserTag{ UseOriginalSize = originalSize, Thumbnail = originalSize ? ResourcesScript.DefaultUserImage : null };
				if(user.TagChanged != null) user.TagChanged(user);
			});
		}
		else
		{
			lock(loadingUsers)
			{
				user.Tag = new UserTag{ UseOriginalSize = originalSize };
				loadingUsers.Add(user);
			}
		}
	}

	/// <summary>
	/// Starts one download coroutine per waiting user on the given behaviour and empties the list,
	/// so the downloads stop if that behaviour's object is destroyed.
	/// </summary>
	public static void ProcessUserLoading(MonoBehaviour behaviour)
	{
		lock(loadingUsers)
		{
			loadingUsers.ForEach(user =>{
				behaviour.StartCoroutine(GetThumbnailCoroutine(user));
			});
			loadingUsers.Clear();
		}
	}

	public static void SetExistingCameraCrane()
	{
		Camera = GameObject.Find("Camera Crane");
	}

	/// <summary>
	/// Stick x turns yaw and stick y turns pitch. Each call adds the input, clamps to the limit and
	/// decays by 10%, so a held stick value of 1 settles at 9 degrees, since (9 + 1) * 0.9 = 9.
	/// </summary>
	public static void HandleCameraControlInput()
	{
		if(Camera == null)
		{
			return;
		}
		float x = ResourcesScript.GetAxis(Axes.RSX);
		float y = ResourcesScript.GetAxis(Axes.RSY);
		cameraRotation.x += y;
		cameraRotation.y += x;
		cameraRotation.x = Mathf.Clamp(cameraRotation.x, -cameraRotationLimit.x, cameraRotationLimit.x);
		cameraRotation.y = Mathf.Clamp(cameraRotation.y, -cameraRotationLimit.y, cameraRotationLimit.y);
		cameraRotation *= 0.9f;
		Camera.transform.localRotation = Quaternion.Euler(cameraRotation);
	}
	
	/// <summary>
	/// Opens the profile scene for the signed-in user with status Me.
	/// </summary>
	public static void ShowMyProfile()
	{
		ShowProfile(new Friend{ User = Client.User, Id = Client.User == null ? Guid.Empty : Client.User.Id, Status = FriendStatus.Me });
	}

	/// <summary>
	/// Builds a temporary User and Friend from the member data so the profile scene reads the same
	/// static fields in both cases.
	/// </summary>
	public static void ShowProfile(Member member, Profile profile)
	{
		User user = new User
		{
			Id = member.Id, DisplayName = member.Name, AccountName = member.AccountName, Profile = profile
		};
		Friend friend = new Friend
		{
			User = user, Id = member.Id, Status = member.FriendStatus
		};
		ShowProfile(friend);
	}

	/// <summary>
	/// Sets the static Friend and User before loading, since the profile scene reads them.
	/// </summary>
	public static void ShowProfile(Friend friend)
	{
		Friend = friend;
		ShowProfile(friend.User);
	}

	public static void ShowProfile(User user)
	{
		User = user;
		PushLevel("Profile");
	}

	/// <summary>
	/// Navigation stack of scene names, locked because it may be read from other threads.
	/// </summary>
	static List<string> levels = new List<string>();

	public static bool HasParentLevel(string name)
	{
		lock(levels)
		{
			return levels.Contains(name);
		}
	}

	/// <summary>
	/// The name is recorded only if Application.isLoadingLevel reports a load in progress. An
	/// exception is logged and also pauses the editor through Debug.Break.
	/// </summary>
	public static void PushLevel(string name)
	{
		try
		{
	    	Application.LoadLevel(name);
			if(Application.isLoadingLevel)
			{
				lock(levels)
				{
					levels.Add(name);
				}
			}
			LogLevels();
	  	}catch(Exception ex){
	    	Log(ex);
			Debug.Break();
	  	}
	}
	
	/// <summary>
	/// With a name found in the stack, everything above its last occurrence is removed: [Top,
	/// Groups, Group, Profile] with "Groups" becomes [Top, Groups]. An unknown name resets the
	/// stack to just that name. Null drops the top entry. The new top, or "Top" when empty, is then
	/// loaded.
	/// </summary>
	public static void PopLevel(string name = null)
	{
	  	try
		{
			lock(levels)
			{
		    	if(name == null)
				{
					if(levels.Count > 0)
						levels.RemoveAt(levels.Count - 1);
				}
				else
				{
					int index = levels.FindLastIndex(item =>item == name);
					if(index < 0)
					{
						levels.Clear();
						levels.Add(name);
					}
					else
					{
						++index;
						levels.RemoveRange(index, levels.Count - index);
					}
				}
				LogLevels();
			}
			string lastLevel = levels.LastOrDefault() ?? "Top";
			Application.LoadLevel(lastLevel);
	  	}catch(Exception ex){
	    	Log(ex);
	  	}
	}

	static void LogLevels()
	{
		System.Text.StringBuilder text = new System.Text.StringBuilder();
		text.Append("Levels: ");
		levels.ForEach(item =>{
			text.AppendFormat("[");
			text.AppendFormat(item);
			text.AppendFormat("]");
		});
		Debug.Log(text.ToString());
	}

	/// <summary>
	/// On Android, streaming assets sit inside the APK, so a jar URL into its assets folder is
	/// built. Other platforms use the regular folder path with a trailing slash.
	/// </summary>
	public static string GetStreamingAssetsPath()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			return "jar:file://" + Application.dataPath + "!/assets/";
		}
		return Application.streamingAssetsPath + "/";
	}

	static bool UseServerCertificateValidationCallback = true;
	
	/// <summary>
	/// Prepares the client before each sign-in: the lowercase platform name, 15000 ms for all four
	/// timeouts, the server URI from preferences (with a built-in default) and the bundled CA
	/// certificate files. Errors loading the certificates are only logged.
	/// </summary>
	public static void InitializeServerSettings()
	{
		Client.SetPlatform(Application.platform.ToString().ToLower());
		int timeout = 1000 * 15;
		Client.DownloadRequestTimeoutMilliseconds = timeout;
		Client.DownloadReadWriteTimeoutMilliseconds = timeout;
		Client.UploadRequestTimeoutMilliseconds = timeout;
		Client.UploadReadWriteTimeoutMilliseconds = timeout;
		ItemManagerClient.ServerUri = PlayerPrefs.GetString("Server", "https://improd.cyvanix.com/");
		Debug.Log(ItemManagerClient.ServerUri);
		try
		{
			Cert.MonoCertificates.Add(GetStreamingAssetsPath() + "GeoTrust_Global_CA.pem", false);
			Cert.MonoCertificates.Add(GetStreamingAssetsPath() + "GeoTrust_Primary_CA.pem", false);
			Cert.MonoCertificates.Add(GetStreamingAssetsPath() + "RapidSSL_CA_bundle.pem", true);
		}catch(Exception ex){
			Log(ex);
		}
		if(UseServerCertificateValidationCallback)
		{
			// Replaces the process-wide validation callback. Any certificate with policy errors is
			// rejected, and otherwise only the four listed subject strings are accepted.
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => {
				if(certificate == null || sslPolicyErrors != SslPolicyErrors.None)
				{
					return false;
				}
				Debug.Log(certificate.Subject);	
				switch(certificate.Subject)
				{
				case "CN=*.cyvanix.com, OU=Domain Control Validated - RapidSSL(R), OU=See www.rapidssl.com/resources/cps (c)13, OU=GT10409568, OID.2.5.4.5=UH8UMz-P/L6B5SNwvjgJfG8jeSIaD9xo":
				case "CN=*.cyvanix.com, OU=Domain Control Validated - RapidSSL(R), OU=See www.rapidssl.com/resources/cps (c)13, OU=GT10409568, OID.2.5.4.5=/x5GC/9xwW1uiAXRaQ9UOC6maG1PA5SA":
				case "CN=imdev.cyvanix.com, OU=Domain Control Validated - RapidSSL(R), OU=See www.rapidssl.com/resources/cps (c)13, OU=GT56217656, OID.2.5.4.5=iuUYlEepAEwPpRYPuHKJCh9BTHlGTZ7j":
				case "CN=improd.cyvanix.com, OU=Domain Control Validated - RapidSSL(R), OU=See www.rapidssl.com/resources/cps (c)13, OU=GT20553973, OID.2.5.4.5=zqWcapiurTH-0981yDTgedbBjWPzMLZ4":
					Debug.Log(certificate.GetPublicKeyString());
					return true;
				default:
					return false;
				}
			};
		}
	}
	
	/// <summary>
	/// Reapplies the font sizes and the uniform scale on each call. Both axes use the height ratio,
	/// so on a 2560x1080 screen the scale is 1 and the 1920-wide layout leaves 640 pixels on the
	/// right.
	/// </summary>
	public static void SetGUIMatrix()
	{
		InitializeGUISettings();
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, GetGUIScale());
	}

	public static Vector3 GetGUIScale()
	{
		float ratio = Screen.height / Height;
		return new Vector3(ratio, ratio, 1);
	}

	/// <summary>
	/// Account names are limited to 16 characters, FrenbeeNameMaximumLength.
	/// </summary>
	public static string AccountNameField(string text, ref bool selected, bool editable, GUIStyle style, params GUILayoutOption[] options)
	{
		return TextArea(text, ref selected, editable, FrenbeeNameMaximumLength, false, false, style, options);
	}

	/// <summary>
	/// Allows up to 256 characters so that email addresses fit.
	/// </summary>
	public static string AccountNameOrEmailAddressField(string text, ref bool selected, bool editable, GUIStyle style, params GUILayoutOption[] options)
	{
		return TextArea(text, ref selected, editable, 256, false, false, style, options);
	}
	
	/// <summary>
	/// Masked input, limited to 16 characters.
	/// </summary>
	public static string PasswordField(string text, ref bool selected, bool editable, GUIStyle style, params GUILayoutOption[] options)
	{
		return TextArea(text, ref selected, editable, FrenbeeNameMaximumLength, true, false, style, options);
	}
	
	/// <summary>
	/// List form: the field counts as selected when index equals selectedIndex, and selecting it
	/// updates selectedIndex.
	/// </summary>
	public static string TextArea(string text, int index, ref int selectedIndex, bool editable, int maxLength, bool secure, bool multiline, GUIStyle style, params GUILayoutOption[] options)
	{
		bool selected = index == selectedIndex;
		string result = TextArea(text, ref selected, editable, maxLength, secure, multiline, style, options);
		if(selected) selectedIndex = index;
		return result;
	}

	/// <summary>
	/// Line breaks are stripped only when the text changed and the field is single-line.
	/// </summary>
	public static string TextArea(string text, ref bool selected, bool editable, int maxLength, bool secure, bool multiline, GUIStyle style, params GUILayoutOption[] options)
	{
		string result = TextAreaInternal(null, text, ref selected, editable, maxLength, secure, style, options);
		if(result != text && !multiline){
			result = result.Replace("\r", string.Empty).Replace("\n", string.Empty);
		}
		return result;
	}

	public static string TextArea(Rect rect, string text, ref bool selected, bool editable, int maxLength, bool secure, bool multiline, GUIStyle style)
	{
		string result = TextAreaInternal(rect, text, ref selected, editable, maxLength, secure, style);
		if(result != text && !multiline){
			result = result.Replace("\r", string.Empty).Replace("\n", string.Empty);
		}
		return result;
	}
	
	/// <summary>
	/// Truncates again after editing, so the result never exceeds 16 characters.
	/// </summary>
	static string PasswordFieldInternal(string text, ref bool selected, bool editable, GUIStyle style, params GUILayoutOption[] options)
	{
		text = TextAreaInternal(null, text, ref selected, editable, FrenbeeNameMaximumLength, true, style, options);
		if(text.Length > FrenbeeNameMaximumLength) text = text.Substring(0, FrenbeeNameMaximumLength);
		return text;
	}
	
	static string PasswordFieldInternal(Rect rect, string text, ref bool selected, bool editable, GUIStyle style)
	{
		text = TextAreaInternal(rect, text, ref selected, editable, FrenbeeNameMaximumLength, true, style);
		if(text.Length > FrenbeeNameMaximumLength) text = text.Substring(0, FrenbeeNameMaximumLength);
		return text;
	}

	/// <summary>
	/// One on-screen keyboard shared by every text field. Opening a new one deactivates the
	/// previous one.
	/// </summary>
	static TouchScreenKeyboard keyboard;

	/// <summary>
	/// The field is a button showing the text, or one '*' per character when secure. Pressing it
	/// opens the keyboard with the current text. While the field is selected and the keyboard is
	/// active, the keyboard's text is copied back, cut to maxLength, and the keyboard is released
	/// once done.
	/// </summary>
	static string TextAreaInternal(Rect? rect, string text, ref bool selected, bool editable, int maxLength, bool secure, GUIStyle style, params GUILayoutOption[] options)
	{
		GUI.skin.settings.cursorColor = ColorConverter.ToColor (0xffff5a00u);
		string newText = text;
		string secureText = secure ? (new string('*', text.Length)) : text;
		bool request;
		if(rect == null)
		{
			request = Button (secureText, style, selected, Buttons.O, KeyCode.Return, options) != InputDeviceType.None;
		}
		else
		{
			request = Button(rect.Value, secureText, style, selected, Buttons.O, KeyCode.Return) != InputDeviceType.None;
		}
		if(request)
		{
			if(editable)
			{
				if(keyboard != null) keyboard.active = false;
				// For secure fields the keyboard opens without autocorrection, single-line, in
				// secure mode.
				keyboard = secure ?
		            TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, false, false, true)
		            : TouchScreenKeyboard.Open(text)
					;
				if(Event.current != null) Event.current.Use();
			}
			selected = true;
		}
		else if(selected && editable && keyboard != null)
		{
			if(keyboard.active)
			{
				newText = keyboard.text;
				if(newText.Length > maxLength) newText = newText.Substring(0, maxLength);
			}
			if(keyboard.done)
			{
				keyboard = null;
			}
		}
		return newText;
	}

	/// <summary>
	/// Content area 1728 wide and 730 high, centred: x = (1920 - 1728) / 2 = 96, starting at y 250.
	/// </summary>
	public static void BeginBody()
	{
		GUILayout.BeginArea(new Rect((Width - 1728) / 2, 250, 1728, BodyHeight));
	}

	public static void EndBody()
	{
		GUILayout.EndArea();
	}

	/// <summary>
	/// False unless the shown user has a profile with an account. Only then are the account names
	/// compared.
	/// </summary>
	public static bool UserIsMine
	{
		get{
			if (User == null || User.Profile == null || User.Profile.Account == null) {
				return false;
			}
			return User.AccountName == AccountName;
		}
	}

	static GameObject wallpaperGameObject;

	/// <summary>
	/// Finds the scene object named "Wallpaper" carrying WallpaperScript, or instantiates the
	/// "Wallpaper" prefab, and caches the result.
	/// </summary>
	private static GameObject GetWallpaperGameObject()
	{
		if(wallpaperGameObject == null)
		{
			UnityEngine.Object[] objects = UnityEngine.Object.FindSceneObjectsOfType(typeof(WallpaperScript));
			UnityEngine.Object wallpaperObject = 
				objects.FirstOrDefault(item =>{ WallpaperScript i = (WallpaperScript)item; return i.gameObject.name == "Wallpaper"; });
			if(wallpaperObject != null){
				wallpaperGameObject = ((WallpaperScript)wallpaperObject).gameObject;
			}
			if(wallpaperGameObject == null)
			{
				wallpaperGameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Wallpaper"));
			}
		}
		return wallpaperGameObject;
	}
	
	public static bool WallpaperVisible
	{
		get{
			return GetWallpaperGameObject().activeSelf;
		}
		set{
			Core.GetWallpaperGameObject().SetActive(value);
		}
	}
	/// <summary>
	/// The avatar world stays hidden while no gender is chosen, whatever value is set.
	/// </summary>
	public static bool WorldVisible
	{
		get{
			return FrenbeeScript.Visible;
		}
		set{
			if(Gender == Gender.None){
				FrenbeeScript.Visible = false;
			}else{
				FrenbeeScript.Visible = value;
			}
		}
	}
	
	/// <summary>
	/// Nesting counter for the busy overlay. It changes only inside queued tasks, so Busy stays
	/// false right after EnterBusy until ProcessTasks runs that task.
	/// </summary>
	static int busyLevel;
	static GameObject busyGameObject;

	/// <summary>
	/// Every EnterBusy must be matched by one LeaveBusy. The overlay hides only when the count
	/// returns to 0.
	/// </summary>
	public static void EnterBusy()
	{
		EnqueueTask(()=>{
			++busyLevel;
      		Debug.Log("EnterBusy: " + busyLevel);
			GameObject go = GetBusyGameObject();
			go.SetActive(true);
		});
	}

	public static bool Busy{
		get{
			return busyLevel > 0;
		}
	}

	public static void LeaveBusy()
	{
		Debug.Log("pre LeaveBusy: " + busyLevel);
		EnqueueTask(()=>{
			--busyLevel;
      		Debug.Log("LeaveBusy: " + busyLevel);
			if(!Busy)
			{
				GameObject go = GetBusyGameObject();
				go.SetActive(false);
			}
		});
	}
	
	/// <summary>
	/// Finds the scene object named "Busy" carrying ProgressScript, or instantiates the "Busy"
	/// prefab, and caches it.
	/// </summary>
	static GameObject GetBusyGameObject()
	{
		if(busyGameObject == null)
		{
			UnityEngine.Object[] objects = UnityEngine.Object.FindSceneObjectsOfType(typeof(ProgressScript));
			UnityEngine.Object busyObject = 
				objects.FirstOrDefault(item =>{ ProgressScript i = (ProgressScript)item; return i.gameObject.name == "Busy"; });
			if(busyObject != null){
				busyGameObject = ((MonoBehaviour)busyObject).gameObject;
			}
			if(busyGameObject == null)
			{
				busyGameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Busy"));
			}
		}
		return busyGameObject;
	}

	/// <summary>
	/// Waits frame by frame until the avatar world reports Ready, then sets the gender before
	/// showing the world, because WorldVisible keeps it hidden while the gender is None. It then
	/// resets the aspects and calls result.
	/// </summary>
	static System.Collections.IEnumerator WaitForReadyToAvatar(Gender gender, Action result)
	{
		GameObject world = null;
		GameObject avatar = null;
		FrenbeeScript script = FrenbeeScript.GetFrenbeeWorldGameObject(ref world);
		FrenbeeScript.GetFrenbeeGameObject("MyAvatar", ref avatar);
		while(!script.Ready)
		{
			yield return new WaitForEndOfFrame();
		}
		Gender = gender;
		WorldVisible = true;
		script.ResetAspects();
		result();
	}

	public static void SetAvatarToDefault(MonoBehaviour behaviour, Gender gender, Action result)
	{
		behaviour.StartCoroutine(WaitForReadyToAvatar(gender, result));
	}

	/// <summary>
	/// Stores UTF-16 bytes as Base64, so "A" (bytes 41 00) is stored as "QQA=".
	/// </summary>
	public static void SaveString(string key, string value)
	{
		string base64 = System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(value));
		PlayerPrefs.SetString(key, base64);
	}

	/// <summary>
	/// A missing key reads as an empty string in PlayerPrefs and so returns string.Empty.
	/// </summary>
	public static string LoadString(string key, string defaultValue)
	{
		string base64 = PlayerPrefs.GetString(key);
		if(base64 == null) return defaultValue;
		if(base64.Length == 0) return string.Empty;
		return System.Text.Encoding.Unicode.GetString(System.Convert.FromBase64String(base64));
	}

	/// <summary>
	/// Loaded from "Name" on first read and cached. The setter writes through to PlayerPrefs.
	/// </summary>
	static string frenbeeName;
	public static string FrenbeeName{
		get{
			if(frenbeeName == null) frenbeeName = LoadString("Name", string.Empty);
			return frenbeeName;
		}
		set{
			frenbeeName = value;
			SaveString("Name", value);
		}
	}
	
	/// <summary>
	/// A tab button drawn with the selected tab style when isCurrentSelection returns true. Its GUI
	/// returns false, so pressing a tab runs its click without moving the list selection.
	/// </summary>
	public static ItemFolder CreateTabItem(string name, IsCurrentSelection isCurrentSelection, Action click, GetHandler<bool> isCollapsed = null)
	{
		return new ItemFolder(2){ 
			Name = name, 
			Click = click, 
			IsCollapsed = isCollapsed,
			GUI = delegate (ItemFolder item, bool selected){
				ResourcesScript script = ResourcesScript;
				if(isCurrentSelection()){
					GUILayout.BeginHorizontal(script.TabSelectedStyle);
					EnterGUI(item.Enabled, selected);
					if(Button(name, script.ButtonSelectedStyle, selected, Buttons.O, KeyCode.Return, GUILayout.Width(Core.ListItemWidth), GUILayout.Height(Core.ListItemHeight)) != 0)
					{
						item.PerformClick();
					}
					LeaveGUI();
					GUILayout.EndHorizontal();
				}else{
					GUILayout.BeginHorizontal(script.TabStyle);
					EnterGUI(item.Enabled, selected);
					if(Button(name, GetDefaultButtonStyle(selected), selected, Buttons.O, KeyCode.Return, GUILayout.Width(Core.ListItemWidth), GUILayout.Height(Core.ListItemHeight)) != 0)
					{
						item.PerformClick();
					}
					LeaveGUI();
					GUILayout.EndHorizontal();
				}
				return false; 
			}
	};
	}

	/// <summary>
	/// Centres the empty-content icon both ways with flexible space, using the cached script field.
	/// </summary>
	public static void OnEmptyContentGUI()
	{
		GUILayout.BeginVertical(script.EmptyContentStyle);
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		Texture2D t = script.EmptyContentIcon;
		GUILayout.Label(t, GUILayout.Width(t.width), GUILayout.Height(t.height));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.EndVertical();
	}

	/// <summary>
	/// Lazy: yields nothing when the list has items, and a single notice item when it is null or
	/// empty.
	/// </summary>
	public static IEnumerable<ItemFolder> CreateNoticeIfEmpty<T>(List<T> items)
	{
		ResourcesScript script = ResourcesScript;
		if(items != null && items.Count > 0) yield break;
		yield return new ItemFolder(0){ Name = TextResource.empty_content, GUI = delegate (ItemFolder item, bool selected){
			OnEmptyContentGUI();
			return false; } };
	}
	/// <summary>
	/// Same as above, but the icon is centred inside the given rect.
	/// </summary>
	public static IEnumerable<ItemFolder> CreateNoticeIfEmpty<T>(Rect rect, List<T> items)
	{
		ResourcesScript script = ResourcesScript;
		if(items != null && items.Count > 0) yield break;
		yield return new ItemFolder(0){ Name = TextResource.empty_content, GUI = delegate (ItemFolder item, bool selected){
			
			GUI.BeginGroup(rect, script.EmptyContentStyle);
			Texture2D t = script.EmptyContentIcon;
			GUI.Label(new Rect((rect.width - t.width) * 0.5f, (rect.height - t.height) * 0.5f, t.width, t.height), t);
			GUI.EndGroup();

			return false; } };
	}

	/// <summary>
	/// Wraps a pager drawing callback as a list item that never takes the selection.
	/// </summary>
	public static IEnumerable<ItemFolder> CreatePagerItems(Action pagerGUI)
	{
		yield return new ItemFolder(0){ GUI = delegate (ItemFolder item, bool selected){
			pagerGUI();
			return false; } };
	}

	public static DateTime LastNotification
	{
		get{
			return Settings.GetDateTime("LastNotification");
		}
		set{
			Settings.SetDateTime("LastNotification", value);
		}
	}

	public static DateTime LastFriendInboxView
	{
		get{
			return Settings.GetDateTime("LastFriendInboxView");
		}
		set{
			Settings.SetDateTime("LastFriendInboxView", value);
		}
	}

	/// <summary>
	/// Marks the friend inbox as seen up to the latest notification time.
	/// </summary>
	public static void UpdateFriendInboxViewTimestamp()
	{
		LastFriendInboxView = LastNotification;
	}

	public static string SearchGroupTag
	{
		get{
			return Settings.GetString("SearchGroupTag", string.Empty);
		}
		set{
			Settings.SetString("SearchGroupTag", value);
		}
	}

	public static string SearchUserName
	{
		get{
			return Settings.GetString("SearchUserName", string.Empty);
		}
		set{
			Settings.SetString("SearchUserName", value);
		}
	}

	public static readonly SettingsStorage Settings = new SettingsStorage();

	/// <summary>
	/// Non-null while a dialog is open. The back controls and OnDialogGUI read it.
	/// </summary>
	public static React<bool> DialogReact{ get{ return dialogReact; } }

	/// <summary>
	/// Placeholder callback for dialogs driven by their item list. Being non-null, it still marks
	/// the dialog as open.
	/// </summary>
	public static void DoNothing(Result<bool> result, Exception ex){
		Debug.Log("DoNothing");
		Log(result, ex);
	}

	/// <summary>
	/// State of the single open dialog. CloseDialog clears all of it in one queued task.
	/// </summary>
	static string dialogTitle;
	static GUI.WindowFunction dialogWindow;
	static ItemList DialogList;
	static React<bool> dialogReact;
	static Rect windowRect;

	/// <summary>
	/// OK dialog with a close item. OK sends Content true, while closing sends an empty result with
	/// Content false, so TestResult passes only for OK.
	/// </summary>
	public static void ShowDialog(string title, React<bool> react = null)
	{
		ShowDialog(title, new ItemList(1)
		{
			Items = new List<ItemFolder>
			{
				ItemFolder.BeginDialogButtonsArea,

				ItemFolder.BeginHorizontal,
				ItemFolder.FlexibleSpace,

				new ItemFolder(2) { Name = TextResource.button_ok, Width = 0,
					Click = () =>
					{
						CloseDialog();
						if (react != null) react(new Result<bool> { Content = true }, null);
					}
				},

				ItemFolder.FlexibleSpace,
				ItemFolder.EndHorizontal,

				ItemFolder.EndArea,
				ItemFolder.CloseDialog(() =>
				{
					if (react != null) react(new Result<bool>(), null);
				}),
			}
		});
	}

	/// <summary>
	/// Same as above without the close item, so only OK dismisses it.
	/// </summary>
	public static void ShowOkDialog(string title, React<bool> react = null)
	{
		ShowDialog(title, new ItemList(1)
		{
			Items = new List<ItemFolder>
			{
				ItemFolder.BeginDialogButtonsArea,

				ItemFolder.BeginHorizontal,
				ItemFolder.FlexibleSpace,

				new ItemFolder(2) { Name = TextResource.button_ok, Width = 0,
					Click = () =>
					{
						CloseDialog();
						if (react != null) react(new Result<bool> { Content = true }, null);
					}
				},

				ItemFolder.FlexibleSpace,
				ItemFolder.EndHorizontal,

				ItemFolder.EndArea,
			}
		});
	}

	[System.Obsolete]
	public static void ShowOkDialogOld(string title, React<bool> react = null)
	{
		if(react != null)
		{
			ShowDialog(title, DialogGUIOk, react);
		}
		else
		{
			ShowDialog(title, DialogGUIOk, DoNothing);
		}
	}
	
	/// <summary>
	/// Sets the dialog right away rather than through the queue. A non-null react is what opens it.
	/// </summary>
	public static void ShowDialog(string title, GUI.WindowFunction window, React<bool> react)
	{
		dialogTitle = title;
		dialogWindow = window;
		dialogReact = react;
	}

	/// <summary>
	/// OK sends Content true and cancel sends an empty result. Both then close. Without a react the
	/// buttons do nothing.
	/// </summary>
	public static void DialogGUI(int id)
	{
		ResourcesScript script = ResourcesScript;
		SetGUIMatrix();
		GUILayout.BeginArea(new Rect(480, 270, 960, 540));
		GUILayout.BeginVertical(script.DialogStyle);
		GUILayout.Box(dialogTitle, script.DialogTitleStyle);
		GUILayout.BeginHorizontal(script.DialogStyle);
		GUILayout.Space(64);
		GUILayout.Space(64);
		if(Button("OK", true, Buttons.O, KeyCode.Return, GUILayout.Width(300), GUILayout.Height(ListItemHeight)) != 0 && dialogReact != null)
		{
			dialogReact(new Result<bool>{ Content = true }, null);
			CloseDialog();
		}
		if (Button (TextResource.button_cancel, ResourcesScript.CloseStyle, true, Buttons.A, KeyCode.Escape, GUILayout.Width (300), GUILayout.Height (ListItemHeight)) != 0 && dialogReact != null) {
			dialogReact (new Result<bool> (), null);
			CloseDialog ();
		}
		GUILayout.Space(64);
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	public static void DialogGUIOk(int id)
	{
		ResourcesScript script = ResourcesScript;
		SetGUIMatrix();
		GUILayout.BeginArea(new Rect(360, 212, 1200, 560));
		GUILayout.BeginVertical(script.DialogStyle);
		GUILayout.Box(dialogTitle, script.DialogTitleStyle);
		GUILayout.BeginHorizontal(script.DialogStyle);
		GUILayout.Space(20);
		if(Button("OK", true, Buttons.O, KeyCode.Return, GUILayout.Width(ListItemWidth), GUILayout.Height(ListItemHeight)) != 0 && dialogReact != null)
		{
			dialogReact(new Result<bool>{ Content = true }, null);
			CloseDialog();
		}
		GUILayout.Space(64);
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	/// <summary>
	/// Edit sends Content false, OK sends Content true, and Discard sends Content true with Message
	/// "Revert". OnBackGUIWithConfirmToSave tells them apart.
	/// </summary>
	public static void SaveDialogGUI(int id)
	{
		ResourcesScript script = ResourcesScript;
		SetGUIMatrix();
		GUILayout.BeginArea(new Rect(360, 212, 1200, 560));
		GUILayout.BeginVertical(script.DialogStyle);
		GUILayout.Box(dialogTitle, script.DialogTitleStyle);
		GUILayout.BeginHorizontal(script.DialogStyle);
		GUILayout.Space(224);
		if(Button("Edit", true, Buttons.A, KeyCode.Escape, GUILayout.Width(128), GUILayout.Height(ListItemHeight)) != 0 && dialogReact != null)
		{
			dialogReact(new Result<bool>{ Content = false }, null);
			CloseDialog();
		}
		GUILayout.Space(20);
		if(Button("OK", true, Buttons.O, KeyCode.Return, GUILayout.Width(128), GUILayout.Height(ListItemHeight)) != 0 && dialogReact != null)
		{
			dialogReact(new Result<bool>{ Content = true }, null);
			CloseDialog();
		}
		GUILayout.Space(64);
		if(Button("Discard", true, Buttons.R3, KeyCode.Delete, GUILayout.Width(128), GUILayout.Height(ListItemHeight)) != 0 && dialogReact != null)
		{
			dialogReact(new Result<bool>{ Content = true, Message = "Revert" }, null);
			CloseDialog();
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
	
	public static bool OnDialogGUI()
	{
		ResourcesScript script = ResourcesScript;
		if(script == null)
		{
			return false;
		}
		return OnDialogGUI(script.DialogStyle, script.DialogBackgroundStyle);
	}

	/// <summary>
	/// With no dialog, it only disables the GUI while busy and returns false. Otherwise it draws a
	/// full-screen backdrop and window 0 unscaled, focuses it, then disables the GUI so controls
	/// drawn later ignore input, and returns true.
	/// </summary>
	public static bool OnDialogGUI(GUIStyle style, GUIStyle backgroundStyle)
	{
		int oldDepth = GUI.depth;
			GUI.depth = 1500;

		SetGUIMatrix();
		if(dialogReact == null){ 
			if(Busy){
				GUI.enabled = false;
			}
			GUI.depth = oldDepth;
			return false; 
		}
		// The window is placed in unscaled space, and its window functions call SetGUIMatrix
		// themselves.
		GUI.matrix = Matrix4x4.identity;
		GUI.Box(new Rect(0, 0, Width, Height), string.Empty, backgroundStyle);
		windowRect = new Rect(0, 0, Width, Height);
		windowRect = GUI.Window (0, windowRect, dialogWindow, string.Empty, style);
		GUI.FocusWindow(0);
		SetGUIMatrix();
		GUI.enabled = false;
		GUI.depth = oldDepth;
		return true;
	}

	/// <summary>
	/// Timeout and aborted messages map to the timeout text, and name resolution, connect failures
	/// and any WebException map to the network error text. Everything else shows the formatted
	/// result and its code.
	/// </summary>
	public static void ShowOkDialog<T>(Result<T> input, Exception ex)
	{
		if(ex != null)
		{
			Exception subEx = ex;
			Debug.Log("ShowOkDialog ex = " + ex);
			if(subEx != null && subEx.Message != null) {
				Debug.Log("ShowOkDialog Exception: " + subEx.Message);
				if(subEx.Message.StartsWith("Aborted.") || subEx.Message.StartsWith("The request was aborted") || subEx.Message.StartsWith("The operation has timed out"))
				{
					ShowOkDialog(TextResource.network_timeout);
				}
				else if(subEx.Message.StartsWith("Error: NameResolutionFailure"))
				{
					ShowOkDialog(TextResource.network_error);
				}
				else if(subEx.Message.StartsWith("Error: ConnectFailure"))
				{
					ShowOkDialog(TextResource.network_error);
				}
				else
				{
					if(subEx is System.Net.WebException)
					{
						ShowOkDialog(TextResource.network_error);
					}else{
						ShowOkDialog(FormatText(input));
					}
				}
			}
			else
			{
				ShowOkDialog(FormatText(input));
			}
		}
		else
		{
			ShowOkDialog(FormatText(input));
		}
	}

	/// <summary>
	/// Queued, so the dialog opens on a later ProcessTasks and does not change state in the middle
	/// of a GUI pass.
	/// </summary>
	public static void ShowDialog(string title, ItemList list)
	{
		EnqueueTask(() => {
			Debug.Log(string.Format("ShowDialog title={0}", title));
			DialogList = list;
			ShowDialog(title, TitledListDialogWindowGUI, DoNothing);
		});
	}

	/// <summary>
	/// Opens at once, with no title.
	/// </summary>
	public static void ShowDialog(ItemList list)
	{
		DialogList = list;
		ShowDialog(null, UntitledListDialogWindowGUI, DoNothing);
	}

	/// <summary>
	/// Draws the title box and then lets the item list draw its own buttons over the same window.
	/// </summary>
	private static void TitledListDialogWindowGUI(int id)
	{
		GUI.depth = -1500;
		
		SetGUIMatrix();
		ResourcesScript script = ResourcesScript;
		GUILayout.BeginArea(new Rect(360, 212, 1200, 560));
		GUILayout.BeginVertical(script.DialogStyle);
		GUILayout.Box(dialogTitle, script.DialogTitleStyle);
		GUILayout.EndVertical();
		GUILayout.EndArea();

		DialogList.OnGUI();
	}

	private static void UntitledListDialogWindowGUI(int id)
	{
		GUI.depth = -1500;
		
		SetGUIMatrix();
		DialogList.OnGUI();
	}

	/// <summary>
	/// Consumes the current event so the click that closed the dialog does not reach controls
	/// beneath it. The dialog state is cleared in a queued task, so it stays open until
	/// ProcessTasks runs it.
	/// </summary>
	public static void CloseDialog()
	{
		Debug.Log("CloseDialog begins");
		if(Event.current != null)
		{
			Event.current.Use();
		}
		EnqueueTask(() =>{
			Debug.Log("CloseDialog ends");
			dialogReact = null;
			DialogList = null;
			dialogTitle = null;
			dialogWindow = null;
		});
	}

	/// <summary>
	/// Both buttons hide the avatar world, show the wallpaper and close the dialog before loading
	/// their scene.
	/// </summary>
	public static void ShowDialogToCreateAccount()
	{
		ShowDialog(TextResource.online_features_required_to_create_account, new ItemList(1)
		{
			Items = new List<ItemFolder>
			{
				ItemFolder.BeginDialogButtonsArea,

				ItemFolder.BeginHorizontal,
				ItemFolder.FlexibleSpace,

				new ItemFolder(2) { Name = TextResource.scene_create_account, Width = 0,
					Click = () =>
					{
						WorldVisible = false;
						WallpaperVisible = true;
						CloseDialog();
						PushLevel("CreateAccount");
					}
				},

				new ItemFolder(2) { Name = TextResource.button_sign_in, Width = 0,
					Click = () =>
					{
						WorldVisible = false;
						WallpaperVisible = true;
						CloseDialog();
						PushLevel("ChangeAccount");
					}
				},

				ItemFolder.FlexibleSpace,
				ItemFolder.EndHorizontal,

				ItemFolder.EndArea,
				ItemFolder.Close,
			}
		});
	}
}
