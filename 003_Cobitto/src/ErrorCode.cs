/*
 * Packs an error code such as "E1.41.01.0009" into nibbles, one per character, and prints it back
 * in the same form. Parse checks only the length, the leading E and where the dots sit; any other
 * character becomes nibble 14 instead of causing a failure. Matches compares two codes nibble by
 * nibble, with the wildcard on either side accepting any digit. The static codes use wildcards, so
 * they act as patterns for classifying errors received as text or as Error objects.
 */
using System;
using System.Text;
using Cyvanix.Cobitto.Net;
using Debug = UnityEngine.Debug;

/// <summary>
/// <para>
/// # エラーコードの書式
/// </para>
/// <para>
/// 以下の書式によって、サーバーのバージョンやエラーの種類を簡単に確認することができます。値には、0から9までの数値か、あらゆる値にマッチする「X」を含めることができます。Xを含まない場合は、すべてのエラーコードが完全一致する必要があります。Xを含む場合は、X以外の数値が一致する必要があります。例えば、E1.4X.XX.0XXXという書式の場合、E1.41.01.0009、E1.43.11.0104などに、マッチします。E1.40.01.0009やE1.43.01.0102などにはマッチしません。
/// </para>
/// <para>
/// E$Version.$Resource.$Action.$Message
/// E$Version1.$Resource12.$Action12.$Message1234
/// </para>
/// <list type="bullet">
/// <item>$Version ... サーバーのバージョン。変更点がない限り、1です。</item>
/// <item>$Resource ... エラーの起きたモジュール。また、モジュール間で共通するエラーを含みます。例えば、IDがユーザー間で重複していたなどの場合には、ここが02になります。</item>
/// <item>$Action ... エラーの起きたAPIの種類。</item>
/// <item>$Message ... エラーの内容。</item>
/// </list>
/// </summary>
public struct ErrorCode {
  /// <summary>
  /// Nibble that prints as 'X'; nibble 14 marks an invalid character or a missing hash character
  /// and prints as 'E'.
  /// </summary>
  private const byte Wildcard = 10; // 0xA
  private const byte Error = 14; // 0xE
  public byte Version;
  public byte Resource;
  public byte Action;
  public ushort Message;
  /// <summary>
  /// Taken from the fourteenth character when present.
  /// </summary>
  public byte HashValue;
  /// <summary>
  /// Throws only when Parse rejects the shape; bad digits are stored as nibble 14 instead.
  /// </summary>
  public ErrorCode(string value) {
    var result = ErrorCode.Parse(value);
    if (result == null) {
      throw new FormatException();
    }
    this.Version = result.Value.Version;
    this.Resource = result.Value.Resource;
    this.Action = result.Value.Action;
    this.Message = result.Value.Message;
    this.HashValue = result.Value.HashValue;
  }
  public static readonly ErrorCode GroupDoesNotExists = new ErrorCode("E1.2X.XX.0104");
  public static readonly ErrorCode InvalidAccountName = new ErrorCode("E1.01.XX.0111");
  public static readonly ErrorCode AccountNameCannotBeBlank = new ErrorCode("E1.01.13.0113");
  public static readonly ErrorCode InvalidAccount = new ErrorCode("E1.01.11.0101");
  public static readonly ErrorCode AuthenticationTokenCannotBeBlank = new ErrorCode("E1.XX.XX.0001");
  public static readonly ErrorCode AuthenticationTokenNotRegistered = new ErrorCode("E1.XX.XX.0002");
  public static readonly ErrorCode InvalidAuthenticationToken = new ErrorCode("E1.XX.XX.0003");
  public override string ToString() {
    // Capacity 14: E, the version, three dots, eight digits and the hash character.
    var text = new StringBuilder(4 + 2 + 2 + 4 + 2);
    text.Append('E');
    text.Append(ToChar(this.Version));
    text.Append('.');
    text.Append(ToChar(this.Resource >> 4));
    text.Append(ToChar(this.Resource & 0xF));
    text.Append('.');
    text.Append(ToChar(this.Action >> 4));
    text.Append(ToChar(this.Action & 0xF));
    text.Append('.');
    text.Append(ToChar((this.Message >> 12) & 0xF));
    text.Append(ToChar((this.Message >> 8) & 0xF));
    text.Append(ToChar((this.Message >> 4) & 0xF));
    text.Append(ToChar(this.Message & 0xF));
    // A code parsed from only 13 characters stores nibble 14 here, so it prints with an extra
    // trailing 'E'.
    text.Append(ToChar(this.HashValue));
    return text.ToString();
  }
  /// <summary>
  /// 0 to 9 print as digits, 10 prints as 'X', and anything else prints as 'E'.
  /// </summary>
  private static char ToChar(int code) {
    if (code == Wildcard) {
      return 'X';
    } else if (0 <= code && code <= 9) {
      return (char)(code + '0');
    } else {
      return 'E';
    }
  }
  public static ErrorCode? Parse(string value) {
    Debug.Log(string.Format("ErrorCode parsing {0}", value));
    if (value == null) {
      return null;
    }
    // Accepts 13 to 15 characters; a fifteenth character is never read.
    if (value.Length < 4 + 2 + 2 + 4 + 1 || 4 + 2 + 2 + 4 + 3 < value.Length) {
      return null;
    }
    if (!value.StartsWith("E")) {
      return null;
    }
    // Dots must sit at indexes 2, 5 and 8, as in "E1.41.01.0009".
    if (value[2] != '.' || value[5] != '.' || value[8] != '.') {
      return null;
    }
    var code = new ErrorCode();
    code.Version = ToCode(value[1]);
    code.Resource = ToCode(value[3], value[4]);
    code.Action = ToCode(value[6], value[7]);
    code.Message = ToCode(value[9], value[10], value[11], value[12]);
    // Thirteen characters leave no hash character, so HashValue becomes 14.
    code.HashValue = (value.Length < 4 + 2 + 2 + 4 + 1 + 1) ? Error : ToCode(value[13]);
    Debug.Log(string.Format("ErrorCode parsed {0}->{1}", value, code));
    return code;
  }
  private static bool IsValid1(byte value) {
    return value <= Wildcard;
  }
  private static bool IsValid2(byte value) {
    return ((value >> 4) <= Wildcard) && ((value & 0xF) <= Wildcard);
  }
  private static bool IsValid4(ushort value) {
    return ((value >> 12) <= Wildcard) && (((value >> 8) & 0xF) <= Wildcard) && (((value >> 4) & 0xF) <= Wildcard) && ((value & 0xF) <= Wildcard);
  }
  private bool IsValid {
    get {
      return IsValid1(this.Version) && IsValid2(this.Resource) && IsValid2(this.Action) && IsValid4(this.Message);
    }
  }
  private static bool IsValidDigit(char value) {
    return ('0' <= value) && (value <= '9') || (value == 'X');
  }
  private static byte ToCode(char a) {
    if (!IsValidDigit(a)) {
      return Error;
    }
    if (a == 'X') {
      return Wildcard;
    }
    return (byte)(a - '0');
  }
  /// <summary>
  /// The first character fills the high nibble: "2X" gives 0x2A and "41" gives 0x41.
  /// </summary>
  private static byte ToCode(char a, char b) {
    return (byte)((ToCode(a) << 4) + ToCode(b));
  }
  private static ushort ToCode(char a, char b, char c, char d) {
    return (ushort)((ToCode(a) << 12) + (ToCode(b) << 8) + (ToCode(c) << 4) + ToCode(d));
  }
  /// <summary>
  /// Compares if the error matches.
  /// </summary>
  public bool Matches(Error other) {
    if (other == null) {
      return false;
    }
    return this.Matches(other.Code);
  }
  /// <summary>
  /// Compares if the error matches.
  /// </summary>
  public bool Matches(string other) {
    var otherCode = ErrorCode.Parse(other);
    if (otherCode == null) {
      return false;
    }
    return this.Matches(otherCode.Value);
  }
  /// <summary>
  /// Compares if the error matches.
  /// </summary>
  public bool Matches(ErrorCode other) {
    // HashValue is not compared. Example: "E1.2X.XX.0104" against "E1.23.05.0104" matches, because
    // 2 equals 2, X accepts 3, 0 and 5, and the rest are equal.
    return IsMatched1(this.Version, other.Version)
      && IsMatched2(this.Resource, other.Resource)
      && IsMatched2(this.Action, other.Action)
      && IsMatched4(this.Message, other.Message);
  }
  /// <summary>
  /// Equal nibbles match, including two wildcards or two 14s; a wildcard accepts only digits 0 to
  /// 9, never 14.
  /// </summary>
  private static bool IsMatched1(byte a, byte b) {
    return (a == b) || ((a == Wildcard) && (b < Wildcard)) || ((b == Wildcard) && (a < Wildcard));
  }
  private static bool IsMatched2(byte a, byte b) {
    return IsMatched1((byte)((a >> 4) & 0xF), (byte)((b >> 4) & 0xF)) && IsMatched1((byte)(a & 0xF), (byte)(b & 0xF));
  }
  private static bool IsMatched4(ushort a, ushort b) {
    return IsMatched1((byte)((a >> 12) & 0xF), (byte)((b >> 12) & 0xF)) && IsMatched1((byte)((a >> 8) & 0xF), (byte)((b >> 8) & 0xF)) && IsMatched1((byte)((a >> 4) & 0xF), (byte)((b >> 4) & 0xF)) && IsMatched1((byte)(a & 0xF), (byte)(b & 0xF));
  }
}
