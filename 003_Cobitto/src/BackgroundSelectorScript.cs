/*
 * Shows the backgrounds offered by the FrenbeeScript as a grid of thumbnail buttons and loads the
 * one the user presses. Thumbnails arrive later from coroutines that fill in each folder, and
 * Update feeds list input into selectedIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class BackgroundSelectorScript : SceneScript {
	private GameObject frenbeeWorld;
	private FrenbeeScript frenbee;
	private List<ItemFolder> items = new List<ItemFolder>();
	public Texture2D DefaultThumbnail;
	public GUIStyle GridStyle;
	private Vector2 scrollPosition;
	private int selectedIndex;
	public int Columns = 4;

	public override void Initialize() {
		if (DefaultThumbnail == null) {
			Core.Log("[dev] DefaultThumbnail is needed.");
		}
		try {
			frenbee = FrenbeeScript.GetFrenbeeWorldGameObject(ref frenbeeWorld);
			items.Clear();
			frenbee.GetBackgrounds().ForEach(delegate(DocumentLink link) {
				var folder = new ItemFolder(ItemType.NamePage) {
					Link = link,
				};
				items.Add(folder);
				// The delegate captures this iteration's folder, so each texture lands on its own
				// item whenever its load finishes.
				StartCoroutine(Core.LoadThumbnailCoroutine("background", link, delegate(Texture2D texture) {
					folder.Thumbnail = texture;
				}));
			});
		} catch (Exception e) {
			Core.Log(e);
		}
	}

	void Update () {
		Core.HandleListInput(items, ref selectedIndex, 10);
	}

	private void OnGUI() {
		Core.SetGUIMatrix();
		Core.OnBackGUI();
		GUILayout.BeginArea(new Rect(50f, 200f, 1820f, 880f));
		OnBackgroundSelectorGUI();
		GUILayout.EndArea();
	}

	private void OnBackgroundSelectorGUI() {
		if (items.Count == 0) {
			GUILayout.Box("No background items.");
		}
		// Snapshot so every button in this pass is highlighted against the same index even if a
		// press changes selectedIndex mid-loop.
		var index = selectedIndex;
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);
		var n = 0;
		var m = items.Count;
		// Rows step by Columns while n runs over all items; with 10 items and 4 columns the rows
		// hold 4, 4 and 2 buttons, the last row stopping at n >= m.
		for (var i = 0; i < m; i = i + Columns) {
			GUILayout.BeginHorizontal();
			for (var j = 0; j < Columns; j++) {
				if (n >= m) {
					break;
				}
				var item = items[n];
				var selected = index == n;
				var result = Core.Button(item.Name, item.Thumbnail, selected, Buttons.O, KeyCode.Return, GridStyle);
				if (result != 0) {
					selectedIndex = n;
					frenbee.LoadBackground(items[selectedIndex].Link.Id);
				}
				n++;
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();
	}
}
