using System;
using UnityEngine;

namespace Cyvanix.Cobitto.Net
{
    /// <summary>
    /// トピック呼び出し
    /// </summary>
    public class Topic : Entity
    {
        /// <summary>トピックの表示スタイル</summary>
        public TopicStyle Style;
        /// <summary>トピックチャンネル(プラットフォーム情報等)</summary>
        public Channel Channel;
        /// <summary>カテゴリ識別子(同じ識別子同士をサーバ側でグループ化する)</summary>
        public string Category;
        /// <summary>配送者のドキュメントトークン</summary>
        public Guid Sender;
        /// <summary>受取人のドキュメントトークン(Guid)</summary>
        public Guid Receiver;
        /// <summary>任意文字列</summary>
        public string Content;
        /// <summary>受信日付</summary>
        public DateTime LastUpdated;
        /// <summary>Cobittoトークン</summary>
        /// <remarks>ドキュメントIDとは別に付けられる。</remarks>
        public Guid Id { get; set; }
    }
}
