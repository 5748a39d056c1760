/*
 * Record of an error tied to one document: its id, its file name when known, and the message;
 * DocumentRegistryReader fills it from Error elements.
 */
using System;


namespace Cyvanix.Cobitto
{
    public class DocumentError
    {
        /// <summary>
        /// エラーを起こしたドキュメントのID。
        /// </summary>
        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// エラーを起こしたドキュメントのファイル名。取得できない場合はnull。
        /// </summary>
        public string File
        {
            get;
            set;
        }

        /// <summary>
        /// エラーメッセージ。
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        public DocumentError()
        {
        }
    }
}
