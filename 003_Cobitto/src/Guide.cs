/*
 * Keeps one guide overlay across scene loads and draws it in front using Core's GUI matrix.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class Guide : MonoBehaviour {
  #region MonoBehaviour
  private void Start() {
    DontDestroyOnLoad(this);
    Core.AvoidDuplication(this);
  }
  private void OnGUI() {
    GUI.depth = -2000;
    // The matrix is set before drawing so the guide uses the same coordinate scaling as the rest
    // of the GUI.
    Core.SetGUIMatrix();
    Core.OnGuideGUI();
  }
  #endregion
}
