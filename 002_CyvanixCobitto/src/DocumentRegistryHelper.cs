/*
 * Extension methods that turn a registry into XML through DocumentRegistryWriter, either saved to
 * a file or returned as a string.
 */
using System.Xml;
using System.IO;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// DocumentRegistry関連の静的メソッドを格納します。
    /// </summary>
    public static class DocumentRegistryHelper
    {
        /// <summary>
        /// DocumentRegistryクラスをXMLファイルに保存します。
        /// </summary>
        /// <param name="links">保存対象のDocumentRegistryクラスのインスタンス。</param>
        /// <param name="fileName">保存先のファイル名。</param>
        public static void Save(this DocumentRegistry links, string fileName)
        {
            // File.Create overwrites an existing file; the using block closes it once the writer
            // has saved the document.
            using (var stream = File.Create(fileName))
            {
                DocumentRegistryWriter.Write(stream, links);
            }
        }

        /// <summary>
        /// DocumentRegistryクラスをXMLドキュメント文字列に変換します。（for debug）
        /// </summary>
        /// <param name="links">変換対象のDocumentRegistryクラスのインスタンス。</param>
        /// <returns>XMLドキュメント文字列</returns>
        public static string ToXmlString(this DocumentRegistry links)
        {
            return DocumentRegistryWriter.Write(links).ToXmlString();
        }

        /// <summary>
        /// XMLドキュメントをXMLドキュメント文字列に変換します。（for debug）
        /// </summary>
        /// <param name="document">変換対象のXmlDocumentのインスタンス。</param>
        /// <returns>XMLドキュメント文字列</returns>
        public static string ToXmlString(this XmlDocument document)
        {
            // The document goes through an XmlWriter into a StringWriter; the XmlWriter buffers
            // its output, so Flush must run before the underlying buffer is read.
            using (StringWriter xmlString = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(xmlString))
            {
                document.WriteTo(xmlWriter);
                xmlWriter.Flush();
                return xmlString.GetStringBuilder().ToString();
            }
        }
    }
}
