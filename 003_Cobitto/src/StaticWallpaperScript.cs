/*
 * Draws Image stretched over the whole Core.Width by Core.Height area at GUI depth 2000, behind
 * GUI with lower depths.
 */
using UnityEngine;

public class StaticWallpaperScript : MonoBehaviour
{
    public Texture2D Image;

    void Start()
    {
    }

    void Update()
    {
    }

    void OnGUI()
    {
        Core.SetGUIMatrix();

        GUI.depth = 2000;

        GUI.DrawTexture(new Rect(0, 0, Core.Width, Core.Height), Image);
    }
}
