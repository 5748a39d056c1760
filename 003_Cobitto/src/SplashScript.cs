/*
 * Finds the logo, waits three seconds, then opens gender selection when avatars are enabled and no
 * gender is set, or the top scene otherwise. Meanwhile the logo fades in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class SplashScript : MonoBehaviour
{
	private GUITexture	logo;
	private int			fade;

	private IEnumerator Start()
	{
		logo			= GameObject.Find("Logo").GetComponent<GUITexture>();

		yield return new WaitForSeconds(3);

		if (Core.AvatarEnabled && Core.Gender == Gender.None)
		{
			Core.PushLevel("GenderSelector");
		}
		else
		{
			Core.PushLevel("Top");
		}
	}

	private void Update()
	{
	}

	private void FixedUpdate()
	{
		fade++;
		// The cap of 128 limits alpha to 128/255, about 0.5.
		fade	= Mathf.Clamp(fade, 0, 128);
		logo.color	= new Color(0.5f, 0.5f, 0.5f, fade / 255f);
	}
}
