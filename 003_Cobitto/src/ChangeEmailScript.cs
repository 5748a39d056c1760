/*
 * Edits the account's email address. Initialize loads stored account data into edit, replaces its
 * email with Core.Email and builds a list with one email field plus Clear and Save buttons. It
 * then calls Core.SignIn with an empty callback. OnGUI draws the list and then copies edit into
 * account, whose email Save sends through Core.Client.EditProfile. A successful reply writes the
 * server's email into the stored account, and the back control leads to the Account level.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class ChangeEmailScript : SceneScript {
  #region フィールド

  private ItemList list;
  private readonly Account account = new Account() {
    Name = string.Empty,
    Email = string.Empty,
    Password = string.Empty
  };
  private readonly Account edit = new Account() {
    Name = string.Empty,
    Email = string.Empty,
    Password = string.Empty
  };
  private bool changed;
  private bool available;

  #endregion

  #region コンストラクター

  public ChangeEmailScript() {
  }

  #endregion

  #region MonoBehaviour のメンバー

  void Update() {
    if (changed) {
      if (!Core.Busy) {
        changed = false;
      }
    }
  }

  /// <summary>
  /// Save is enabled only for a valid email address; name and password are not checked here.
  /// </summary>
  private bool IsValid() {
    return Core.IsValidEmailAddress(edit.Email);
  }

  #endregion

  #region SceneScript のメンバー

  public override void Initialize() {
    ResourcesScript resources = Core.ResourcesScript;

    Core.InitializeServerSettings();

    Core.LoadAccount(edit);
    // Core's current email replaces whatever email LoadAccount put into edit.
    edit.Email = Core.Email;

    GUILayoutOption width = GUILayout.Width(752.0f);

    list = new ItemList(0) {
      Items = new List<ItemFolder> {
        ItemFolder.Space(12.0f),

        new ItemFolder(2) {
          GUI = (item, selected) => {
            GUILayout.BeginVertical();

            GUILayout.Label(TextResource.email_address, resources.LabelStyle, width, GUILayout.Height(66.0f));

            // The field is Core's name-or-email input; the stricter email rule is applied only
            // through IsValid.
            edit.Email = Core.AccountNameOrEmailAddressField(
              edit.Email,
              ref selected,
              true,
              selected ? resources.EditableTextAreaStyle : resources.TextAreaStyle,
              width, GUILayout.Height(96.0f));

            GUILayout.EndVertical();

            return selected;
          }
        },
        ItemFolder.Space(12.0f),

        ItemFolder.BeginHorizontal,
        ItemFolder.Space(52.0f),
        new ItemFolder(2) {
          Name = TextResource.button_clear,
          Width = 300.0f,
          Click = () => {
            edit.Name = string.Empty;
            edit.Email = string.Empty;
            edit.Password = string.Empty;
          }
        },
        ItemFolder.Space(48.0f),
        new ItemFolder(2) {
          Name = TextResource.button_save,
          Width = 300.0f,
          IsEnabled = IsValid,
          Click = () => {
            Core.EnterBusy();

            // Only the email argument is filled, and the other two are null. account.Email is the
            // value copied from edit at the end of the previous OnGUI pass.
            Core.Client.EditProfile(null, account.Email, null, (react, ex) => {
              // Busy ends as soon as the reply arrives; the result is then handled in a queued
              // task.
              Core.LeaveBusy();

              Core.EnqueueTask(() => {
                if (Core.Test(react, ex)) {
                  // The stored account is reloaded into a fresh object, so only its email changes,
                  // and that email is taken from the server's reply rather than from the field.
                  Account account2 = new Account();
                  Core.LoadAccount(account2);
                  account2.Email = react.Content.Account.Email;
                  Core.SaveAccount(account2);
                  Core.ShowOkDialog(TextResource.email_changed);
                }
              });
            });
          }
        },
        ItemFolder.EndHorizontal
      }
    };

    // Sign-in runs after the list is built; its result is not used here.
    Core.SignIn((react, ex) => {
    });
  }

  #endregion

  #region MonoBehaviour のメンバー

  void OnGUI() {
    Core.SetGUIMatrix();
    Core.OnDialogGUI();
    Core.OnBackGUI("Account");

    ResourcesScript resources = Core.ResourcesScript;
    GUILayout.BeginArea(new Rect(916.0f, 210.0f, 824.0f, 750.0f), resources.PaneStyle);

    list.OnGUI();
    if (edit.Name != account.Name ||
      edit.Email != account.Email ||
      edit.Password != account.Password) {
      account.Name = edit.Name;
      account.Email = edit.Email;
      account.Password = edit.Password;
      changed = true;
    }

    GUILayout.EndArea();
  }

  #endregion
}
