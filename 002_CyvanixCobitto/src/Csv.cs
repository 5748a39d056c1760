/*
 * Converts between rows of strings and CSV text. Encoding quotes a field only when it holds a
 * comma, quote, CR or LF, and doubles the quotes inside. Decoding runs a character state machine,
 * DecodeCsvElements, that emits each field and a null marker after every unquoted line end;
 * DecodeCsvLines groups these into one list per row, and DecodeCsvLine takes the first row. Quoted
 * line breaks of any form come back as CRLF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// CSV エスケープ/アンエスケープ
/// </summary>
public static class Csv
{
    /// <summary>
    /// Characters that force a field into quotes.
    /// </summary>
    private static readonly char[] requiredToDoublequotedCharacters = new char[] { '\r', '\n', ',', '"' };
    
    /// <summary>
    /// この文字列シーケンスをエスケープしてCSV文字列に変換します
    /// （これ単体ではCSVにはなりません。複数のシーケンスを繋げて１つのCSVにします）
    /// </summary>
    /// <param name="items">変換する文字列</param>
    /// <param name="skipEmpty">空の文字をスキップするかどうか</param>
    /// <returns>CSV文字列</returns>
    public static string EncodeCsvLine(this IEnumerable<string> items, bool skipEmpty = false)
    {
        // Example: the items a, b,c and d"e give a,"b,c","d""e"; with skipEmpty false an empty
        // item still takes a slot, so a, empty, b gives a,,b. Items must be non-null unless
        // skipEmpty is set, since IndexOfAny is called on each.
        var output = new StringBuilder();
        bool first = true;
        foreach (var item in items)
        {
            // A skipped item adds no separator, because first is only cleared when an item is
            // written.
            if (skipEmpty && string.IsNullOrEmpty(item))
                continue;

            if (first)
            {
                first = false;
            }
            else
            {
                output.Append(',');
            }
            if (item.IndexOfAny(requiredToDoublequotedCharacters) >= 0)
            {
                // ダブルクォーテーションで囲む必要がある文字を含んでいる場合
                output.Append('"');
                EncodeCsvElement(item, output);
                output.Append('"');
            }
            else
            {
                // ダブルクォーテーションで囲む必要がない場合
                EncodeCsvElement(item, output);
            }
        }
        return output.ToString();
    }

    /// <summary>
    /// 文字列をダブルクォーテーションで囲んだ際に、文字列中に現れうる文字（ダブルクォーテーション）をエスケープします。
    /// </summary>
    /// <param name="input">入力文字列</param>
    /// <param name="output">出力先文字列バッファ</param>
    private static void EncodeCsvElement(string input, StringBuilder output)
    {
        // Any quote that reaches here lies inside quotes, since a quote always sends the item to
        // the quoted branch, so doubling it lets the decoder read it back as one quote.
        for (int i = 0; i < input.Length; i++)
        {
            var c = input[i];
            if (c == '"')
            {
                output.Append("\"\"");
            }
            else
            {
                output.Append(input[i]);
            }
        }
    }

    /// <summary>
    /// CSV文字列のリストを（行リスト）アンエスケープして文字列のシーケンスにして返します
    /// </summary>
    /// <param name="lines">CSV文字列リスト</param>
    /// <returns>アンエスケープした文字列のシーケンス</returns>
    public static IEnumerable<List<string>> DecodeCsvLines(this string lines)
    {
        List<string> line = null;
        // Example: a,b CRLF c yields the elements a, b, null, c, which become the rows [a, b] and
        // [c].
        foreach (var element in lines.DecodeCsvElements())
        {
            if (element == null)
            {
                // 改行コードが来たら行を終了
                yield return line ?? new List<string>();
                line = null;
                continue;
            }
            if (line == null)
            {
                // 文字が見つかったら行を生成
                line = new List<string>();
            }
            line.Add(element);
        }
        // 最後の行が改行コードで終わらなかった場合は要素 null が生成しないので、
        // 残っている文字列を配列化して返す。
        if (line != null)
        {
            yield return line;
        }
    }

    /// <summary>
    /// CSV文字列をアンエスケープした１行分の文字列のシーケンス
    /// </summary>
    /// <param name="lines">CSV文字列</param>
    public static List<string> DecodeCsvLine(this string lines)
    {
        // Iterators run lazily, so FirstOrDefault stops decoding once the first row is complete
        // and the rest of the text is not parsed.
        return DecodeCsvLines(lines).FirstOrDefault() ?? new List<string>(0);
    }

    /// <summary>
    /// CSV文字列をアンエスケープした文字列のシーケンスを生成します。
    /// 行末ごとに要素 null を生成します。
    /// </summary>
    /// <param name="lines">アンエスケープする文字列のシーケンス</param>
    public static IEnumerable<string> DecodeCsvElements(this string lines)
    {
        // doublequoted is flipped by each unescaped quote; text collects the current field and is
        // emptied after every yield.
        var n = lines.Length;
        var doublequoted = false;
        var text = new StringBuilder();
        for (var i = 0; i < n; i++)
        {
            switch (lines[i])
            {
                case '"':
                    // Inside quotes, "" yields one literal quote; any other quote toggles quoted
                    // mode, so a"b"c decodes to abc and an empty quoted field "" to nothing.
                    if (doublequoted && i < n - 1 && lines[i + 1] == '\"')
                    {
                        // ダブルクォーテーションがダブルクオートでエスケープされていた
                        text.Append("\"");
                        i++;
                    }
                    else
                    {
                        // ダブルクォーテーションを発見
                        doublequoted = !doublequoted;
                    }
                    break;
                // A comma ends the field only outside quotes; inside quotes it is kept as text.
                case ',':
                    if (doublequoted)
                    {
                        text.Append(lines[i]);
                    }
                    else
                    {
                        // カンマを発見
                        yield return text.ToString();
                        text.Remove(0, text.Length);
                    }
                    break;
                // Outside quotes a CR ends the row, and a following LF is consumed so CRLF counts
                // as one line end; inside quotes a lone CR or a CRLF is stored as CRLF.
                case '\r':
                    if (doublequoted)
                    {
                        if (i < n - 1 && lines[i + 1] == '\n')
                        {
                            // 改行文字を復元
                            text.Append("\r\n");
                            i++;
                        }
                        else
                        {
                            // 改行文字を復元
                            text.Append("\r\n");
                        }
                    }
                    else
                    {
                        if (i < n - 1 && lines[i + 1] == '\n')
                        {
                            i++;
                        }

                        // 行末を発見
                        yield return text.ToString();
                        // 行末を発見したという情報として null を返す
                        yield return null;
                        text.Remove(0, text.Length);
                    }
                    break;
                // A lone LF acts like CR: it ends the row outside quotes and is stored as CRLF
                // inside them.
                case '\n':
                    if (doublequoted)
                    {
                        // 改行文字を復元
                        text.Append("\r\n");
                    }
                    else
                    {
                        // 行末を発見
                        yield return text.ToString();
                        // 行末を発見したという情報として null を返す
                        yield return null;
                        text.Remove(0, text.Length);
                    }
                    break;
                default:
                    text.Append(lines[i]);
                    break;
            }
        }
        // Text that ends with an unquoted line end has no last field left to give.
        if (n == 0 || text.Length > 0 || (lines[n - 1] != '\r' && lines[n - 1] != '\n'))
        {
            // Empty input still yields one empty field here, and a,b without a final line end
            // yields its last field b here.
            yield return text.ToString();
        }
    }
}
