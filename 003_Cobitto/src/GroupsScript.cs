/*
 * Shows the signed-in account's groups a page at a time beside a menu for discovering and creating
 * groups. Initialize hides the world, shows the wallpaper, builds items for the current list at
 * once and signs in, and a successful sign-in calls GetGroups. GetGroups requests one page, merges
 * it into Groups in a task queued with EnqueueTask and rebuilds the ItemList through CreateItems.
 * Selecting a group stores it in Core.Group and opens Messages.
 */
using UnityEngine;
using System.Collections.Generic;
using Cyvanix.Cobitto;
using System.Linq;
using Cyvanix.Cobitto.Net;

public class GroupsScript : SceneScript {
	public GUIStyle Style;
	public int ItemsPerPage = 5;
	public List<Group> Groups = new List<Group>(0);
	public GUIStyle MessageFrameStyle;
	public GUIStyle ProfileStyle;


	private Vector2 scrollPosition = new Vector2 ();

	private readonly ItemList list = new ItemList(0);

	/// <summary>
	/// Maps a rectangle in 1920x1080 design units to one whose edges fall on whole screen pixels:
	/// edges are scaled by Screen.height/1080, rounded and divided back. On a 720-pixel-high
	/// screen, left 224 scales to 149.33, rounds to 149 and returns 223.5; each call also logs a
	/// line.
	/// </summary>
	public static Rect Rect(int left, int top, int width, int height) {
		const int W = 1920;
		const int H = 1080;
		var scale = Screen.height / (float)H;
		var w1 = scale / W;
		var h1 = scale / H;
		var xMin = Mathf.Round(left * scale);
		var xMax = Mathf.Round((left + width) * scale);
		var yMin = Mathf.Round(top * scale);
		var yMax = Mathf.Round((top + height) * scale);
		
		var r = new Rect(xMin / scale, yMin / scale, (xMax - xMin) / scale, (yMax - yMin) / scale);
		Debug.Log(string.Format("{0},{1},{2},{3} => {4},{5},{6},{7} => {8},{9},{10},{11}", left, top, left + width, top + height, xMin, yMin, xMax, yMax, r.xMin, r.yMin, r.xMax, r.yMax));
		return r;
	}

	public override void Initialize() {
		Core.WorldVisible = false;
		Core.WallpaperVisible = true;
		list.Items = CreateItems(Groups);

		Core.SignIn((react, ex)=>{
			if(Core.GroupTalkTest(react, ex))
				GetGroups(Direction.Current);
			else
			{
				Core.ShowOkDialog(react, ex);
			}
		});
	}

	/// <summary>
	/// Loads a page of groups. Current restarts from an empty list with a default range; any other
	/// direction builds its range from the groups already held.
	/// </summary>
	private void GetGroups(Direction direction) {
		// None sends no request.
		if(direction == Direction.None) return;

		if(direction == Direction.Current) Groups = new List<Group>(0);

		var range = direction == Direction.Current ? Range.CreateDefault(ItemsPerPage) : Range.Create(Groups, ItemsPerPage, direction);
		
		// EnterBusy is balanced by LeaveBusy inside the queued callback, which runs after success
		// and failure alike; the list is rebuilt either way.
		Core.EnterBusy();
		Core.Client.GetGroups(range, (react, ex)=>{
			Core.EnqueueTask(()=>{
				if(Core.Test(react, ex))
				{
					// A response without a Groups list keeps the current groups; otherwise
					// NetHelper.Page combines them with the new page for the given direction.
					if(react.Content.Groups != null)
						Groups = NetHelper.Page(Groups, react.Content.Groups, direction, ItemsPerPage);
				}
				
				list.Items = CreateItems(Groups);
				Core.LeaveBusy();
			});
		});
	}
	
	private List<ItemFolder> CreateItems(List<Group> groups) {
		var tabItems = new List<ItemFolder> {
			ItemFolder.BeginArea(new Rect(180, 272, 736, 660)),
			ItemFolder.BeginVertical(736, 400),

			Core.CreateTabItem(TextResource.button_my_groups, ()=>true, ()=>{
				groups = new List<Group>(0);
				GetGroups(Direction.Current);
			}),

			new ItemFolder(2) { Name = TextResource.scene_discover_group, Click = ()=>{Core.PushLevel("FindGroups");} },
			new ItemFolder(2) { Name = TextResource.scene_create_group, Click = ()=>{
										// Core.Group is cleared before pushing CreateGroup, which
										// GroupSettings pushes with a group still selected.
										Core.Group = null;
										Core.PushLevel("CreateGroup");} },

			ItemFolder.FlexibleSpace,
			ItemFolder.EndVertical,
			ItemFolder.EndArea,
			ItemFolder.BeginArea(new Rect(916, 224, 830, 720), Core.ResourcesScript.PaneStyle),
		};
		
		// One item per group: its GUI draws through Core.OnGroupGUI and performs the click when
		// that returns true. After the groups come the empty notice, EndArea closing the pane
		// opened at the end of tabItems, and the pager.
		return tabItems.Concat(groups.Select((group, index)=> new ItemFolder(2) {
			GUI = (ItemFolder item, bool selected)=>{
				var result = Core.OnGroupGUI(group, selected);
				if(result) item.PerformClick();
				return result;
			},
			Click = ()=>{
				Core.Group = group;
				Core.PushLevel("Messages");
			}
		}))
			.Concat(Core.CreateNoticeIfEmpty(Groups))
				.Concat(new ItemFolder[]{
				ItemFolder.EndArea,
				}).Concat(Core.CreatePagerItems(()=>GetGroups(Core.OnPageGUI(new Rect(1752, 268, 84, 642)))))
			.ToList();
	}

	/// <summary>
	/// Applies scroll input to scrollPosition every frame.
	/// </summary>
	void Update() {
		Core.HandleScroll(ref scrollPosition);
	}
	
	void OnGUI() {
		Core.SetGUIMatrix();
		Core.OnDialogGUI();
		Core.OnBackGUI();

		list.OnGUI();
	}
}
