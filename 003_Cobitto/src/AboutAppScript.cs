/*
 * Shows a scene with both the world and the wallpaper hidden, and an empty item list drawn under
 * the dialog and back-button layers.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;

public class AboutAppScript : SceneScript
{
	private ItemList	list;

	public override void Initialize()
	{
		Core.WallpaperVisible	= false;
		Core.WorldVisible		= false;
		
		list = new ItemList
		{
			Items = new List<ItemFolder>
			{
			}
		};
	}

	private void OnGUI()
	{
		Core.SetGUIMatrix();
		Core.OnDialogGUI();
		Core.OnBackGUI();
		
		list.OnGUI();
	}
}
