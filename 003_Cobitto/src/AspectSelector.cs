/*
 * Sets up a small avatar-aspect screen. Start has FrenbeeState create two GameObjects, each
 * carrying a CobittoLoaderScript. Assigning FrenbeeState.Background stores the Guid and asks the
 * background object's loader to load it under the key "background". SetBackground turns a string
 * id into that Guid, and OnMessage keeps the last text it received. OnGUI draws four square
 * buttons in a row below a 480-pixel gap, then a full-width text area showing that text, and the
 * nested PagedAssetsStream opens a file whose name ends in ".000".
 */
using System;
using System.IO;

using UnityEngine;

using Cyvanix.Cobitto;


class AspectSelector : MonoBehaviour
{
    FrenbeeState state = new FrenbeeState();

    /// <summary>
    /// Shown in the text area until OnMessage replaces it.
    /// </summary>
    string message = "no message";

    void Start()
    {
        state.Initialize();
    }

    public class FrenbeeState
    {
        GameObject backgroundGameObject;
        GameObject avatarGameObject;

        Guid background;

        Cyvanix.Cobitto.Avatar avatar;

        /// <summary>
        /// Must run before Background is assigned, because the setter reads backgroundGameObject,
        /// which stays null until this creates it.
        /// </summary>
        public void Initialize()
        {
            backgroundGameObject = CreateFrenbeeGameObject();

            avatarGameObject = CreateFrenbeeGameObject();
        }

        public Guid Background
        {
            get
            {
                return background;
            }
            set
            {
                background = value;

                backgroundGameObject.GetComponent<CobittoLoaderScript>().Load("background", background);
            }
        }
        
    }

    public static GameObject CreateFrenbeeGameObject()
    {
        var gameObject = new GameObject();
        
        {
            gameObject.name = "Cobbito";
            // The loader that FrenbeeState.Background loads into.
            gameObject.AddComponent<CobittoLoaderScript>();
        }
        
        return gameObject;
    }

    void SetBackground(string id)
    {
        // new Guid throws FormatException for a string that is not in a Guid format and
        // ArgumentNullException for null, so a bad id leaves the current background unchanged.
        state.Background = new Guid(id);
    }

    void SetAvatar(string xml)
    {
    }

    void  OnMessage(string s)
    {
        message = s;
    }

	void OnGUI()
    {
		GUILayout.Space(480);

        // Integer arithmetic: a 1920-pixel screen gives 1920 * 53 / 360 = 282 (282.67 truncated),
        // so the four squares take 1128 pixels.
        var width = Screen.width * 53 / 360;
        GUILayout.BeginHorizontal();
        GUILayout.Button("Factial Features", GUILayout.Width(width), GUILayout.Height(width));
        GUILayout.Button("2", GUILayout.Width(width), GUILayout.Height(width));
        GUILayout.Button("3", GUILayout.Width(width), GUILayout.Height(width));
        GUILayout.Button("4", GUILayout.Width(width), GUILayout.Height(width));
        GUILayout.EndHorizontal();

        GUILayout.TextArea(message, GUILayout.Width(Screen.width));
    }
	
	public class PagedAssetsStream : System.IO.Stream
	{
		System.IO.Stream stream;
		
		/// <summary>
		/// Opens the first page file, so a path of "assets" opens "assets.000" for reading.
		/// </summary>
		public PagedAssetsStream(string path)
		{
			stream = File.OpenRead(path + ".000");
		}
		
		/// <summary>
		/// The underlying file is closed only when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				stream.Dispose();
			}
			base.Dispose(disposing);
		}
		
		public override void Flush()
		{
			throw new NotSupportedException();
		}
		
		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new NotSupportedException();
		}
		
		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
		
		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
		
		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
		
		public override bool CanRead
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		
		public override bool CanSeek
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		
		public override bool CanWrite
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		
		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		
		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}
	}
}
