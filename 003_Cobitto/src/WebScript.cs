/*
 * Shows one item that opens an external page in the system browser, with the world and wallpaper
 * hidden, under the dialog and back-button layers.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;

public class WebScript : SceneScript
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
				new ItemFolder
				{
					Name = "http://company.example",
					Click = () => Application.OpenURL("http://company.example")
				}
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
