/*
 * Shows a closet screen where the avatar's aspects are picked from a grid of tiles. Initialize
 * builds a fixed tree of category folders, each holding include and exclude keywords. GetFolders
 * turns the open folder into the flat tile list that the ItemList draws: a back tile when there is
 * a parent, then subfolders, then the registry items that match the keywords. ShowItemFolder draws
 * each tile, and a click either equips an item through the shared FrenbeeScript, opens a folder by
 * replacing the list, or runs the folder's Click action. OnGUI wraps the list in a scroll view
 * that follows the selected tile.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class ClosetScript : SceneScript
{
    /// <summary>
    /// Default exclusions for the category folders. "suits" keeps outfits out of every category
    /// except Outfits, which excludes only "obsolete".
    /// </summary>
    static readonly string[] excludingKeywords = new string[] { "obsolete", "suits" };

    /// <summary>
    /// Size of one grid cell in GUI units. OnGUI derives the scroll content size from these, so 5
    /// columns give 198 * 5 + 64 = 1054 units of width.
    /// </summary>
    private const int GridWidth = 198;
    private const int GridHeight = 198;
    /// <summary>
    /// Size of the inner button inside the 198 cell, and the size requested from
    /// Core.LoadThumbnailCoroutine for item thumbnails.
    /// </summary>
    private const int ThumbnailWidth = 150;
    private const int ThumbnailHeight = 150;

    public GUIStyle FrameStyle;
    public GUIStyle GridStyle;
    public GUIStyle BarStyle;
    public GUIStyle BarBackStyle;
    public GUIStyle FolderStyle;
    public GUIStyle EquippedStyle;
    public GUIStyle RemoveStyle;

    public GUIStyle TopsStyle;
    public GUIStyle BottomsStyle;
    public GUIStyle ShoesStyle;
    public GUIStyle OutfitsStyle;
    public GUIStyle GlassesStyle;
    public GUIStyle EarringsStyle;
    public GUIStyle WristAccessoriesStyle;
    public GUIStyle HairStyle;
    public GUIStyle EarsStyle;
    public GUIStyle EyebrowsStyle;
    public GUIStyle EyesStyle;
    public GUIStyle FaceStyle;
    public GUIStyle EyeShapeStyle;
    public GUIStyle LipStyle;
    public GUIStyle NoseStyle;
    public GUIStyle CheekColorStyle;
    public GUIStyle EyelashColorStyle;
    public GUIStyle EyeshadowColorStyle;
    public GUIStyle LipColorStyle;
    public GUIStyle SkinColorStyle;

    /// <summary>
    /// Top of the folder tree. It also serves as the back tile at the start of every category list,
    /// where it is drawn with BarBackStyle.
    /// </summary>
    public ItemFolder rootFolder;
    public GameObject frenbeeWorld;
    public FrenbeeScript frenbee;
    
    /// <summary>
    /// Tile list shared by OnGUI, which draws it, and ShowItemFolder, which replaces its Items when
    /// a folder is opened.
    /// </summary>
    private readonly ItemList list = new ItemList(5);

    private GUISkin skin;
    private int selectedIndex;
    private Vector2 scrollPosition;

    /// <summary>
    /// Builds the one-tile subfolder list for categories that can be emptied. Its Click removes
    /// every equipped aspect whose semantics contain the given word and logs how many were removed.
    /// </summary>
    private List<ItemFolder> CreateRemoveFolders(string semantic)
    {
        return new List<ItemFolder>()
        {
            new ItemFolder(2)
            {
                Style = this.RemoveStyle,
                Name = "Remove",
                GUI = this.ShowItemFolder,
                Click = () =>
                {
                    int count = this.frenbee.RemoveAspect(semantic);
                    Core.Log("RemoveAspect " + semantic + " : " + count);
                },
            }
        };
    }

    /// <summary>
    /// Makes a category folder. When folders are given, GetFolders places those tiles before the
    /// matched items.
    /// </summary>
    private ItemFolder Item(GUIStyle style, string name, string[] includingKeywords, string[] excludingKeywords, List<ItemFolder> folders = null)
    {
        return new ItemFolder(2)
        {
            Style = style,
            Name = name,
            IncludingKeywords = includingKeywords,
            ExcludingKeywords = excludingKeywords,
            GUI = this.ShowItemFolder,
            Folders = folders,
        };
    }

    /// <summary>
    /// Builds the category tree and shows it. The registry is not read until a category is opened,
    /// because the root has no keywords.
    /// </summary>
    public override void Initialize()
    {
        this.skin = new GUISkin();

        // Finds or creates the persistent FrenbeeWorld object and keeps its FrenbeeScript, which
        // owns the equipped aspects.
        this.frenbee = FrenbeeScript.GetFrenbeeWorldGameObject(ref this.frenbeeWorld);

        this.rootFolder = new ItemFolder(2)
        {
            Name = string.Empty,
            GUI = this.ShowItemFolder,
            Folders = new List<ItemFolder>()
            {
                this.Item(this.TopsStyle, "Tops", new string[] { "tops" }, excludingKeywords),
                this.Item(this.BottomsStyle, "Bottoms", new string[] { "bottoms" }, excludingKeywords),
                this.Item(this.ShoesStyle, "Shoes", new string[] { "shoes" }, excludingKeywords),
                this.Item(this.OutfitsStyle, "Outfits", new string[] { "suits" }, new string[] { "obsolete" }),
                this.Item(this.GlassesStyle, "Glasses", new string[] { "glasses" }, excludingKeywords, CreateRemoveFolders("glasses")),
                this.Item(this.EarringsStyle, "Earrings", new string[] { "earrings" }, excludingKeywords, CreateRemoveFolders("earrings")),
                this.Item(this.WristAccessoriesStyle, "Wrist Accessories", new string[] { "bangles" }, excludingKeywords, CreateRemoveFolders("bangles")),
                this.Item(this.FaceStyle, "Face Shape", new string[] { "face" }, excludingKeywords),
                this.Item(this.EyeShapeStyle, "Eye Shape", new string[] { "head" }, excludingKeywords),
                this.Item(this.EyesStyle, "Eyes", new string[] { "eyes" }, excludingKeywords),
                this.Item(this.EyebrowsStyle, "Eyebrows", new string[] { "eyebrows" }, excludingKeywords),
                this.Item(this.NoseStyle, "Nose", new string[] { "nose" }, excludingKeywords),
                this.Item(this.LipStyle, "Lip", new string[] { "lip" }, excludingKeywords),
                this.Item(this.EarsStyle, "Ears", new string[] { "ears" }, excludingKeywords),
            	this.Item(this.HairStyle, "Hair", new string[] { "hair" }, excludingKeywords),
                this.Item(this.SkinColorStyle, "Skin color", new string[] { "skin color" }, excludingKeywords),
                this.Item(this.EyelashColorStyle, "Eyelash Color", new string[] { "eyelash color" }, excludingKeywords),
                this.Item(this.EyeshadowColorStyle, "Eyeshadow Color", new string[] { "eyeshadow color" }, excludingKeywords),
                this.Item(this.LipColorStyle, "Lip color", new string[] { "lip color" }, excludingKeywords),
                this.Item(this.CheekColorStyle, "Cheek Color", new string[] { "cheek color" }, excludingKeywords),
            },
        };

        // Passing the root as its own parent gives just the category tiles, with no back tile.
        this.list.Items = this.GetFolders(this.rootFolder, this.rootFolder);
        // Set after the first list is built. The root only appears as the back tile inside
        // categories, and this style applies there.
        this.rootFolder.Style = this.BarBackStyle;

        // The sign-in result is not used on this screen.
        Core.SignIn((react, ex) =>
        {
        });
    }

    /// <summary>コンテンツスクロール</summary>
    void Update()
    {
        Core.HandleScroll(ref this.scrollPosition);
    }

    private IEnumerator LoadLinks(string type, Action<DocumentRegistry> result)
    {
        WWW www = new WWW(CobittoLoaderScript.GetStreamingAssetsPath() + "cache/" + type + "/registry.xml");
        yield return www;
        result(DocumentRegistryReader.Read(new MemoryStream(www.bytes)));
    }
    
    void OnGUI()
    {
        GUILayout.BeginArea (new Rect(0, 0, Core.Width, Core.Height));
        Core.SetGUIMatrix();
        Core.OnBackGUI();
        
        int columnCount = 5;
        int scrollContentWidth = GridWidth * columnCount + 64;
        float scrollHeight = 780;
        // Content height is the row count rounded up, times GridHeight. For example, 23 tiles give
        // (23 + 4) / 5 = 5 rows, which is 990 units high.
        this.scrollPosition = GUI.BeginScrollView(new Rect(840, 220, scrollContentWidth + 16, scrollHeight), this.scrollPosition,
            new Rect(0, 0, scrollContentWidth, (this.list.Items.Count + columnCount - 1) / columnCount * GridHeight), true, true);
        int selected = this.selectedIndex;
        this.list.OnGUI();
        // ScrollTo runs only in the Layout pass so it applies once per frame; the view follows the
        // tile the list has selected.
        if (Event.current.type == EventType.Layout)
            GUI.ScrollTo(new Rect(0, (this.list.SelectedIndex - columnCount) / columnCount * GridWidth * 2, scrollContentWidth, GridHeight * 2));
        GUI.EndScrollView();
        GUILayout.EndArea ();
        
        // The ScrollTo target uses integer division. Tile 12 gives a rect at (12 - 5) / 5 * 396 =
        // 396, two rows tall, while tile 0 gives (0 - 5) / 5 = -1, which is -396. A negative
        // stored position is reset to zero here.
        if (this.scrollPosition.y < 0)
            this.scrollPosition.y = 0;
    }

    /// <summary>
    /// Draws one tile and handles its activation. The outer box is the 198 grid cell and the inner
    /// one the 150 thumbnail area, framed with EquippedStyle when the folder counts as equipped for
    /// the current aspects. The button shows the name until a thumbnail is set, then only the
    /// image. Folders without their own style use FolderStyle. Returns whether the button reported
    /// input; Return on the selected tile also activates it but is not part of the return value.
    /// </summary>
    private bool ShowItemFolder(ItemFolder folder, bool selected)
    {
        bool clicked = false;
        bool equipped = folder.IsEquipped(this.frenbee.Aspects);
        GUILayout.BeginHorizontal(this.GridStyle, GUILayout.Width(GridWidth), GUILayout.Height(GridHeight));
        if (equipped) GUILayout.BeginHorizontal(this.EquippedStyle, GUILayout.Width(ThumbnailWidth), GUILayout.Height(ThumbnailHeight));
        else GUILayout.BeginHorizontal(GUILayout.Width(ThumbnailWidth), GUILayout.Height(ThumbnailHeight));
        if (folder.Style == null)
        {
            clicked = folder.Thumbnail == null
                ? Core.Button(folder.Name, null, selected, Buttons.O, KeyCode.Return, style: FolderStyle, options: new GUILayoutOption[] { GUILayout.Width(ThumbnailWidth), GUILayout.Height(ThumbnailHeight) }) != InputDeviceType.None
                : Core.Button(string.Empty, folder.Thumbnail, selected, Buttons.O, KeyCode.Return, style: FolderStyle, options: new GUILayoutOption[] { GUILayout.Width(ThumbnailWidth), GUILayout.Height(ThumbnailHeight) }) != InputDeviceType.None;
        }
        else
        {
            clicked = folder.Thumbnail == null
            ? Core.Button(folder.Name, null, selected, Buttons.O, KeyCode.Return, style: folder.Style, options: new GUILayoutOption[] { GUILayout.Width(ThumbnailWidth), GUILayout.Height(ThumbnailHeight) }) != InputDeviceType.None
            : Core.Button(string.Empty, folder.Thumbnail, selected, Buttons.O, KeyCode.Return, style: folder.Style, options: new GUILayoutOption[] { GUILayout.Width(ThumbnailWidth), GUILayout.Height(ThumbnailHeight) }) != InputDeviceType.None;
        }
        GUILayout.EndHorizontal();
        GUILayout.EndHorizontal();
        // Core.GetKey(Return) on the selected tile activates it just as a button press does.
        if (clicked || (selected && Core.GetKey(KeyCode.Return)))
        {
            // An item link equips the item; a folder without Click opens it, and a null result
            // keeps the current list; a tile with Click (Remove) runs it.
            if (folder.Link != null)
                this.frenbee.ChangeAspect(folder.Link);
            else if (folder.Click == null)
                this.list.Items = this.GetFolders(folder, this.rootFolder) ?? this.list.Items;
            else
                folder.PerformClick();
        }
        return clicked;
    }

    /// <summary>
    /// Builds the tile list for a folder. The list starts with the parent as a back tile unless it
    /// is the folder itself, then the fixed subfolders, then one tile per item that
    /// Searcher.Matches finds in frenbee.AspectRegistry for the current gender and the folder's
    /// keywords. A folder with keywords therefore needs the aspect registry to be loaded. Each call
    /// makes fresh item tiles and starts one thumbnail load per item.
    /// </summary>
    private List<ItemFolder> GetFolders(ItemFolder current, ItemFolder parent)
    {
        var result = new List<ItemFolder>();
        if (parent != null && parent != current)
            result.Add(parent);
        if (current.Folders != null)
            result.AddRange(current.Folders);
        if (current.IncludingKeywords != null)
        {
            Searcher.Matches(this.frenbee.AspectRegistry.Items, Core.Gender, current.IncludingKeywords, current.ExcludingKeywords, true).ForEach((item) =>
            {
                ItemFolder folder = new ItemFolder(2)
                {
                    Name = item.Name,
                    Link = item,
                    GUI = this.ShowItemFolder,
                };
                result.Add(folder);
                // The callback fills in this tile's Thumbnail when the load finishes, so the tile
                // shows its name until then.
                this.StartCoroutine(Core.LoadThumbnailCoroutine("aspect", item, ThumbnailWidth, ThumbnailHeight, (thumbnail) => folder.Thumbnail = thumbnail));
            });
        }
        return result;
    }
}
