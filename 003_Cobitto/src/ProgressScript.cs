/*
 * Draws a texture that spins continuously, as a progress indicator, above other GUI and keeps it
 * alive across scene loads.
 */
using UnityEngine;

public class ProgressScript : MonoBehaviour
{
    public Texture ProgressTexture;
    public bool alignCenter;
    public Vector3 center = new Vector3(-49.5f, -49.5f, 0f);
    public Vector3 position = new Vector3(-58f, 58f, 0f);
    public Vector2 size = new Vector2(100f, 100f);
    public float Velocity = 1f;
    public int depth = -500;
    private System.DateTime startTime;

    void Start()
    {
		// find existing object whose name equals this
		Object[] objs = GameObject.FindSceneObjectsOfType(typeof(GameObject));
		foreach(Object o in objs) {
			// Any other scene object with the same name is destroyed, so only the newest indicator
			// remains.
			if (o != null && o != gameObject && o.name == gameObject.name) {
				Destroy(o);
			}
		}
		// prepare DontDestroyOnLoad
		DontDestroyOnLoad(gameObject);
		startTime = System.DateTime.Now;
	}
	
	void OnGUI()
	{
		GUI.depth = depth;
		
		// Angle in degrees: 360 per second multiplied by Velocity, so with Velocity 1 the texture
		// is at 90 degrees after 0.25 s.
		float delta = (float)((System.DateTime.Now - startTime).TotalSeconds * 360d * Velocity);
		
		// Points are offset by center first, so the texture turns about that point, then rotated
		// and moved to the anchor (screen centre or top-right corner) plus position, then scaled
		// by the GUI scale.
		GUI.matrix = 
			Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Core.GetGUIScale()) *
			Matrix4x4.TRS((alignCenter ? new Vector3(Core.Width, Core.Height, 0f) * 0.5f : new Vector3(Core.Width, 0f, 0f)) + position, Quaternion.Euler(0f, 0f, delta), Vector3.one) *
			Matrix4x4.TRS(center, Quaternion.identity, Vector3.one);

		GUI.DrawTexture(new Rect(0f, 0f, size.x, size.y), ProgressTexture);
	}
}
