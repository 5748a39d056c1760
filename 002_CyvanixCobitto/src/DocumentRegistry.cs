/*
 * Holds the outcome of gathering the locally known documents: a result status, the list of
 * document links and any errors. ToString renders it as indented text for debugging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// ローカル内のドキュメントの存在を保持するレジストリ。
    /// </summary>
    public class DocumentRegistry
    {
        /// <summary>
        /// ドキュメントの取得に失敗したか、成功したかの情報を示します。
        /// 取得が成功していればリスト内の情報は完全に最新化される。失敗している場合は、リスト内の情報が完全でない可能性がある。
        /// </summary>
        public DocumentRegistryResult Result { get; set; }

        /// <summary>
        /// ドキュメントリンクの配列を取得、設定できます。
        /// </summary>
        public List<DocumentLink> Items { get; set; }

        /// <summary>
        /// エラーの配列を取得、設定できます。
        /// </summary>
        public List<DocumentError> Errors { get; set; }

        /// <summary>
        /// DocumentRegistry のインスタンスを初期化します。
        /// </summary>
        public DocumentRegistry()
        {
            // Items starts empty, while Errors stays null until a reader finds Error elements.
            Items = new List<DocumentLink>();
        }

        public override string ToString()
        {
            // Lists Result and, if Items is set, each link's Id, Name, LastUpdated and Version on
            // CRLF-ended lines; Errors and the other link fields are not shown.
            var buf = new StringBuilder();
            buf.AppendFormat("Result = {0}\r\n", Result);

            if (Items != null)
            {
                buf.Append("Items = {\r\n");
                foreach (var item in Items)
                {
                    buf.Append("\tItem = {\r\n");
                    buf.AppendFormat("\t\tId = {0}\r\n", item.Id);
                    buf.AppendFormat("\t\tName = {0}\r\n", item.Name);
                    buf.AppendFormat("\t\tLastUpdated = {0}\r\n", item.LastUpdated);
                    buf.AppendFormat("\t\tVersion = {0}\r\n", item.Version);
                    buf.Append("\t},\r\n");
                }
                buf.Append("}");
            }

            return buf.ToString();
        }

    }

}
