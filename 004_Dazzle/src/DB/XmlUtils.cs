using System.Xml;

namespace Dazzle.DB
{
    public static class XmlUtils
    {
        /// <summary>
        /// Creates a child element of the given name, appends it and returns it.
        /// </summary>
        public static XmlElement AppendChild(this XmlElement parent, string name)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            return child;
        }
    }
}
