using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Adjustment bills in the order added, found by bill code.</summary>
	public class RegulatebillCollection : KeyedCollection<string, Regulatebill>
	{
		/// <summary>
		/// Adds the bills of a collection's XML: one child element per bill, whose attributes are the
		/// bill's properties by name, e.g. &lt;Regulatebills&gt;&lt;Regulatebill BillCode="0001" Stamp="0.0012" State="5"/&gt;&lt;/Regulatebills&gt;.
		/// </summary>
		public void ReadXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
					continue;
				Regulatebill bill = new Regulatebill();
				foreach (XmlAttribute attribute in node.Attributes)
				{
					PropertyInfo property = typeof(Regulatebill).GetProperty(attribute.Name);
					property.SetValue(bill, Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture), null);
				}
				Add(bill);
			}
		}

		protected override string GetKeyForItem(Regulatebill item)
		{
			return item.BillCode;
		}
	}
}
