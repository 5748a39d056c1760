/*
 * Maps server error codes to the text shown for them, as a static list of code-and-message pairs.
 * The first block pairs each code with a literal English string, some of which are empty. The
 * block after the "Combination" comment pairs codes with fields of TextResource. Building this
 * list therefore triggers TextResource's static initialization first, and the list takes whatever
 * strings those fields hold at that moment. Entries keep their declaration order, and the same
 * code can occur several times, so the text a caller gets depends on how it searches the list.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static class with a single field initializer, so the runtime builds the list once, before Source
/// is first read, and there is no instance to create or state to reset. Keys are plain strings of
/// four dot-separated fields, some of which contain X characters. Nothing in this class treats
/// those characters specially, so any matching rule lives with whoever reads Source.
/// </summary>
public static class ErrorTextResource
{
    /// <summary>
    /// readonly only stops the field from being pointed at another list. The List itself can still
    /// be changed by Add, Remove or index assignment, and any such change affects every later
    /// reader. A List of KeyValuePair, unlike a Dictionary, stores a repeated key again instead of
    /// throwing. For example, "E1.XX.XX.0052" is stored five times: once with an empty literal,
    /// then with account_name_is_too_short, twice with group_name_is_too_short, and once with
    /// group_tag_is_too_short. "E1.XX.XX.0051" is stored four times. Finding a code means walking
    /// the list, so the cost grows with its length.
    /// </summary>
    public static readonly List<KeyValuePair<string, string>> Source = new List<KeyValuePair<string, string>> { 
        new KeyValuePair<string, string>("E1.XX.XX.0001", "You have lost connection to the session because you logged in with another device."),
        new KeyValuePair<string, string>("E1.XX.XX.0002", "You have lost connection to the session because you logged in with another device."),
        new KeyValuePair<string, string>("E1.XX.XX.0003", "You have lost connection to the session because you logged in with another device."),
        new KeyValuePair<string, string>("E1.XX.XX.0011", ""),
        new KeyValuePair<string, string>("E1.XX.XX.0012", "This user does not exist."),
        new KeyValuePair<string, string>("E1.XX.XX.0031", "A server problem has been detected. Please try again later."),
        new KeyValuePair<string, string>("E1.XX.XX.0032", ""),
        new KeyValuePair<string, string>("E1.XX.XX.0051", ""),
        new KeyValuePair<string, string>("E1.XX.XX.0052", ""),
        new KeyValuePair<string, string>("E1.XX.XX.0511", ""),

        new KeyValuePair<string, string>("E1.01.11.0101", "Invalid Username, Email or Password. Please try again."),
        new KeyValuePair<string, string>("E1.01.10.0102", "Invalid Username, Email or Password. Please try again."),
        new KeyValuePair<string, string>("E1.01.06.0102", "Invalid Username, Email or Password. Please try again."),
        new KeyValuePair<string, string>("E1.01.11.0103", ""),
        new KeyValuePair<string, string>("E1.01.13.0111", "Start with (A-Z) then (A-Z), (0-9) or (_)"),
        new KeyValuePair<string, string>("E1.01.XX.0112", ""),
        new KeyValuePair<string, string>("E1.01.XX.0113", ""),
        new KeyValuePair<string, string>("E1.01.XX.0121", ""),
        new KeyValuePair<string, string>("E1.01.XX.0122", "Password accepts US Ascii only."),
        new KeyValuePair<string, string>("E1.01.06.0123", ""),
        new KeyValuePair<string, string>("E1.01.XX.0131", "Email address is invalid."),
        new KeyValuePair<string, string>("E1.01.06.0201", ""),
        new KeyValuePair<string, string>("E1.01.10.0202", "Username is already registered."),
        new KeyValuePair<string, string>("E1.01.10.0203", "Email address is already registered."),
        
        new KeyValuePair<string, string>("E1.02.05.0101", ""),
        new KeyValuePair<string, string>("E1.02.05.0131", "Email address is invalid."),
        new KeyValuePair<string, string>("E1.02.05.0201", "This email address is already registered in our system. Please try another one."),
        new KeyValuePair<string, string>("E1.02.02.0201", "A server problem has been detected. Please try again later."),

        new KeyValuePair<string, string>("E1.10.10.0101", ""),
        new KeyValuePair<string, string>("E1.10.10.0102", ""),
        new KeyValuePair<string, string>("E1.10.11.0201", "A server problem has been detected. Please try again later."),
        new KeyValuePair<string, string>("E1.10.11.0202", ""),
        new KeyValuePair<string, string>("E1.10.11.0203", ""),
        new KeyValuePair<string, string>("E1.10.11.0211", "Your request has failed."),
        new KeyValuePair<string, string>("E1.10.11.0301", ""),

        new KeyValuePair<string, string>("E1.11.05.0151", ""),
        new KeyValuePair<string, string>("E1.11.05.0251", ""),
        new KeyValuePair<string, string>("E1.11.05.0252", ""),
        new KeyValuePair<string, string>("E1.11.05.0253", ""),
        new KeyValuePair<string, string>("E1.11.05.0254", ""),

        new KeyValuePair<string, string>("E1.2X.XX.0101", ""),
        new KeyValuePair<string, string>("E1.2X.XX.0102", ""),
        new KeyValuePair<string, string>("E1.2X.XX.0103", ""),
        new KeyValuePair<string, string>("E1.2X.XX.0104", "A server problem has been detected. Please try again later."),
        new KeyValuePair<string, string>("E1.20.06.0111", ""),
        new KeyValuePair<string, string>("E1.20.06.0121", ""),
        new KeyValuePair<string, string>("E1.20.06.0131", ""),
        new KeyValuePair<string, string>("E1.20.05.0201", "You have already same group name."),
        new KeyValuePair<string, string>("E1.20.06.0202", "New group owner has a same group name. Please change your group name."),
        new KeyValuePair<string, string>("E1.20.06.0221", "Your request has failed."),
        new KeyValuePair<string, string>("E1.20.06.0222", "A server problem has been detected. Please try again later."),
        new KeyValuePair<string, string>("E1.20.06.0223", "A server problem has been detected. Please try again later."),
        new KeyValuePair<string, string>("E1.20.0X.0303", ""),
        new KeyValuePair<string, string>("E1.20.0X.0304", ""),
        new KeyValuePair<string, string>("E1.20.06.0311", ""),
        new KeyValuePair<string, string>("E1.20.06.0312", ""),
        new KeyValuePair<string, string>("E1.20.06.0313", ""),
        new KeyValuePair<string, string>("E1.20.06.0314", ""),
        new KeyValuePair<string, string>("E1.20.07.0315", ""),
        new KeyValuePair<string, string>("E1.2X.XX.0331", ""),
        new KeyValuePair<string, string>("E1.2X.XX.0332", ""),
        new KeyValuePair<string, string>("E1.2X.XX.0341", ""),

        new KeyValuePair<string, string>("E1.21.11.0251", "A server problem has been detected. Please try again later."),
        new KeyValuePair<string, string>("E1.21.13.0252", ""),
        new KeyValuePair<string, string>("E1.21.05.0271", ""),
        new KeyValuePair<string, string>("E1.21.12.0272", ""),
        new KeyValuePair<string, string>("E1.21.05.0401", ""),
        new KeyValuePair<string, string>("E1.21.10.0402", ""),
        new KeyValuePair<string, string>("E1.21.07.0403", ""),
        new KeyValuePair<string, string>("E1.21.12.0404", ""),
        new KeyValuePair<string, string>("E1.21.07.0403", ""),
        new KeyValuePair<string, string>("E1.21.07.0411", ""),
        new KeyValuePair<string, string>("E1.21.XX.0421", ""),

        new KeyValuePair<string, string>("E1.23.06.0151", ""),
        new KeyValuePair<string, string>("E1.23.06.0161", ""),
        new KeyValuePair<string, string>("E1.23.06.0162", ""),
        new KeyValuePair<string, string>("E1.23.07.0251", "A server problem has been detected. Please try again later."),
        new KeyValuePair<string, string>("E1.23.07.0252", ""),
        new KeyValuePair<string, string>("E1.23.XX.0253", ""),
        new KeyValuePair<string, string>("E1.23.07.0401", ""),
        new KeyValuePair<string, string>("E1.23.10.0402", ""),
        new KeyValuePair<string, string>("E1.23.05.0403", ""),
        new KeyValuePair<string, string>("E1.23.07.0421", ""),

        new KeyValuePair<string, string>("E1.31.XX.0101", ""),
        new KeyValuePair<string, string>("E1.31.XX.0102", ""),
        new KeyValuePair<string, string>("E1.31.XX.0121", ""),
        new KeyValuePair<string, string>("E1.31.XX.0201", ""),
        new KeyValuePair<string, string>("E1.31.XX.0301", ""),
        
        // Combination
        new KeyValuePair<string, string>("E1.01.XX.0202", TextResource.account_name_already_registered),
        new KeyValuePair<string, string>("E1.01.XX.0203", TextResource.email_address_is_already_registered),
        new KeyValuePair<string, string>("E1.01.XX.0113", TextResource.account_name_is_empty),
        new KeyValuePair<string, string>("E1.01.XX.0111", TextResource.invalid_account_name),
        new KeyValuePair<string, string>("E1.XX.XX.0012", TextResource.account_name_is_not_found),
        new KeyValuePair<string, string>("E1.XX.XX.0052", TextResource.account_name_is_too_short),
        new KeyValuePair<string, string>("E1.01.XX.0122", TextResource.invalid_password_characters),
        new KeyValuePair<string, string>("E1.01.XX.0102", TextResource.invalid_parameters_to_create_account),
        new KeyValuePair<string, string>("E1.XX.XX.0511", TextResource.failed_to_friend_request),
        new KeyValuePair<string, string>("E1.10.11.0203", TextResource.friend_request_to_me),
        new KeyValuePair<string, string>("E1.23.05.0403", TextResource.no_permission_to_add_message),
        new KeyValuePair<string, string>("E1.20.06.0313", TextResource.no_permission_to_set_group_permission),
        new KeyValuePair<string, string>("E1.XX.XX.0511", TextResource.failed_to_find_users),
        new KeyValuePair<string, string>("E1.2X.XX.0101", TextResource.name_cant_be_blank),
        new KeyValuePair<string, string>("E1.XX.XX.0031", TextResource.irrelevant_user_id),
        new KeyValuePair<string, string>("E1.XX.XX.0052", TextResource.group_name_is_too_short),
        new KeyValuePair<string, string>("E1.XX.XX.0052", TextResource.group_name_is_too_short),
        new KeyValuePair<string, string>("E1.XX.XX.0051", TextResource.group_name_is_too_long),
        new KeyValuePair<string, string>("E1.XX.XX.0052", TextResource.group_tag_is_too_short),
        new KeyValuePair<string, string>("E1.XX.XX.0051", TextResource.group_tag_is_too_long),
        new KeyValuePair<string, string>("E1.XX.XX.0051", TextResource.about_group_is_too_long),
        new KeyValuePair<string, string>("E1.21.13.0252", TextResource.failed_to_unblock_friend_due_to_not_blocking),
    };
}
