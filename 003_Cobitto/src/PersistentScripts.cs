/*
 * Small components meant to stay alive across scenes: each registers with Core.AvoidDuplication,
 * the camera one forwards input to Core each frame, and the clock shows the local time, refreshed
 * every second.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

internal class AvoidDuplicationScript : MonoBehaviour {
	void Start()
	{
		Core.AvoidDuplication<AvoidDuplicationScript>(this);
	}
}

internal class CameraControlScript : MonoBehaviour
{
	private void Start()
	{
		DontDestroyOnLoad(this);
		Core.AvoidDuplication<CameraControlScript>(this);
	}
	
	private void Update()
	{
		Core.HandleCameraControlInput();
	}
}

public class ClockScript : MonoBehaviour
{
	public GUIStyle Style;
	
	private string text = string.Empty;

	private void Start()
	{
		if (!Core.AvoidDuplication(this))
		{
			// The coroutine starts and the object persists only when AvoidDuplication returns
			// false.
			StartCoroutine(Coroutine());
			DontDestroyOnLoad(this);
		}
	}

	private IEnumerator Coroutine()
	{
		while (true)
		{
			DateTime now = DateTime.Now;
			text = now.ToString("HH:mm");
			yield return new WaitForSeconds(1f);
		}
	}
	
	private void OnGUI()
	{
		GUI.depth = 500;
		Core.SetGUIMatrix();
		// After the Core matrix is set, the label is tilted 3 degrees about the top-right screen
		// corner and drawn at fixed coordinates.
		GUIUtility.RotateAroundPivot(3f, new Vector2(Screen.width, 0f));
		GUI.Label(new Rect(1548f, 120f, 300f, 40f), text, Style);
	}
}
