/*
 * Writes a registry as an XML document with a UTF-8 declaration and a CobittoRegistry root holding
 * one Item element per link, the layout DocumentRegistryReader reads. Only Items are written;
 * Result and Errors are not, so a registry read back from this output has null Errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;


namespace Cyvanix.Cobitto
{
    /// <summary>
    /// DocumentRegistryクラスの内容をXMLドキュメント（*.xml）に書き出すユーティリティクラス。
    /// </summary>
    public class DocumentRegistryWriter
    {
        /// <summary>
        /// Each link becomes a child element carrying its fields as attributes, with LastUpdated
        /// stored as its tick count.
        /// </summary>
        public static void Write(XmlElement root, string name, List<DocumentLink> value)
        {
            foreach (var item in value)
            {
                var itemElement = Helper.AppendChild(root, name);
                Helper.AppendAttribute(itemElement, "Id", item.Id.ToString());
                Helper.AppendAttribute(itemElement, "Name", item.Name);
                Helper.AppendAttribute(itemElement, "NameVisible", item.NameVisible);
                Helper.AppendAttribute(itemElement, "Semantics", item.Semantics);
                Helper.AppendAttribute(itemElement, "Keywords", item.Keywords);
                Helper.AppendAttribute(itemElement, "SearchKeywords", item.SearchKeywords);
                Helper.AppendAttribute(itemElement, "Gender", item.Gender.ToString());
                Helper.AppendAttribute(itemElement, "Version", item.Version.ToString());
                Helper.AppendAttribute(itemElement, "LastUpdated", item.LastUpdated.Ticks);
                Helper.AppendAttribute(itemElement, "Order", item.Order);
                // Amount and FileName are written only when they differ from 0 and null; the
                // reader's Amount default of 0 restores an omitted value.
                if (item.Amount != 0)
                    Helper.AppendAttribute(itemElement, "Amount", item.Amount);
                if (item.FileName != null)
                    Helper.AppendAttribute(itemElement, "FileName", item.FileName);
            }
        }

        public static XmlDocument Write(DocumentRegistry links)
        {
            var document = new System.Xml.XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "UTF-8", null));

            var rootElement = Helper.AppendChild(document, "CobittoRegistry");

            Write(rootElement, "Item", links.Items);

            return document;
        }

        /// <summary>
        /// Builds the document and saves it to the stream, which the caller opens and closes, as
        /// Save does.
        /// </summary>
        public static void Write(Stream stream, DocumentRegistry links)
        {
            var document = Write(links);
            document.Save(stream);
        }
    }
}
