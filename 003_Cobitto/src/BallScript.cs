using UnityEngine;

/// <summary>
/// Removes its game object once duration seconds have passed.
/// </summary>
public class BallScript : MonoBehaviour {
	public GameObject particle;
	public float duration = 3.0f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		duration -= Time.deltaTime;
		if (duration < 0.0f) {
			Destroy(gameObject);
		}
	}
}
