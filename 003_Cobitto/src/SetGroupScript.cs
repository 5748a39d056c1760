/*
 * Edits the name of the current group. Initialize copies Core.Group into a local draft, and the
 * GUI binds the draft's name to a text area. Rename sends the edit through Core.Client; on success
 * it updates Core.Group's name and leaves the screen.
 */
using UnityEngine;
using Cyvanix.Cobitto.Net;

public class SetGroupScript : SceneScript
{
    public GUIStyle NameStyle;
    public GUIStyle NameInputStyle;   
    /// <summary>
    /// Draft edited by the text area. Core.Group's name stays unchanged until the server accepts
    /// the edit.
    /// </summary>
    private readonly Group edit = new Group();
    /// <summary>
    /// Set while a rename is in flight. It hides the form so the form cannot be sent twice.
    /// </summary>
    private bool busy;

    public SetGroupScript() { }

    /// <summary>初期化</summary>
    public override void Initialize()
    {
        // Without a current group the draft keeps its defaults.
        if (Core.Group != null)
        {
            edit.Id = Core.Group.Id;
            edit.Name = Core.Group.Name;
            edit.About = Core.Group.About;
            edit.Tags = Core.Group.Tags;
            edit.Permission = Core.Group.Permission;
        }
        // A null name becomes empty so the text area starts from a string.
        if (edit.Name == null) edit.Name = string.Empty;
        Core.SignIn((react, ex) =>
        {
            Core.Log(react, ex);
        });
    }

    /// <summary>Does the GUI.</summary>
    private void OnGUI()
    {
        Core.SetGUIMatrix();
        Core.OnBackGUI();
        Core.BeginBody();
        this.OnRenameGroupGUI(0);
        Core.EndBody();
    }
    
    private void RenameGroup(string name)
    {
        busy = true;
        // Sends the unchanged group first and only sends the edited copy if that call passes
        // Core.Test; busy lasts until the last call answers.
        Core.Client.EditGroup(Core.Group, (react, ex) =>
        {
            if (Core.Test(react, ex))
            {
                Core.Client.EditGroup(edit, (react2, ex2) =>
                {
                    if (Core.Test(react2, ex2))
                    {
                        // Only the name is written back to Core.Group.
                        Core.Group.Name = edit.Name;
                        // PopLevel is queued through Core.EnqueueTask rather than called directly
                        // from the response callback.
                        Core.EnqueueTask(() =>
                        {
                            Core.PopLevel("Messages");
                        });
                    }
					busy = false;
                });
            }
            else
            {
                busy = false;
            }
        });
    }

    private void OnRenameGroupGUI(int id)
    {
        // The form is drawn only when the client is signed in and idle, so it disappears during a
        // rename.
        if (Core.Client.IsSignedIn && !busy)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(string.Empty, this.NameStyle, GUILayout.Width(128), GUILayout.Height(32));
            edit.Name = GUILayout.TextArea(edit.Name, this.NameInputStyle, GUILayout.Width(320), GUILayout.Height(64));
            ResourcesScript script = Core.ResourcesScript;
            if (Core.Button("Rename", true, Buttons.O, KeyCode.Return, GUILayout.Width(128), GUILayout.Height(64)) != InputDeviceType.None)
                this.RenameGroup(edit.Name);
            GUILayout.EndHorizontal();
        }
    }
}
