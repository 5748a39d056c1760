/*
 * Holds avatar state that outlives scenes: a FrenbeeWorld object carrying this script, with
 * MyAvatar and MyRoom children that are each driven by a CobittoLoaderScript. Start reads the
 * three registries from the streaming-assets cache in parallel coroutines. The first avatar load
 * waits for the animation registry, and also for the aspect registry when no aspects were saved.
 * The equipped aspect list is sorted when assigned through Aspects and mirrored into Core.Aspects,
 * and the methods that change it reload the avatar. The static helpers find or create the named
 * objects, so reading Visible or loading content can create them.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyvanix.Cobitto;

public class FrenbeeScript : MonoBehaviour
{
    public DocumentRegistry AspectRegistry;
    public DocumentRegistry AnimationRegistry;
    public DocumentRegistry BackgroundRegistry;

    private GameObject background;
    private GameObject avatar;

    private List<DocumentLink> aspects = new List<DocumentLink>();
    /// <summary>
    /// True once all three registries have been read. Each registry is set by its own callback in
    /// Start.
    /// </summary>
    public bool Ready
    {
        get
        {
            if (this.AspectRegistry == null) return false;
            if (this.AnimationRegistry == null) return false;
            if (this.BackgroundRegistry == null) return false;
            return true;
        }
    }

    private void Start()
    {
        try
        {
            // Saved aspects from Core decide which callback loads the avatar. Null means the
            // defaults must come from the aspect registry.
            this.aspects = Core.Aspects;

            this.StartCoroutine(LoadLinks("aspect", (registry) =>
            {
                this.AspectRegistry = registry;
                if (this.Aspects != null) return;
                this.Aspects = AspectHelper.GetDefaultAspect(registry, Core.Gender);
                // An animation registry that came first left the avatar to these defaults.
                if (this.AnimationRegistry != null) this.LoadAvatar();
            }));
            this.StartCoroutine(LoadLinks("animation", (registry) =>
                {
                    this.AnimationRegistry = registry;
                    // Avatar loading waits for the animation registry, and for the aspect registry
                    // only when no aspects are saved, since the defaults come from it.
                    if (this.Aspects != null) this.LoadAvatar();
                }));
            this.StartCoroutine(LoadLinks("background", (registry) =>
                {
                    this.BackgroundRegistry = registry;
                    this.LoadBackground();
                }));
        }
        catch (Exception e)
        {
            // The callbacks run in later frames, after their download finishes. Only errors thrown
            // while starting the coroutines are caught here.
            Core.Log(e);
        }
    }

    /// <summary>
    /// Downloads one registry file, waits for it, and passes the parsed registry to the callback.
    /// </summary>
    private static IEnumerator LoadLinks(string type, Action<DocumentRegistry> result)
    {
        WWW www = new WWW(CobittoLoaderScript.GetStreamingAssetsPath() + "cache/" + type + "/registry.xml");
        yield return www;
        result(DocumentRegistryReader.Read(new MemoryStream(www.bytes)));
    }

    /// <summary>
    /// Returns the loader on a named object, creating the object under FrenbeeWorld if none with
    /// that name exists. An object found by name is returned as it is, so the result is null when
    /// it has no CobittoLoaderScript. target caches the object for later calls.
    /// </summary>
    public static CobittoLoaderScript GetFrenbeeGameObject(string name, ref GameObject target)
    {
        if (target == null)
        {
            target = GameObject.Find(name);
            if (target == null)
            {
                target = new GameObject(name);
                target.AddComponent<CobittoLoaderScript>();

                GameObject world = null;
                // This call also creates FrenbeeWorld when it is missing, so the new child gets a
                // parent.
                GetFrenbeeWorldGameObject(ref world);
                if (world != null)
                {
                    target.transform.parent = world.transform;
                }
            }
        }
        return target.GetComponent<CobittoLoaderScript>();
    }

    /// <summary>
    /// Finds FrenbeeWorld or creates it with a FrenbeeScript. Only a world created here is marked
    /// to survive scene loads.
    /// </summary>
    public static FrenbeeScript GetFrenbeeWorldGameObject(ref GameObject target)
    {
        if (target == null)
        {
            target = GameObject.Find("FrenbeeWorld");
            if (target == null)
            {
                target = new GameObject("FrenbeeWorld");
                target.AddComponent<FrenbeeScript>();
                DontDestroyOnLoad(target);
            }
        }
        return target.GetComponent<FrenbeeScript>();
    }

    /// <summary>
    /// Reads true if either renderer is enabled; setting the value applies it to both. Each access
    /// goes through GetFrenbeeGameObject and can create the objects. A newly created object has no
    /// SkinnedMeshRenderer, so it reads as hidden.
    /// </summary>
    public static bool Visible
    {
        get
        {
            return GetVisible("MyAvatar") || GetVisible("MyRoom");
        }
        set
        {
            SetVisible("MyAvatar", value);
            SetVisible("MyRoom", value);
        }
    }

    private static void SetVisible(string name, bool value)
    {
        GameObject gameObj = null;
        var script = GetFrenbeeGameObject(name, ref gameObj);

        SkinnedMeshRenderer element = gameObj.GetComponent<SkinnedMeshRenderer>();
        if (element == null)
            return;

        element.enabled = value;
    }

    private static bool GetVisible(string name)
    {
        GameObject gameObj = null;
        var script = GetFrenbeeGameObject(name, ref gameObj);

        SkinnedMeshRenderer element = gameObj.GetComponent<SkinnedMeshRenderer>();
        if (element == null)
            return false;

        return element.enabled;
    }

    private void LoadBackground()
    {
        CobittoLoaderScript script = GetFrenbeeGameObject("MyRoom", ref this.background);
        // Uses the first non-obsolete "room" match as the default room.
        var items = Searcher.Matches(this.BackgroundRegistry.Items, Core.Gender, new string[] { "room" }, new string[] { "obsolete" }, true);
        if (items.Count <= 0)
        {
            Debug.Log("My Room background not found.");
        }
        else
        {
            script.Load("background", items[0].Id);
        }
    }

    public void LoadBackground(Guid id)
    {
        CobittoLoaderScript script = GetFrenbeeGameObject("MyRoom", ref this.background);
        script.Load("background", id);
    }

    /// <summary>
    /// Lists "stage" backgrounds. An empty list is still returned, after a log line.
    /// </summary>
    public List<DocumentLink> GetBackgrounds()
    {
        var backgrounds = Searcher.Matches(this.BackgroundRegistry.Items, Core.Gender, new string[] { "stage" }, new string[] { "obsolete" }, true);
        if (backgrounds.Count <= 0)
        {
            Debug.Log("background not found.");
        }
        return backgrounds;
    }

    /// <summary>
    /// Loads the current aspects and the first "Dress" animation into MyAvatar. This needs
    /// AnimationRegistry, and also AspectRegistry when Aspects is null.
    /// </summary>
    private void LoadAvatar()
    {
        CobittoLoaderScript script = GetFrenbeeGameObject("MyAvatar", ref this.avatar);
        // For Both or None the avatar is hidden and nothing is loaded.
        if (Core.Gender == Gender.Both || Core.Gender == Gender.None)
        {
            SkinnedMeshRenderer element = this.avatar.GetComponent<SkinnedMeshRenderer>();
            if (element != null)
                element.enabled = false;
            return;
        }

        if (this.Aspects == null)
        {
            this.Aspects = AspectHelper.GetDefaultAspect(this.AspectRegistry, Core.Gender);
        }
        // Logs the names in a form such as aspects { "A", "B", } for two aspects A and B.
        StringBuilder text = new StringBuilder();
        text.Append("aspects { ");
        this.Aspects.ForEach((aspect) =>
        {
            text.Append("\"");
            text.Append(aspect.Name);
            text.Append("\", ");
        });
        text.Append("}");
        Core.Log(text.ToString());
        script.Load(this.Aspects);
        script.enabled = true;
        // This search does not take a gender, so the first matching animation is used for either
        // gender.
        var animations = Searcher.Matches(this.AnimationRegistry.Items, new string[] { "animation", "Dress" }, new string[] { "obsolete" }, true);
        if (animations.Count > 0)
            script.Load("animation", animations[0].Id);
        else
            Debug.Log("Animation Dress not found.");
    }

    /// <summary>
    /// Removes each aspect whose comma-separated Semantics has an entry exactly equal to semantic.
    /// For example, "glasses,face" matches "glasses", but "sunglasses" does not. Returns the
    /// removed count and reloads the avatar even when the count is zero. Expects Aspects to be
    /// non-null.
    /// </summary>
    public int RemoveAspect(string semantic)
    {
        int count = this.Aspects.RemoveAll((link) => link.Semantics.Split(',').Contains(semantic));
        // The list was changed in place, so this re-publishes the same list to Core without the
        // setter's sort.
        Core.Aspects = this.Aspects;
        this.LoadAvatar();
        return count;
    }

    public void ChangeAspect(DocumentLink link)
    {
        // AspectHelper.Change derives the new list from the current one and the picked link.
        // Assigning through the setter sorts the result.
        this.Aspects = AspectHelper.Change(this.AspectRegistry, Core.Gender, this.Aspects, link);
        this.LoadAvatar();
    }

    public List<DocumentLink> Aspects
    {
        get
        {
            return this.aspects;
        }
        set
        {
            // Sorts the given list in place before storing it, and the same list object goes to
            // Core.Aspects. A null value is stored as it is.
            if (value != null) value.Sort();
            this.aspects = value;
            Core.Aspects = value;
        }
    }

	/// <summary>
	/// Returns to the gender's default aspects and the default room.
	/// </summary>
	public void ResetAspects()
	{
		this.Aspects = AspectHelper.GetDefaultAspect(this.AspectRegistry, Core.Gender);
		this.LoadAvatar();
		this.LoadBackground();
	}
	
	public void OnDownloaded(AvatarAspect aspect)
	{
		Core.SetDownloadedAspects(aspect);
		// Assigns the field directly, so the list from Core is not re-sorted before the avatar
		// loads.
		this.aspects = Core.Aspects;
		this.LoadAvatar();
		this.LoadBackground();
	}
}
