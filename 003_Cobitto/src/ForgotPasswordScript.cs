/*
 * Password-reset request form. Initialize prefills edit from the saved account, and OnGUI copies
 * edit into account when they differ, as in the sign-up form. The request button is enabled only
 * when the email field holds a valid address; it sends account.Email to Core.Client.ResetPassword
 * and shows a dialog with the outcome.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class ForgotPasswordScript : SceneScript {
	private ItemList list;
	private bool changed;
	private bool available;
	private readonly Account account = new Account {
		Name = string.Empty,
		Email = string.Empty,
		Password = string.Empty,
	};
	private readonly Account edit = new Account {
		Name = string.Empty,
		Email = string.Empty,
		Password = string.Empty,
	};

	void Update () {
		if (changed && !Core.Busy) {
			changed = false;
		}
	}

	private bool IsValid() {
		return Core.IsValidEmailAddress(edit.Email);
	}

	public override void Initialize() {
		var resources = Core.ResourcesScript;
		Core.InitializeServerSettings();
		// Loads the saved account into edit so the email field starts filled; account catches up
		// on the first OnGUI pass.
		Core.LoadAccount(edit);
		var w = GUILayout.Width(752f);
		list = new ItemList {
			Items = new List<ItemFolder> {
				new ItemFolder(ItemType.NamePage) {
					GUI = delegate(ItemFolder item, bool selected) {
						GUILayout.Label(TextResource.forgot_password, Core.ResourcesScript.LabelStyle);
						return selected;
					},
				},
				new ItemFolder(ItemType.NamePage) {
					GUI = delegate(ItemFolder item, bool selected) {
						GUILayout.Label(TextResource.forgot_password_description, Core.ResourcesScript.TextAreaStyle);
						return selected;
					},
				},
				new ItemFolder(ItemType.NamePage) {
					GUI = delegate(ItemFolder item, bool selected) {
						GUILayout.BeginVertical();
						GUI.SetNextControlName(TextResource.account_name);
						GUILayout.Label(TextResource.email_address, resources.LabelStyle, w, GUILayout.Height(66f));
						// The field accepts an account name or an email address, but IsValid
						// enables the request only for a valid email address.
						edit.Email = Core.AccountNameOrEmailAddressField(edit.Email, ref selected, true,
							selected ? resources.EditableTextAreaStyle : resources.TextAreaStyle, w, GUILayout.Height(96f));
						GUILayout.EndVertical();
						return selected;
					},
				},
				ItemFolder.Space(12f),
				new ItemFolder(ItemType.NamePage) {
					IsCollapsed = () => { return true; },
					GUI = delegate(ItemFolder item, bool selected) {
						GUILayout.BeginVertical();
						GUILayout.Label(TextResource.password, resources.LabelStyle, w, GUILayout.Height(66f));
						edit.Password = Core.PasswordField(edit.Password, ref selected, true,
							selected ? resources.EditableTextAreaStyle : resources.TextAreaStyle, w, GUILayout.Height(96f));
						GUILayout.EndVertical();
						return selected;
					},
				},
				ItemFolder.Space(12f),
				ItemFolder.BeginHorizontal,
				ItemFolder.Space(52f),
				new ItemFolder(ItemType.NamePage) {
					Name = TextResource.button_clear,
					Width = 300f,
					Click = () => {
						edit.Name = string.Empty;
						edit.Email = string.Empty;
						edit.Password = string.Empty;
					},
				},
				ItemFolder.Space(48f),
				new ItemFolder(ItemType.NamePage) {
					Name = TextResource.button_request,
					Width = 300f,
					IsEnabled = () => {
						return IsValid();
					},
					Click = delegate() {
						// Enters busy before the call and leaves it first thing in the callback,
						// before any dialog is shown.
						Core.EnterBusy();
						Core.InitializeServerSettings();
						Core.Client.ResetPassword(account.Email, delegate(Result<bool> react2, Exception ex2) {
							try {
								Core.LeaveBusy();
								if (Core.Test(react2, ex2)) {
									Core.ShowOkDialog(TextResource.forgot_password_sent);
								} else if (react2 != null && !react2.Content) {
									Core.ShowOkDialog(TextResource.forgot_password_not_sent);
								}
							} catch (Exception e) {
								// Exceptions from the dialog calls are logged rather than let out
								// of the callback.
								Debug.LogException(e);
							}
						});
					},
				},
				ItemFolder.EndHorizontal,
			},
		};
	}

	private void OnGUI() {
		Core.SetGUIMatrix();
		Core.OnDialogGUI();
		Core.OnBackGUI("Account");
		var resources = Core.ResourcesScript;
		// Unlike the sign-up form, the list is drawn and copied into account even while busy.
		GUILayout.BeginArea(new Rect(916f, 210f, 824f, 750f), resources.PaneStyle);
		list.OnGUI();
		if (edit.Name != account.Name
				|| edit.Email != account.Email
				|| edit.Password != account.Password) {
			account.Name = edit.Name;
			account.Email = edit.Email;
			account.Password = edit.Password;
			changed = true;
		}
		GUILayout.EndArea();
	}
}
