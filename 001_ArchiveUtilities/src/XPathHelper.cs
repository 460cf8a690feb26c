using System;
using System.Collections;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ArchiveUtilities
{
    /// <summary>
    /// XPath helpers for comparing documents of the same shape (SettingsHelper.checkXmlSettings).
    /// </summary>
    public static class XPathHelper
    {
        /// <summary>
        /// The absolute path that selects the same element in another document of the same shape:
        /// element names from the root, [@name='...'] on an element that has a name attribute, and
        /// a 1-based position where same-named siblings cannot be told apart otherwise.
        /// </summary>
        public static string GetXPath(this XElement element)
        {
            string step = element.Name.LocalName;
            XAttribute name = element.Attribute("name");
            if (name != null)
            {
                string quote = name.Value.Contains("'") ? "\"" : "'";
                step += String.Format("[@name={0}{1}{0}]", quote, name.Value);
            }
            else if (element.Parent != null && element.Parent.Elements(element.Name).Skip(1).Any())
            {
                step += String.Format("[{0}]", element.ElementsBeforeSelf(element.Name).Count() + 1);
            }
            return (element.Parent == null ? "/" : element.Parent.GetXPath() + "/") + step;
        }

        /// <summary>
        /// The first attribute that the XPath expression selects, or null.
        /// </summary>
        public static XAttribute XPathSelectAttribute(this XNode node, string expression)
        {
            return ((IEnumerable)node.XPathEvaluate(expression)).OfType<XAttribute>().FirstOrDefault();
        }
    }
}
