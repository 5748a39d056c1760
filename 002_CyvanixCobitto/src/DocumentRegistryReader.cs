/*
 * Builds a DocumentRegistry from registry XML. The stream and string overloads load an XmlDocument
 * and pass it to Read(XmlDocument), which looks for a CobittoRegistry root, gathers Error elements
 * into Errors and hands Item elements to ReadLinks. ReadLinks turns each Item into a DocumentLink,
 * using defaults for missing attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// DocumentRegistryクラスをXMLドキュメント（*.xml）から作成するようのユーティリティクラス。
    /// </summary>
    public class DocumentRegistryReader
    {
        /// <summary>
        /// Version 0.0, the value shared by every link whose Version attribute is missing.
        /// </summary>
        private static readonly Version Zero = new Version();


        /// <summary>
        /// XML文書を読み込みドキュメントモデルを返します。
        /// </summary>
        /// <param name="stream">Stream。</param>
        public static DocumentRegistry Read(System.IO.Stream stream)
        {
            var document = new XmlDocument();
            document.Load(stream);
            return Read(document);
        }

        /// <summary>
        /// XML文書を読み込みドキュメントモデルを返します。
        /// </summary>
        /// <param name="xmlString">XML文書。</param>
        public static DocumentRegistry Read(string xmlString)
        {
            var document = new XmlDocument();
            document.LoadXml(xmlString);
            return Read(document);
        }


        /// <summary>
        /// Returns null for a null element. GetElementsByTagName matches the name at any depth
        /// below the element, not only among its direct children.
        /// </summary>
        public static List<DocumentLink> ReadLinks(XmlElement element, string name)
        {
            if (element == null)
                return null;

            var list = new List<DocumentLink>();

            var nodes = element.GetElementsByTagName(name);
            foreach (XmlElement itemElement in nodes)
            {
                // Defaults when an attribute is absent: NameVisible true, Gender Both, Order and
                // Amount 0, Version 0.0.
                list.Add(new DocumentLink()
                {
                    Id = Helper.ReadGuid(itemElement, "Id", false),
                    Name = Helper.ReadString(itemElement, "Name"),
                    NameVisible = Helper.ReadBoolean(itemElement, "NameVisible", true),
                    Semantics = Helper.ReadString(itemElement, "Semantics"),
                    Keywords = Helper.ReadString(itemElement, "Keywords"),
                    SearchKeywords = Helper.ReadString(itemElement, "SearchKeywords"),
                    Gender = Helper.Read<Gender>(itemElement, "Gender", Gender.Both),
                    LastUpdated =  Helper.ReadDateTime(itemElement, "LastUpdated"),
                    Order = Helper.ReadInt32(itemElement, "Order", 0),
                    Version = Helper.ReadVersion(itemElement, "Version", Zero),
                    FileName = Helper.ReadString(itemElement, "FileName"),
                    Amount = Helper.ReadInt32(itemElement, "Amount", 0),
                });
            }
            return list;
        }

        /// <summary>
        /// XML文書を読み込みドキュメントモデルを返します。
        /// </summary>
        public static DocumentRegistry Read(XmlDocument document)
        {
            var result = new DocumentRegistry();

            // Without a CobittoRegistry root the registry is returned as constructed: empty Items,
            // null Errors and the default Result.
            var rootElement = document["CobittoRegistry"];
            if (rootElement != null)
            {
                // A missing Result, as DocumentRegistryWriter writes none, reads as the default
                // Success.
                result.Result = Helper.Read<DocumentRegistryResult>(rootElement, "Result", DocumentRegistryResult.Success);
                var errorNodes = rootElement.GetElementsByTagName("Error");
                // Errors stays null, not empty, when the XML holds no Error elements.
                if (errorNodes.Count > 0)
                {
                    result.Errors = new List<DocumentError>(errorNodes.Count);
                    foreach (XmlElement node in errorNodes)
                    {
                        result.Errors.Add(new DocumentError()
                        {
                            Id = Helper.ReadGuid(node, "Id", false),
                            Message = Helper.ReadString(node, "Message"),
                            File = Helper.ReadString(node, "File"),
                        });
                    }
                }
                // Replaces the empty list the constructor made.
                result.Items = ReadLinks(rootElement, "Item");
            }
            return result;
        }
    }

}
