/*
 * Lets the user mark the current group public or private and save that choice. Initialize copies
 * Core.Group into edit, the Public and Private rows change only that copy, and Save sends it
 * through Core.Client and copies the permission back on success. OnGUI shows the copy's permission
 * and, on back, offers to save when Modified.
 */
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using System.Collections.Generic;
using UnityEngine;

public class SetGroupPublicityScript : SceneScript
{
    private bool busy;

    private Group edit;

    private static React<bool> userAction;

    private readonly ItemList list = new ItemList(1);

    public override void Initialize()
    {
        edit = new Group
        {
            Id = Core.Group.Id,
            Name = Core.Group.Name,
            Permission = Core.Group.Permission,
            Tags = Core.Group.Tags
        };
        list.Items = new List<ItemFolder>
        {
            new ItemFolder(2)
            {
                Name = "Public",
                Click = () =>
                {
                    edit.Permission = GroupPermission.Public;
                }
            },
            new ItemFolder(2)
            {
                Name = "Private",
                Click = () =>
                {
                    edit.Permission = GroupPermission.Private;
                }
            },
            new ItemFolder(2)
            {
                Name = "Save",
                Click = () =>
                {
                    // This guard stops a second EditGroup request while one is pending, and OnGUI
                    // also hides the list meanwhile.
                    if (busy == false)
                    {
                        busy = true;
                        Core.Client.EditGroup(edit, (react2, ex2) =>
                        {
                            if (Core.Test(react2, ex2))
                            {
                                Core.Group.Permission = edit.Permission;
                            }
                            // This is cleared whether or not the test passed, so a failed save can
                            // be retried.
                            busy = false;
                        });
                    }
                }
            }
        };
        Core.SignIn((react, ex) => Core.Log(react, ex));
    }

    /// <summary>
    /// Name is never changed here, so this is true only when the chosen permission differs from
    /// Core.Group's.
    /// </summary>
    private bool Modified
    {
        get { return edit.Name != Core.Group.Name || edit.Permission != Core.Group.Permission; }
    }

    /// <summary>
    /// The back confirmation calls this, which passes true only when GroupTalkTest accepts the
    /// reply, and does not update Core.Group.
    /// </summary>
    private void Save(React<bool> react)
    {
        Core.Client.EditGroup(edit, (react2, ex2) =>
        {
            if (Core.GroupTalkTest(react2, ex2))
            {
                react(new Result<bool> { Content = true }, ex2);
            }
            else
            {
                react(new Result<bool>(), ex2);
            }
        });
    }

    private void OnGUI()
    {
        // GUIマトリクス
        Core.SetGUIMatrix();
        // ダイアログGUI
        Core.OnDialogGUI();
        // 戻るなら保存するか聞く
        Core.OnBackGUIWithConfirmToSave(null, Modified, "Save changes?", Save);

        Core.BeginBody();
        {
            Core.DrawPublicity(edit.Permission);
            if (Core.Client.IsSignedIn && !busy)
            {
                list.OnGUI();
            }
        }
        Core.EndBody();
    }
}
