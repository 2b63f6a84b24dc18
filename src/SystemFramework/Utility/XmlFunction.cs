using System;
using System.Xml;

namespace SELSARO.U8.Budget.SystemFramework.Utility
{
	/// <summary>Helpers that build the XML documents the data exchange sends.</summary>
	public class XmlFunction
	{
		/// <summary>
		/// Appends to parent a child element named name whose content is the given XML text (a
		/// DataSet's GetXml, say), and returns the new element.
		/// </summary>
		public static XmlElement XmlAppendChild(XmlDocument document, XmlNode parent, string name, string innerXml)
		{
			XmlElement element = document.CreateElement(name);
			element.InnerXml = innerXml;
			parent.AppendChild(element);
			return element;
		}
	}
}
