/*
 * Holds the app's user-facing English text as static read-only string fields: error and
 * confirmation messages, button captions, screen titles, input labels, server notices and two
 * date-time patterns. Nothing here formats, validates or looks anything up. Fields whose text
 * contains {0} or {1} are composite-format patterns that callers fill in. ErrorTextResource copies
 * several of the error fields into its code table when it is first initialized. Several fields
 * hold identical text but are independent, so editing one never changes another.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static class with only field initializers, so the runtime assigns every field once, before any
/// of them is first read, and readonly prevents reassignment after that.
/// </summary>
public static class TextResource
{
	/// <summary>
	/// Error, warning by network
	/// </summary>
	public static readonly string unknown_error         = "Failed...";
	public static readonly string failed                = "Failed.";
	/// <summary>
	/// Holds exactly the same sentence as notice_unscheduled_server_maintenance further down; they
	/// are separate fields, so a wording change must be made in both.
	/// </summary>
	public static readonly string network_timeout       = "Frenbee GroupTalk is currently down for unscheduled maintenance. We will be back soon. Thanks for your patience.";
	public static readonly string succeeded             = "Succeeded.";
	/// <summary>
	/// ErrorTextResource maps code "E1.01.XX.0202" to this field. account_name_unavailable below
	/// also holds "Not available." but as its own field.
	/// </summary>
	public static readonly string account_name_already_registered   = "Not available.";
	public static readonly string email_address_is_already_registered   = "This email address is already registered.";
	public static readonly string account_name_is_empty  = "You may use \"A-Z, 0-9\" and \"_\" for your username.";
	/// <summary>
	/// Same text as the literal stored for code "E1.01.13.0111" in ErrorTextResource;
	/// ErrorTextResource also maps "E1.01.XX.0111" to this field.
	/// </summary>
	public static readonly string invalid_account_name  = "Start with (A-Z) then (A-Z), (0-9) or (_)";
	public static readonly string account_name_is_not_found  = "Username not found. Please create your account.";
	/// <summary>
	/// The 4-character minimum here is display text only and matches the "4-16 characters" in the
	/// account_name label. No code in this class checks lengths, so the numbers must be kept in
	/// step by hand.
	/// </summary>
	public static readonly string account_name_is_too_short  = "Username is too short. (Minimum 4 characters)";
	public static readonly string invalid_password_characters  = "Invalid password characters.";
	/// <summary>
	/// invalid_password and password_invalid carry identical text as two independent fields.
	/// </summary>
	public static readonly string invalid_password = "Invalid password. Please try again.";
	public static readonly string invalid_parameters_to_create_account  = "An error has occurred. (invalid parameters in your account)";
	public static readonly string request_already_sent  = "You have already requested.";
	public static readonly string failed_to_friend_request  = "An unknown error has occurred. Please try again later.";
	public static readonly string friend_request_already_sent  = "You have been invited from this user. Please accept by going to Friends Invitations.";
	public static readonly string already_friends  = "He/She is already your friend.";
	/// <summary>
	/// ErrorTextResource maps code "E1.10.11.0203" to this text.
	/// </summary>
	public static readonly string friend_request_to_me  = "You cannot send request to yourself.";
	public static readonly string no_matched_group  = "No matched groups.";
	public static readonly string no_permission_to_add_message  = "You don't have permission to make a post.";
	public static readonly string no_permission_to_set_group_permission  = "You don't have permission to change the group to public/private.";
	public static readonly string failed_to_find_users  = "Failed to users search. Please try again later.";
	public static readonly string name_cant_be_blank  = "Please enter a name to search.";
	public static readonly string irrelevant_user_id  = "An error has occurred. (Base uuid is not registered)";
	/// <summary>
	/// ErrorTextResource maps "E1.XX.XX.0052" to this field twice and "E1.XX.XX.0051" to
	/// group_name_is_too_long below.
	/// </summary>
	public static readonly string group_name_is_too_short  = "Group name is too short. (Minimum 4 characters)";
	/// <summary>
	/// The 32-character maximum matches group_name_info. If the limit changes, both strings have to
	/// change together.
	/// </summary>
	public static readonly string group_name_is_too_long  = "Group name is too long. (Maximum 32 characters)";
	public static readonly string group_tag_is_too_short = "At least one of the tags are too short. (Minimum 4 characters)";
	/// <summary>
	/// The 32 here matches group_tags_info, and the 150 on the next line matches group_about_info.
	/// </summary>
	public static readonly string group_tag_is_too_long = "At least one of the tags are too long. (Maximum 32 characters)";
	public static readonly string about_group_is_too_long = "About group is too long. (Maximum 150 characters)";
	public static readonly string failed_to_unblock_friend_due_to_not_blocking  = "You cannot unblock this user. (He/She is not listed in block list)";
	public static readonly string failed_to_sign_in  = "Failed to login. Please try again.";
	public static readonly string failed_to_synchronize  = "Failed to sync to server.";
	/// <summary>
	/// Composite-format pattern with one slot. For example, string.Format(action_to_user, "user01")
	/// gives "Select your action for", a CRLF line break, then "user01.". Formatting it with no
	/// argument throws FormatException.
	/// </summary>
	public static readonly string action_to_user  = "Select your action for \r\n{0}.";
	/// <summary>
	/// Needs two arguments. {0} goes before the colon and {1} onto the next line, so ("user01",
	/// "hello") yields "From user01:", CRLF, "hello".
	/// </summary>
	public static readonly string action_to_user_with_received_message  = "From {0}:\r\n{1}";
	public static readonly string group_to_add  = "\r\n\r\n";
	public static readonly string group_to_delete  = "Are you sure you want to delete this group?";
	public static readonly string group_to_leave  = "Are you sure you want to leave this group?";
	/// <summary>
	/// {0} is placed inside the first sentence, and the CRLF moves "Please try again later." onto
	/// its own line.
	/// </summary>
	public static readonly string failed_to_enter_group  = "Failed to join the group {0}. \r\nPlease try again later.";
	public static readonly string default_friend_request_text  = "Hi {0},\r\nadd me as your friend!";
	public static readonly string default_group_name  = "\r\n\r\n";
	/// <summary>
	/// status_frenbee_name_empty and default_display_name hold the same text, "NO FRENBEE NAME", as
	/// separate fields.
	/// </summary>
	public static readonly string status_frenbee_name_empty  = "NO FRENBEE NAME";
	public static readonly string status_frenbee_name_offline  = "OFFLINE";
	public static readonly string status_frenbee_name_failed_to_sign_in  = "LOGIN FAILED";
	public static readonly string default_display_name  = "NO FRENBEE NAME";

	/// <summary>
	/// Authentication
	/// </summary>
	public static readonly string signed_out  = "You have successfully logged out.";
	public static readonly string invalid_account_name_or_password  = "Invalid username or password. Please try again.";
	public static readonly string button_account  = "Account Info";

	/// <summary>
	/// Account
	/// </summary>
	public static readonly string account_name_available  = "Available.";
	public static readonly string account_name_unavailable  = "Not available.";
	public static readonly string account_created = "Your account was created successfully.";
	public static readonly string password_changed = "Your password has been changed.";
	public static readonly string password_invalid  = "Invalid password. Please try again.";
	public static readonly string forgot_password = "Forgot Password?";
	public static readonly string forgot_password_description = "Simply enter your email address and we will email instructions to you on how to reset your password.";
	public static readonly string forgot_password_sent = "Instructions has been sent to your email address.";
	public static readonly string forgot_password_not_sent = "Your email address is not registered in our system. Please try again.";
	public static readonly string scene_change_email  = "Change Email Address";
	public static readonly string email_changed  = "Your email address has been changed.";

	/// <summary>
	/// Friends
	/// </summary>
	public static readonly string friend_request_sent = "Your request has been sent to\r\n{0}.";
	/// <summary>
	/// Each friend_* pattern in this group takes exactly one argument, {0}. A CRLF puts the name on
	/// its own line, either after the fixed words or before them, as in friend_removed.
	/// </summary>
	public static readonly string friend_connected = "You and {0}\r\nare now connected!";
	public static readonly string friend_to_remove  = "Are you sure you want to remove\r\n{0}?";
	public static readonly string friend_removed  = "{0} \r\nhas been removed from your friends list.";
	public static readonly string friend_to_decline  = "Are you sure you want to ignore\r\n{0}?";
	public static readonly string friend_declined  = "{0} \r\nhas been ignored.";
	/// <summary>
	/// Same text as group_member_to_block; changing one leaves the other as it is.
	/// </summary>
	public static readonly string friend_to_block  = "Are you sure you want to block\r\n{0}?";
	public static readonly string friend_blocked  = "{0} \r\nhas been blocked.";
	public static readonly string friend_to_unblock  = "Are you sure you want to unblock and add friend \r\n{0}?";
	public static readonly string friend_unblocked  = "{0} \r\nhas been unblocked.";

	/// <summary>
	/// Groups
	/// </summary>
	public static readonly string group_name  = "Group Name";
	/// <summary>
	/// Begins with a space, so appending it directly to group_name gives "Group Name (Maximum 32
	/// characters)". The 32 must match group_name_is_too_long.
	/// </summary>
	public static readonly string group_name_info  = " (Maximum 32 characters)";
	public static readonly string group_about  = "About this group";
	public static readonly string group_about_info  = " (Maximum 150 characters)";
	public static readonly string group_tags  = "Search Tags";
	/// <summary>
	/// The 32-character limit stated here matches group_tag_is_too_long.
	/// </summary>
	public static readonly string group_tags_info = " (Maximum 32 characters. Search tag only works for public groups)";
	public static readonly string group_owner_info  = "Group Owner: {0}";
	public static readonly string scene_group_talk  = "Group Talk";
	public static readonly string scene_discover_group  = "Discover Groups";
	public static readonly string search_tag  = "Search Groups";
	public static readonly string button_hot  = "[dev] Hot!";
	public static readonly string button_latest  = "[dev] Latest";
	public static readonly string group_request_to_send  = "Do you want to join the group\r\n{0}?";
	public static readonly string group_request_sent  = "Your request has been sent to group \r\n{0}.";
	public static readonly string group_request_to_cancel  = "Do you still want to join the group\r\n{0}?";
	public static readonly string group_request_canceled  = "Your request has been canceled.";
	/// <summary>
	/// Two arguments in order: {0} the member, {1} the group. ("user01", "Team") gives "Do you want
	/// to add", CRLF, "user01 to group Team?". group_member_to_accept holds the identical pattern
	/// as a separate field.
	/// </summary>
	public static readonly string group_member_to_add  = "Do you want to add\r\n{0} to group {1}?";
	public static readonly string group_member_added  = "{0}\r\nhas been added!";
	public static readonly string group_request_already_sent = "This group is already pending.";
	public static readonly string group_member_to_decline  = "Are you sure you want to ignore {0}?";
	public static readonly string group_member_declined  = "{0}\r\nhas been ignored.";
	public static readonly string group_member_to_accept  = "Do you want to add\r\n{0} to group {1}?";
	/// <summary>
	/// {0} is the member and {1} the group, each placed after a CRLF break, so the message spans
	/// three lines.
	/// </summary>
	public static readonly string group_member_accepted  = "{0}\r\nhas now joined to group \r\n{1}!";
	public static readonly string group_to_make_public  = "Are you sure you want to make this a public group?";
	public static readonly string group_to_make_private  = "Are you sure you want to make this a private group?";
	public static readonly string group_member_to_unblock  = "Are you sure you want to unblock\r\n{0}?";
	public static readonly string group_member_unblocked  = "{0} \r\nhas been unblocked from your group.";
	public static readonly string group_member_to_block  = "Are you sure you want to block\r\n{0}?";
	public static readonly string group_member_blocked  = "{0} \r\nhas been blocked from your group.";
	/// <summary>
	/// group_owner_to_change and group_owner_changed each take one argument, the new owner's name,
	/// placed after a CRLF break.
	/// </summary>
	public static readonly string group_owner_to_change  = "Are you sure you want to transfer ownership to\r\n{0}?";
	public static readonly string group_owner_changed  = "Ownership has been transferred to\r\n{0}!";
	public static readonly string group_owner_is_me  = "You are the group owner.";
	public static readonly string top_to_exit  = "Are you sure you want to exit?";

	public static readonly string online_features_required_to_create_account = "Please create your account first.";
	public static readonly string avatar_features_required_to_create = "Please create your frenbee first.";
	public static readonly string network_error  = "Network error. Please check your network connection.";
	public static readonly string button_close  = "Close";
	public static readonly string button_ok = "OK";
	public static readonly string button_clear  = "Clear";
	public static readonly string button_delete  = "Delete";
	/// <summary>
	/// button_sign_in and scene_change_account both read "Login" but are independent fields.
	/// </summary>
	public static readonly string button_sign_in = "Login";
	public static readonly string button_sign_out = "Logout";
	public static readonly string button_cancel = "Cancel";
	public static readonly string button_create  = "Create";
	public static readonly string button_save = "Save";
	public static readonly string button_request  = "Request";
	public static readonly string button_add_friend = "Add Friend";
	public static readonly string button_friend_request  = "Send Request";
	/// <summary>
	/// button_friend_request and button_group_request share the caption "Send Request", just as
	/// button_remove_friend and button_unblock_friend repeat their general counterparts.
	/// </summary>
	public static readonly string button_group_request  = "Send Request";
	public static readonly string button_cancel_request = "Cancel Request";
	public static readonly string button_profile  = "Profile";
	public static readonly string button_add  = "Add";
	public static readonly string button_add_group  = "Join Group";
	public static readonly string button_add_group_members = "Add Group Members";
	public static readonly string button_remove = "Remove";
	public static readonly string button_remove_friend = "Remove";
	public static readonly string button_decline = "Ignore";
	public static readonly string button_block = "Block";
	public static readonly string button_unblock  = "Unblock";
	public static readonly string button_unblock_friend  = "Unblock";
	public static readonly string button_accept  = "Accept";
	public static readonly string button_transfer  = "Transfer";
	public static readonly string button_log  = "Log";
	public static readonly string button_make_public  = "Make Public";
	public static readonly string button_make_private  = "Make Private";

	public static readonly string scene_top     = "Top";
	public static readonly string scene_groups = "Groups";
	public static readonly string scene_create_group  = "Create Group";
	public static readonly string scene_edit_group  = "Edit Group";
	public static readonly string scene_group_info  = "About Group";
	public static readonly string scene_my_room = "My Room";
	public static readonly string scene_my_account  = "My Account";
	public static readonly string scene_forums = "Forums";
	public static readonly string scene_friends = "Friends";
	public static readonly string scene_change_wallpaper = "Change Wallpaper";

	public static readonly string scene_group_members  = "Group Members";
	public static readonly string scene_pending_users = "Pending Users";
	public static readonly string scene_group_block_users = "Block Users";
	/// <summary>
	/// Shows "Block List", the same text as scene_friends_block_list further down.
	/// </summary>
	public static readonly string scene_group_unblock_users  = "Block List";
	public static readonly string scene_transfer_ownership = "Transfer Ownership";
	public static readonly string scene_delete_group = "Delete Group";
	public static readonly string scene_leave_group = "Leave Group";
	public static readonly string scene_create_account  = "Create Account";
	public static readonly string scene_change_account  = "Login";
	public static readonly string scene_change_password  = "Change Password";
	public static readonly string scene_delete_account  = "Delete Account";
	/// <summary>
	/// These labels state the length rules users see: 4-16 for the username and 8-16 for the
	/// password. The username minimum must agree with account_name_is_too_short.
	/// </summary>
	public static readonly string account_name  = "Username (4-16 characters)";
	public static readonly string email_address = "Email Address";
	public static readonly string password  = "Password (8-16 characters)";
	public static readonly string account_name_or_email_address  = "Username or Email Address";
	public static readonly string scene_create_frenbee  = "Create Frenbee";
	public static readonly string button_set_frenbee_to_default  = "Set Frenbee to default";

	public static readonly string empty_content  = "Zero.";
	public static readonly string test_key1  = "a \"doublequoted string\"";
	public static readonly string test_key2  = "multiline\r\nincluded";

	public static readonly string scene_my_profile  = "My Profile";
	public static readonly string scene_friends_profile  = "Friend's Profile";
	public static readonly string scene_add_friends  = "Add Friends";
	public static readonly string scene_friends_invitations  = "Invitations";
	public static readonly string scene_friends_block_list  = "Block List";
	public static readonly string scene_alerts  = "Alerts";

	public static readonly string search_user  = "Search User";
	public static readonly string search_public_groups_by_tag  = "Please enter a tag to search groups.";

	public static readonly string unable_to_block_group_owner  = "You are the group owner. You cannot block yourself.";

	/// <summary>
	/// A .NET custom date-time pattern. HH is the hour on a 24-hour clock and mm the minutes, so
	/// 2:05 PM renders as "14:05". Case matters here: MM would mean month.
	/// </summary>
	public static readonly string short_timestamp  = "HH:mm";
	/// <summary>
	/// The same time part, then two spaces, then month, day and four-digit year. In .NET custom
	/// patterns "/" stands for the culture's date separator, so a culture that uses another
	/// separator prints that character unless the invariant culture is passed.
	/// </summary>
	public static readonly string long_timestamp  = "HH:mm  MM/dd/yyyy";

	/// <summary>
	/// group_saved and profile_saved both read "Saved." as separate fields.
	/// </summary>
	public static readonly string group_saved  = "Saved.";
	public static readonly string profile_saved  = "Saved.";
	public static readonly string group_is_deleted  = "This Group has been deleted.";
	/// <summary>
	/// The scheduled and unscheduled notices differ by one word. The unscheduled one matches
	/// network_timeout.
	/// </summary>
	public static readonly string notice_scheduled_server_maintenance  = "Frenbee GroupTalk is currently down for scheduled maintenance. We will be back soon. Thanks for your patience.";
	public static readonly string notice_unscheduled_server_maintenance  = "Frenbee GroupTalk is currently down for unscheduled maintenance. We will be back soon. Thanks for your patience.";
	public static readonly string notice_server_busy  = "Frenbee GroupTalk has reached its capacity. (Too many users in GroupTalk! Please try again.)";
	public static readonly string notice_unknown_server_error  = "Something technical has gone wrong. (Thanks you broke it! - But don't worry we will fix it up and have things back to normal again.)";

	public static readonly string button_my_groups = "My Groups";

	public static readonly string scene_about_app = "About Frenbee GroupTalk";
	public static readonly string button_go_to_group_talk = "Go to GroupTalk!";

	public static readonly string button_send_message  = "Send Message";
	public static readonly string button_remove_message = "[Dev] Delete";

	public static readonly string button_reply_message = "[Dev] Reply";
	public static readonly string button_copy_message = "[Dev] Copy";
	public static readonly string button_paste_message = "[Dev] Paste";

	/// <summary>
	/// message_to_remove is a fixed confirmation with no placeholder, unlike the friend and group
	/// confirmations above.
	/// </summary>
	public static readonly string message_to_remove  = "Are you sure you want to delete this message?";
	public static readonly string message_removed  = "Message deleted.";
	/// <summary>
	/// Has no placeholder. string.Format ignores surplus arguments, so formatting it with a name
	/// still returns the text unchanged.
	/// </summary>
	public static readonly string action_to_message  = "Select your action for this message.";
	public static readonly string button_action_to_message  = "[Dev] Menu";
}
