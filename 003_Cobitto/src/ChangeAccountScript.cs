/*
 * Lets the user sign in as a different account. edit holds what the fields show, account copies
 * edit at the end of each OnGUI pass, and the sign-in button sends the copied values. Initialize
 * loads the stored account into edit and builds a list with name and password fields and two
 * buttons. Sign-in runs Core.SignIn and then Core.GetUsers, keeping Core busy until those
 * callbacks resolve, and returns to the Top level after success or after a sync-failure dialog.
 * While Core is busy the list is not drawn, so fields and buttons cannot be used during the
 * requests.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class ChangeAccountScript : SceneScript {
  #region フィールド

  private ItemList list;
  /// <summary>
  /// Last values seen in edit; OnGUI overwrites it with edit whenever any of the three fields
  /// differs.
  /// </summary>
  private readonly Account account = new Account() {
    Name = string.Empty,
    Email = string.Empty,
    Password = string.Empty
  };
  /// <summary>
  /// Backing values for the text fields, filled from saved account data in Initialize and emptied
  /// by Clear.
  /// </summary>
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

  public ChangeAccountScript() {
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
  /// Sign-in is enabled only when the name is a valid account name or email address and the
  /// password passes Core's check; Email is not tested.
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
          GUI = (item, selected) => {
            GUILayout.BeginVertical();

            GUI.SetNextControlName(TextResource.account_name);
            GUILayout.Label(TextResource.account_name_or_email_address, resources.LabelStyle, width, GUILayout.Height(66.0f));

            // selected is passed by ref and then returned from the callback; it also chooses the
            // editable style.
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
            // Clears all three values, including Email, which no field in this scene shows.
            edit.Name = string.Empty;
            edit.Email = string.Empty;
            edit.Password = string.Empty;
          }
        },
        ItemFolder.Space(48.0f),
        new ItemFolder(2) {
          Name = TextResource.button_sign_in,
          Width = 300.0f,
          IsEnabled = IsValid,
          Click = () => {
            Core.EnterBusy();

            // account, not edit, is sent; it equals edit as of the last OnGUI pass.
            Core.SignIn(Core.ConvertAccount(account), false,
            (react, ex) => {
              if (Core.TestResult(react, ex)) {
                // Sign-in success does not finish the flow: users are fetched next, and busy is
                // released only after that result.
                Core.GetUsers((react2, ex2) => {
                  if (Core.TestResult(react2, ex2)) {
                    Core.EnqueueTask(() => {
                      Core.LeaveBusy();
                      Core.PopLevel("Top");
                    });
                  } else {
                    // A sync failure still ends at Top, but only after the OK dialog is dismissed.
                    Core.LeaveBusy();

                    Core.ShowOkDialog(TextResource.failed_to_synchronize,  (react3, ex3) => {
                      Core.EnqueueTask(() => {
                        Core.PopLevel("Top");
                      });
                    });
                  }
                });
              } else {
                Core.LeaveBusy();

                // When there is a response, a generic sign-in failure message is shown. When there
                // is none, the response and exception are passed to ShowOkDialog unchanged.
                if (react != null) {
                  Core.ShowOkDialog(TextResource.failed_to_sign_in, (react2, ex2) => {
                  });
                } else {
                  Core.ShowOkDialog(react, ex);
                }
              }
            });
          }
        },
        ItemFolder.EndHorizontal
      }
    };
  }

  #endregion

  #region MonoBehaviour のメンバー

  void OnGUI() {
    Core.SetGUIMatrix();
    Core.OnDialogGUI();
    Core.OnBackGUI();

    ResourcesScript resources = Core.ResourcesScript;
    GUILayout.BeginArea(new Rect(916.0f, 210.0f, 824.0f, 750.0f), resources.PaneStyle);

    // Skipping the list while busy keeps the fields and buttons out of reach during the sign-in
    // requests.
    if (!Core.Busy) {
      list.OnGUI();
    }
    // Runs after the list, so text typed in this pass reaches account in the same frame.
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
