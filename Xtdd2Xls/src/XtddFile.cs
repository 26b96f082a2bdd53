/*
 * Файл отчета .xtdd: корневой элемент (имя модели), версия модели (appVersion), схема модели
 * (xsi:schemaLocation) и значения элементов по путям XPath с префиксом XmlElementHelper.Prefix.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Xtdd2Xls
{
    public class XtddFile
    {
        const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// A navigator on the document root, where every XPath query that has no node of its own
        /// starts.
        /// </summary>
        XPathNavigator document;
        XmlNamespaceManager ns;

        public XtddFile(string fileName)
        {
            FileName = Path.GetFullPath(fileName);
            document = new XPathDocument(FileName).CreateNavigator();
            XPathNavigator root = document.Clone();
            root.MoveToFirstChild();
            // Skips comments and processing instructions ahead of the root element.
            while (root.NodeType != XPathNodeType.Element && root.MoveToNext()) { }
            ns = new XmlNamespaceManager(root.NameTable);
            // XPath 1.0 matches unprefixed names only outside any namespace, so every path uses
            // the prefix, here bound to whatever namespace the root element has.
            ns.AddNamespace(XmlElementHelper.Prefix, root.NamespaceURI);
            XsdRootName = root.LocalName;
            // GetAttribute gives an empty string, not null, when the attribute is missing.
            Version = root.GetAttribute("appVersion", "");
            string location = root.GetAttribute("schemaLocation", XsiNamespace);
            // schemaLocation lists namespace and location pairs; the last token is taken as the
            // file, so "urn:m m.xsd" gives "m.xsd". A missing attribute gives null.
            XsdModel = location.Split(new[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        }

        public string FileName { get; private set; }
        /// <summary>Файл схемы модели</summary>
        public string XsdModel { get; private set; }
        public string XsdRootName { get; private set; }
        public string Version { get; private set; }

        public XPathNavigator GetNode(string xpath)
        {
            return document.SelectSingleNode(xpath, ns);
        }

        public XPathNodeIterator GetNodesIterator(string xpath)
        {
            return document.Select(xpath, ns);
        }

        public XPathNodeIterator GetNodesIterator(string xpath, XPathNavigator node)
        {
            return node == null ? null : node.Select(xpath, ns);
        }

        public object GetValue(string xpath)
        {
            return GetValue(xpath, document);
        }

        public object GetValue(string xpath, object node)
        {
            // node must be null or an XPathNavigator. The result is the string value of the first
            // match, or null when nothing matches, which tells an absent element from an empty
            // one.
            XPathNavigator found = node == null ? null : (node as XPathNavigator).SelectSingleNode(xpath, ns);
            return found == null ? null : found.Value;
        }
    }
}
