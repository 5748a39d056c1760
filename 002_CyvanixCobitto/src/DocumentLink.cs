/*
 * Summarizes one document for listing in a registry: name, tag keywords, gender, id, version,
 * update time, order, an amount and a file name. A link is built either from a loaded Cbtx
 * document or field by field from registry XML, and CompareTo gives lists of links a fixed sort
 * order.
 */
using System;


namespace Cyvanix.Cobitto
{
    /// <summary>
    /// ドキュメントにアクセスするためのリンク情報を管理します。
    /// </summary>
    public class DocumentLink : IComparable<DocumentLink>
    {
        /// <summary>
        /// ドキュメント名。
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// セマンティックキーワードが取得できます。サーバーから取得した場合はnullになります。
        /// </summary>
        public string Semantics
        {
            get;
            set;
        }

        /// <summary>
        /// キーワードを取得できます。サーバーから取得した場合はnullになります。
        /// </summary>
        public string Keywords
        {
            get;
            set;
        }

        /// <summary>
        /// 検索キーワードを取得できます。
        /// </summary>
        public string SearchKeywords
        {
            get;
            set;
        }

        /// <summary>
        /// 性別が取得できます。
        /// </summary>
        public Gender Gender
        {
            get;
            set;
        }

        /// <summary>
        /// ドキュメントIDが取得できます。
        /// </summary>
        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// 名称が表示可能か取得できます。
        /// </summary>
        public bool NameVisible
        {
            get;
            set;
        }

        /// <summary>
        /// 順序が取得できます。
        /// </summary>
        public int Order
        {
            get;
            set;
        }

        /// <summary>
        /// ドキュメントのバージョンが取得できます。
        /// </summary>
        public Version Version
        {
            get;
            set;
        }

        /// <summary>
        /// 更新日時が取得できます。
        /// </summary>
        public DateTime LastUpdated
        {
            get;
            set;
        }

        /// <summary>
        /// 残時間が取得できます。
        /// </summary>
        public int Amount
        {
            get;
            set;
        }

        /// <summary>
        /// ファイル名が取得できます。
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        public DocumentLink()
        {
        }

        /// <summary>
        /// Copies identity, version and order from the document and the keyword and gender fields
        /// from its Tag; amount and fileName default to 0 and null, the values the registry writer
        /// leaves out.
        /// </summary>
        public DocumentLink(Cbtx document, int amount = 0, string fileName = null)
        {
            Name = document.Name;
            NameVisible = document.NameVisible;
            Semantics = document.Tag.Semantics;
            Keywords = document.Tag.Keywords;
            SearchKeywords = document.Tag.SearchKeywords;
            Gender = document.Tag.Gender;
            Id = document.Id;
            Version = document.Version;
            LastUpdated = document.LastUpdated;
            Order = document.Order;
            Amount = amount;
            FileName = fileName;
        }

        /// <summary>
        /// 比較関数
        /// </summary>
        public int CompareTo(DocumentLink other)
        {
            // Order is compared first, by subtraction: Order 1 against Order 3 gives -2, so the
            // first link sorts earlier.
            var result = this.Order - other.Order;
            if (result != 0 )
            {
                //指定の順番（Order）を基準に、
                return result;
            }

            // string.Compare compares by culture, and a null Name sorts before any non-null one.
            result = string.Compare(Name, other.Name);
            if (result != 0)
            {
                //比較できる情報（ドキュメント名）があるか
                return result;
            }

            // Id settles the remaining ties, so two links compare equal only when Order, Name and
            // Id all match.
            result = Id.CompareTo(other.Id);
            //指定の順番（Order）もドキュメント名もない場合はIDで並び替える（順序の保障）
            return result;
        }
    }
}
