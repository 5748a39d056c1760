/*
 * Builds the account menu scene. Initialize signs out, then assembles an ItemList with navigation
 * buttons in a left column and a right pane that shows the account name and email. OnGUI draws
 * dialogs, the back control and that list on every GUI pass. Which buttons and pane items appear
 * is decided on each pass by IsCollapsed callbacks that read Core.HasAccount, so one list serves
 * both states without being rebuilt. Five buttons only push another level by name; sign-out is the
 * one that changes state here.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class AccountScript : SceneScript {
  #region フィールド

  /// <summary>
  /// Built in Initialize and read by OnGUI, so Initialize has to run before the first GUI pass.
  /// </summary>
  private ItemList list;

  #endregion

  #region コンストラクター

  public AccountScript() {
  }

  #endregion

  #region SceneScript のメンバー

  public override void Initialize() {
    Core.WorldVisible = false;
    Core.WallpaperVisible = true;
    // Core.SignOut runs every time this scene initializes, before the list is built.
    Core.SignOut();

    ResourcesScript resources = Core.ResourcesScript;

    // Shared width for the right-pane labels and fields; it fits inside the 824-wide pane.
    GUILayoutOption width = GUILayout.Width(752.0f);

    list = new ItemList(0) {
      Items = new List<ItemFolder> {
        ItemFolder.BeginArea(new Rect(180.0f, 272.0f, 736.0f, 660.0f)),

        ItemFolder.BeginVertical(736.0f, 660.0f),
        Core.CreateTabItem(TextResource.button_account, () => {
          return true;
        }, () => {
        }),
        new ItemFolder(2) {
          Name = TextResource.scene_create_account,
          IsCollapsed = () => {
            // Collapsed while an account exists. Create account, change account and forgot
            // password use this test, and sign out, change password and change email use its
            // negation, so each state shows three buttons.
            return Core.HasAccount;
          },
          Click = () => {
            Core.PushLevel("CreateAccount");
          }
        },
        new ItemFolder(2) {
          Name = TextResource.scene_change_account,
          IsCollapsed = () => {
            return Core.HasAccount;
          },
          Click = () => {
            Core.PushLevel("ChangeAccount");
          }
        },
        new ItemFolder(2) {
          Name = TextResource.button_sign_out,
          IsCollapsed = () => {
            return !Core.HasAccount;
          },
          Click = () => {
            // Core state is cleared first. Busy is then held until the avatar reset calls back,
            // which shows the signed-out dialog and releases busy.
            Core.Clear();

            Core.EnterBusy();
            Core.SetAvatarToDefault(this, Gender.None, () => {
              Core.ShowOkDialog(TextResource.signed_out);
              Core.LeaveBusy();
            });
          }
        },
        new ItemFolder(2) {
          Name = TextResource.scene_change_password,
          IsCollapsed = () => {
            return !Core.HasAccount;
          },
          Click = () => {
            Core.PushLevel("ChangePassword");
          }
        },
        new ItemFolder(2) {
          Name = TextResource.forgot_password,
          IsCollapsed = () => {
            return Core.HasAccount;
          },
          Click = () => {
            Core.PushLevel("ForgotPassword");
          }
        },
        new ItemFolder(2) {
          Name = TextResource.scene_change_email,
          IsCollapsed = () => {
            return !Core.HasAccount;
          },
          Click = () => {
            Core.PushLevel("ChangeEmail");
          }
        },
        ItemFolder.FlexibleSpace,
        ItemFolder.EndVertical,

        ItemFolder.EndArea,

        ItemFolder.BeginArea(new Rect(916.0f, 210.0f, 824.0f, 750.0f), resources.PaneStyle),
        new ItemFolder(0) {
          IsCollapsed = () => {
            return !Core.HasAccount;
          },
          GUI = (item, selected) => {
            GUILayout.BeginVertical();

            GUI.SetNextControlName(TextResource.account_name);
            GUILayout.Label(TextResource.account_name, resources.LabelStyle, width, GUILayout.Height(66.0f));

            // The returned text is discarded, and false is passed where the edit scenes pass true,
            // so nothing typed here is stored.
            Core.AccountNameField(
              Core.AccountName,
              ref selected,
              false,
              resources.TextAreaStyle,
              width, GUILayout.Height(96.0f));

            GUILayout.EndVertical();

            // These pane callbacks return false, whereas the edit scenes return the field's
            // selected state.
            return false;
          }
        },
        new ItemFolder(0) {
          IsCollapsed = () => {
            return !Core.HasAccount;
          },
          GUI = (item, selected) => {
            GUILayout.BeginVertical();

            GUI.SetNextControlName(TextResource.email_address);
            GUILayout.Label(TextResource.email_address, resources.LabelStyle, width, GUILayout.Height(66.0f));

            Core.AccountNameOrEmailAddressField(
              Core.Email,
              ref selected,
              false,
              resources.TextAreaStyle,
              width, GUILayout.Height(96.0f));

            GUILayout.EndVertical();

            return false;
          }
        },
        new ItemFolder(0) {
          IsCollapsed = () => {
            // Shown only when no account exists, filling the pane with Core's empty-content view
            // in place of the two fields.
            return Core.HasAccount;
          },
          GUI = (item, selected) => {
            Core.OnEmptyContentGUI();

            return false;
          }
        },
        ItemFolder.EndArea
      }
    };
  }

  #endregion

  #region MonoBehaviour のメンバー

  void OnGUI() {
    // The matrix is set before any drawing, so dialogs, the back control and the list all use it;
    // the list is drawn last.
    Core.SetGUIMatrix();
    Core.OnDialogGUI();
    Core.OnBackGUI();
    list.OnGUI();
  }

  #endregion
}
