/*
 * Shows a small debug panel, also in edit mode, for browsing the cached registries of aspects,
 * animations and backgrounds. Picking a tab reloads that type's registry. Picking an entry loads
 * it into a single Frenbee object through CobittoLoaderScript.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cyvanix.Cobitto;

[ExecuteInEditMode]
class ItemCacheViewerScript : MonoBehaviour
{
    /// <summary>
    /// Tab labels double as cache folder names and as the type passed to the loader.
    /// </summary>
    private static readonly string[] tabs = { "aspect", "animation", "background" };
    private int tabIndex;
    private Vector2 scrollPosition;
    private DocumentRegistry links;
    private DocumentLink selectedLink;

    private GameObject item;
    public GUIText text;
    public Shader shader;

    private bool visible = true;

    /// <summary>
    /// Can also be run from the component's context menu to re-read the current tab.
    /// </summary>
    [ContextMenu("Reload Item Cache Viewer")]
    void Load()
    {
        StartCoroutine(this.LoadLinks());
    }

    /// <summary>
    /// Clears the selection and the list first so a link from the previous tab is never loaded
    /// under the new tab's type.
    /// </summary>
    private IEnumerator LoadLinks()
    {
        this.selectedLink = null;
        this.links = null;
        WWW www = new WWW(CobittoLoaderScript.GetStreamingAssetsPath() + "cache/" + tabs[this.tabIndex] + "/registry.xml");
        yield return www;
        this.links = DocumentRegistryReader.Read(new MemoryStream(www.bytes));
    }
    
    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so the first tab's registry loads on start.
    /// </summary>
    private IEnumerator Start()
    {
        return this.LoadLinks();
    }
    
    void OnGUI()
    {
        // Scales a 480-unit-wide layout to the screen. On a 960-pixel screen the scale is 2, so
        // the 240-unit panel covers half the width.
        float scale = Screen.width / 480f;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, scale));

        GUILayout.BeginArea(new Rect(0, 0, 240, 400));

        this.visible = GUILayout.Toggle(this.visible, "Viewer");
        if (this.visible)
        {
            int tabIndex = GUILayout.SelectionGrid(this.tabIndex, tabs, 3, GUILayout.Width(240));
            // A tab change reloads the registry; the list is empty until the new read finishes.
            if (tabIndex != this.tabIndex)
            {
                this.tabIndex = tabIndex;
                this.Load();
            }

            if (this.links == null)
            {
                GUILayout.Box("Empty");
            }
            else
            {
                GUILayout.Box(this.links.Items.Count + " item(s)");
                this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, GUILayout.Width(240));
                this.links.Items.ForEach((DocumentLink item) =>
                {
                    GUILayout.BeginHorizontal();
                    if (GUILayout.Button(item.Name, GUILayout.Width(200)))
                    {
                        // Clicking the entry that is already selected does not load it again.
                        if (this.selectedLink != item)
                        {
                            this.selectedLink = item;
                            this.ItemSelected();
                        }
                    }
                    GUILayout.EndHorizontal();
                    Rect lastRect = GUILayoutUtility.GetLastRect();
                });
                GUILayout.EndScrollView();
            }
        }

        GUILayout.EndArea();
    }
    
    /// <summary>
    /// Creates the Frenbee object on first use and then reuses it, so every pick goes to the same
    /// loader under the current tab's type.
    /// </summary>
    private void ItemSelected()
    {
        if (this.item == null)
        {
            this.item = new GameObject("Frenbee");
            this.item.AddComponent(typeof(CobittoLoaderScript));
        }
        CobittoLoaderScript script = this.item.GetComponent<CobittoLoaderScript>();
        script.Load(tabs[this.tabIndex], this.selectedLink.Id);
    }
}
