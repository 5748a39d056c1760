/*
 * Chat panel with a back control to Friends and one button per canned phrase, labelled with its
 * key and text, e.g. "[U,U] Hi"; Update routes scroll input into scrollPosition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Cyvanix.Cobitto.Net;

class FriendChat : MonoBehaviour {

	public GUIStyle BackStyle;

	private Vector2 scrollPosition;

	/// <summary>
	/// One canned line: display text, key label and an animation id.
	/// </summary>
	public class Phrase {
		public string Text;
		public string Key;
		public Guid Animation;
	}

	private List<Phrase> phrases = new List<Phrase> {
		new Phrase {
			Text = "Hi",
			Key = "U,U",
			Animation = Guid.Empty,
		},
		new Phrase {
			Text = "Bye",
			Key = "U,Y",
			Animation = Guid.Empty,
		},
	};

	private List<Message> messages = new List<Message>();

	// Use this for initialization
	void Start () {
	}

	void OnGUI() {
		GUILayout.Box("Chat");
		Core.OnBackGUI(BackStyle, "Friends");
		phrases.ForEach(delegate(Phrase phrase) {
			if (GUILayout.Button("[" + phrase.Key + "] " + phrase.Text)) {
			}
		});
		messages.ForEach(delegate(Message message) {
			Debug.Log(message);
		});
	}

	void Update () {
		Core.HandleScroll(ref scrollPosition);
	}
}
