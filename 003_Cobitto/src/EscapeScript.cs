using UnityEngine;

/// <summary>
/// Quits on start; in the editor it pauses play instead, since Application.Quit does nothing there.
/// </summary>
public class EscapeScript : MonoBehaviour {
	// Use this for initialization
	void Start () {
		StatisticsLogger.Quit();
		if (Application.isEditor) {
			Debug.Break();
		} else {
			Application.Quit();
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
