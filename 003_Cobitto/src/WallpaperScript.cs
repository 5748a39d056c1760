/*
 * Tiles Image across the screen and scrolls it sideways. t wraps from 0 to 1 once per second and
 * offsets the texture horizontally, with texture coordinates spanning about 35.6 by 20.
 */
using UnityEngine;

public class WallpaperScript : MonoBehaviour
{
    public Texture2D Image;

    private float t = 0;

    void Start()
    {
        Core.AvoidDuplication(this);
        DontDestroyOnLoad(this);
    }

    void Update()
    {
        t = (t + Time.deltaTime * 1.0f) % 1.0f;
    }

    void OnGUI()
    {
        GUI.depth = 2000;

        float aspect = 16.0f / 9.0f;

        GUI.DrawTextureWithTexCoords(new Rect(0, 0, Core.Width, Core.Height), Image, new Rect(t, 0, 20 * aspect, 20));
    }
}
