/*
 * Changes the account password. Initialize loads the stored account into edit and builds a list
 * with a name field that is always collapsed, a password field, and Clear and Save buttons. It
 * then calls Core.SignIn with an empty callback. As in the other edit scenes, OnGUI copies edit
 * into account after drawing the list, and Save sends account.Password through
 * Core.Client.EditPassword. On success the stored account is reloaded, given the new password and
 * Core's current email, and saved again.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class ChangePasswordScript : SceneScript {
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
  /// <summary>
  /// Set when OnGUI copies a change into account, and cleared by Update once Core is no longer
  /// busy.
  /// </summary>
  private bool changed;
  private bool available;

  #endregion

  #region コンストラクター

  public ChangePasswordScript() {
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
  /// Both the hidden name, which only LoadAccount supplies, and the password must pass, so Save
  /// stays disabled if no usable name was stored.
  /// </summary>
  private bool IsValid() {
    return
      Core.IsValidAccountNameOrEmailAddress(edit.Name) &&
      Core.IsValidPassword(edit.Password);
  }

  #endregion

  #region SceneScript のメンバー

  public override void Initialize() {
    ResourcesScript resources = Core.ResourcesScript;

    Core.InitializeServerSettings();

    Core.LoadAccount(edit);

    GUILayoutOption width = GUILayout.Width(752.0f);

    list = new ItemList(0) {
      Items = new List<ItemFolder> {
        new ItemFolder(2) {
          IsCollapsed = () => {
            // Always collapsed, so this name field never shows, yet edit.Name still feeds IsValid.
            return true;
          },
          GUI = (item, selected) => {
            GUILayout.BeginVertical();

            GUI.SetNextControlName(TextResource.account_name);
            GUILayout.Label(TextResource.account_name_or_email_address, resources.LabelStyle, width, GUILayout.Height(66.0f));

            edit.Name = Core.AccountNameOrEmailAddressField(
              edit.Name,
              ref selected,
              true,
              selected ? resources.EditableTextAreaStyle : resources.TextAreaStyle,
              width, GUILayout.Height(96.0f));

            GUILayout.EndVertical();

            return selected;
          }
        },
        ItemFolder.Space(12.0f),

        new ItemFolder(2) {
          GUI = (item, selected) => {
            GUILayout.BeginVertical();

            GUILayout.Label(TextResource.password, resources.LabelStyle, width, GUILayout.Height(66.0f));

            // selected goes in by ref and comes back as the callback's result; it also chooses the
            // editable style.
            edit.Password = Core.PasswordField(
              edit.Password,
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
            // The name field is hidden, so the loaded name stays for IsValid.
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

            // Only the new password is sent; account.Password holds the value copied at the end of
            // the previous OnGUI pass.
            Core.Client.EditPassword(account.Password, (react, ex) => {
              // Busy is released on reply, before the queued task checks the result.
              Core.LeaveBusy();

              Core.EnqueueTask(() => {
                if (Core.Test(react, ex)) {
                  // Reloading into a fresh Account keeps the other stored fields, and only the
                  // password and email are overwritten before saving.
                  Account account2 = new Account();
                  Core.LoadAccount(account2);
                  account2.Password = account.Password;
                  account2.Email = Core.Email;
                  Core.SaveAccount(account2);
                  Core.ShowOkDialog(TextResource.password_changed);
                }
              });
            });
          }
        },
        ItemFolder.EndHorizontal
      }
    };

    // Sign-in runs after the list is built; its result does not affect this screen.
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

    // The list is drawn before the comparison, so text typed in this pass is copied into account
    // in the same frame.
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
