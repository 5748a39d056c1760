/*
 * Sign-up form for account name, email and password. Text fields write into edit; OnGUI copies
 * edit into account whenever they differ and sets changed, and Update then asks the server whether
 * the name is available, one check at a time. The OK button, enabled once name, email and password
 * each pass Core's validation, submits account with SignAction.SignUp and on success saves it and
 * returns to the Top level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class CreateAccountScript : SceneScript {
	public GUIStyle AvailableStyle;
	public GUIStyle NotAvailableStyle;
	private ItemList list;
	private bool changed;
	private bool available;
	private bool busy_available;
	/// <summary>
	/// account is the committed copy used for availability checks and sign-up; edit is what the
	/// fields change.
	/// </summary>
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
	/// <summary>
	/// Shown as unavailable until the first check answers.
	/// </summary>
	private string availabilityText = TextResource.account_name_unavailable;

	private bool Available {
		get { return available; }
	}

	void Update () {
		// busy_available blocks overlapping checks; changed is cleared before the request so edits
		// made while it runs start another check afterwards.
		if (changed && !Core.Busy && !busy_available) {
			changed = false;
			busy_available = true;
			Core.Client.IsAccountAvailable(account, delegate(Result<bool> react, Exception ex) {
				if (Core.TestResult(react, ex)) {
					available = react.Content;
					availabilityText = available ? TextResource.account_name_available : TextResource.account_name_unavailable;
				} else if (ErrorCode.InvalidAccountName.Matches(react.Error)) {
					available = false;
					availabilityText = Core.GetTextFromErrorCodeText(react.Error.Code) ?? TextResource.account_name_unavailable;
				} else if (ErrorCode.AccountNameCannotBeBlank.Matches(react.Error)) {
					available = false;
					availabilityText = TextResource.account_name_unavailable;
				} else if (react.Message == "Not available") {
					available = false;
					availabilityText = TextResource.account_name_unavailable;
				}
				busy_available = false;
	  		});
		}
	}

	private bool IsValid() {
		return Core.IsValidAccountName(account.Name)
	 		&& Core.IsValidEmailAddress(account.Email)
			&& Core.IsValidPassword(account.Password);
	}

	public override void Initialize() {
		var resources = Core.ResourcesScript;
		Core.InitializeServerSettings();
		// One width option shared by labels, fields and boxes so the column lines up at 752
		// pixels.
		var w = GUILayout.Width(752f);
		list = new ItemList {
			Items = new List<ItemFolder> {
				ItemFolder.BeginVertical(resources.PaneStyle),
				new ItemFolder(ItemType.NamePage) {
					GUI = delegate(ItemFolder item, bool selected) {
						GUILayout.Label(TextResource.account_name, resources.LabelStyle, w, GUILayout.Height(66f));
						this.edit.Name = Core.AccountNameField(this.edit.Name, ref selected, true,
							selected ? resources.EditableTextAreaStyle : resources.TextAreaStyle, w, GUILayout.Height(96f));
						GUILayout.Box(this.availabilityText, this.available ? AvailableStyle : NotAvailableStyle, w);
						return selected;
					},
				},
				ItemFolder.Space(12f),

				new ItemFolder(ItemType.NamePage) {
					GUI = delegate(ItemFolder item, bool selected) {
						GUILayout.Label(TextResource.email_address, resources.LabelStyle, w, GUILayout.Height(66f));
						this.edit.Email = Core.TextArea(this.edit.Email, ref selected, true, 256, false, false,
							selected ? resources.EditableTextAreaStyle : resources.TextAreaStyle, w, GUILayout.Height(96f));
						return selected;
					},
				},
				ItemFolder.Space(12f),

				new ItemFolder(ItemType.NamePage) {
					GUI = delegate(ItemFolder item, bool selected) {
						GUILayout.Label(TextResource.password, resources.LabelStyle, w, GUILayout.Height(66f));
						this.edit.Password = Core.PasswordField(this.edit.Password, ref selected, true,
							selected ? resources.EditableTextAreaStyle : resources.TextAreaStyle, w, GUILayout.Height(96f));
						return selected;
					},
				},
				ItemFolder.BeginHorizontal,
				ItemFolder.Space(52f),
				new ItemFolder(ItemType.NamePage) {
					Name = TextResource.button_clear,
					Width = 300f,
					IsEnabled = () => {
						// Tests the committed copy, which matches the fields only after the next
						// OnGUI pass copies them over.
						return !string.IsNullOrEmpty(this.account.Name)
													|| !string.IsNullOrEmpty(this.account.Email)
													|| !string.IsNullOrEmpty(this.account.Password);
					},
					Click = () => {
						Debug.Log("button_clear clicked.");
						this.edit.Name = string.Empty;
						this.edit.Email = string.Empty;
						this.edit.Password = string.Empty;
					},
				},
				ItemFolder.Space(48f),
				new ItemFolder(ItemType.NamePage) {
					Name = TextResource.button_ok,
					Width = 300f,
					IsEnabled = () => {
						return IsValid();
					},
					Click = () => {
						// Hands the committed values to the client so the sign-up request uses
						// them.
						Core.Client.SetAccount(account);
						// 入力受付を停止
						Core.EnterBusy();
						Core.Client.Sign(SignAction.SignUp, delegate(Cyvanix.Cobitto.Net.Result<bool> react, Exception ex) {
							if (Core.TestResult(react, ex)) {
								Core.EnqueueTask(delegate() {
									Core.LeaveBusy();
									Core.FrenbeeName = Core.Client.User.DisplayName;
									Core.SaveAccount(this.account);
									// サインが成功したら入力受付を戻して、メインメニューに戻す
									Core.PopLevel("Top");
									Core.ShowProfile(Core.Client.User);
								});
							} else {
								// 失敗のダイアログを表示。入力受付を戻す
								Core.ShowOkDialog(react, ex);
								Core.LeaveBusy();
							}
						});
					},
				},
				ItemFolder.EndHorizontal,
				ItemFolder.EndVertical,
			},
		};
		// Debug builds add a button that fills the form with random test values; r = 42 gives the
		// name fm_test_0042 and the password 00420042.
		if (Debug.isDebugBuild) {
			list.Items.Add(new ItemFolder(ItemType.NamePage) {
				Name = "[dev] Random",
				Click = delegate() {
					var r = new System.Random().Next(10000);
					this.edit.Name = string.Format("fm_test_{0:0000}", r);
					this.edit.Email = string.Format("fm_test_{0:0000}@test.example", r);
					this.edit.Password = string.Format("{0:0000}{0:0000}", r);
				},
			});
		}
	}

	private void OnGUI() {
		Core.SetGUIMatrix();
		Core.OnDialogGUI();
		Core.OnBackGUI();
		GUILayout.BeginArea(new Rect(916f, 210f, 824f, 750f));
		// While busy the form is neither drawn nor copied into account, so the values sent for
		// sign-up stay fixed during the request.
		if (!Core.Busy) {
			list.OnGUI();
			if (edit.Name != account.Name
					|| edit.Email != account.Email
					|| edit.Password != account.Password) {
				account.Name = edit.Name;
				account.Email = edit.Email;
				account.Password = edit.Password;
				changed = true;
			}
		}
		GUILayout.EndArea();
	}
}
