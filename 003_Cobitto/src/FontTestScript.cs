/*
 * Draws four sample labels side by side, labelled sizes 8, 16, 32 and 64 and each using its own
 * style, then one line of Japanese text in the third style.
 */
using UnityEngine;

public class FontTestScript : MonoBehaviour
{
    public GUIStyle Style1, Style2, Style3, Style4;
    void OnGUI() {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Size=8 W|jあ", Style1);
        GUILayout.Label("Size=16 W|jあ", Style2);
        GUILayout.Label("Size=32 W|jあ", Style3);
        GUILayout.Label("Size=64 W|jあ", Style4);
        GUILayout.EndHorizontal();
        GUILayout.Label("M+1p Mediumを画面スケーリングなしで描画しています。", Style3);
    }
}
