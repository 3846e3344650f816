/*
 * Builds small XML documents as strings with LINQ to XML helpers. GetClientUserLoginInfo assembles
 * a fixed UserSelfAuthentification document whose only varying content is the current local time,
 * and the private helpers wrap XElement and XAttribute construction.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace obvoTix.DirectoryService.Helper
{
    /// <summary>
    /// Provides methods and instruments to create XML Documents
    /// </summary>
    internal class XMLHelper
    {
        #region Methods

        /// <summary>
        /// GetClientClassModeInfo
        /// </summary>
        /// <returns>XML string</returns>
        internal string GetClientClassModeInfo()
        {
            return new XmlDocument().ToString();
        }

        /// <summary>
        /// Get xml with username provided by webservice from authentificationservice
        /// </summary>
        /// <returns>XML</returns>
        internal string GetClientUserLoginInfo()
        {
            // XDocument.ToString emits indented markup without an XML declaration: a root holding
            // <name filename="sample" />, a date element whose modified attribute is DateTime.Now,
            // and an info element with empty text.
            return new XDocument(new XElement("UserSelfAuthentification",
                                 GetXElementAndAttribute("name", "filename", "sample"),
                                 new XElement("date",
                                              new XAttribute("modified",
                                                             DateTime.Now)),
                                 new XElement("info", ""))
                ).ToString();
        }

        private XElement GetXElement(string elementValue)
        {
            return new XElement(elementValue);
        }

        /// <summary>
        /// Wraps one attribute in a new element, e.g. ("name", "filename", "sample") gives &lt;name
        /// filename="sample" /&gt;.
        /// </summary>
        private XElement GetXElementAndAttribute(string elementValue, string attributeName, string attributeValue)
        {
            return new XElement(elementValue, GetXAttribute(attributeName, attributeValue));
        }

        private XElement xElement(string elementValue)
        {
            return new XElement(elementValue);
        }

        private XAttribute GetXAttribute(string name, string attributeValue)
        {
            return new XAttribute(name, attributeValue);
        }

        #endregion Methods
    }
}
