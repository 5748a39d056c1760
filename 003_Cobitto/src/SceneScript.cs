/*
 * Base scene setup: pauses the editor if Header is unset, prepares the camera, runs the subclass
 * Initialize, then shows the header.
 */
using UnityEngine;
using Cyvanix.Cobitto;

public abstract class SceneScript : MonoBehaviour
{
	public GUIContent Header;
	
	public virtual void Awake()
	{
		if (Header == null)
		{		
			Debug.Log("Set Header: ", this);
			Debug.Break();
		}
		Core.SetExistingCameraCrane();
		
		Initialize();

		Core.ShowHeader(Header);
	}

    public abstract void Initialize();
}
