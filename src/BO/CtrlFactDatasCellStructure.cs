/*
 * Turns a control facts grid into an XML string for the caller. GetXml writes the head's fields as
 * attributes of one CtrlFactDatas element, then walks each row in CtrlFactDatasCellDetails and
 * each entry of the row's PeriodList. WriteTarget adds a Target element for each of a month's four
 * slots that has a code. No XML declaration is written, so the result is a bare element.
 */
using System;
using System.IO;
using System.Xml;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// The control facts grid of one item and target group: the rule's head (item, period type,
	/// average function, started, and its caliber keys in CaliberCode1-3 with their names) and the
	/// rows (CtrlFactDatasCellDetails). GetXml gives it as XML: a CtrlFactDatas element with the head
	/// as attributes, a Row per grid row and, in each, a Month per month with its targets' codes,
	/// names and amounts.
	/// </summary>
	public class CtrlFactDatasCellStructure
	{
		/// <summary>
		/// Starts as an empty collection, so a new grid's GetXml gives just the head element with
		/// no Row; setting the property to null would make the row loop throw.
		/// </summary>
		private CtrlFactDatasCellDetailCollection mCtrlFactDatasCellDetails = new CtrlFactDatasCellDetailCollection();

		public string ItemCode { get; set; }
		public string ItemName { get; set; }
		public int Period { get; set; }
		public int AverageFunction { get; set; }
		public string TargetGroup { get; set; }
		public bool StartCtrl { get; set; }
		public string CaliberCode1 { get; set; }
		public string CaliberCode2 { get; set; }
		public string CaliberCode3 { get; set; }
		public string CaliberCode1Name { get; set; }
		public string CaliberCode2Name { get; set; }
		public string CaliberCode3Name { get; set; }
		public CtrlFactDatasCellDetailCollection CtrlFactDatasCellDetails { get { return mCtrlFactDatasCellDetails; } set { mCtrlFactDatasCellDetails = value; } }

		public string GetXml()
		{
			StringWriter text = new StringWriter();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			using (XmlWriter w = XmlWriter.Create(text, settings))
			{
				w.WriteStartElement("CtrlFactDatas");
				w.WriteAttributeString("ItemCode", ItemCode);
				w.WriteAttributeString("ItemName", ItemName);
				w.WriteAttributeString("TargetGroup", TargetGroup);
				w.WriteAttributeString("Period", Period.ToString());
				w.WriteAttributeString("AverageFunction", AverageFunction.ToString());
				// Spelled out in lower case because bool.ToString would give "True" or "False".
				w.WriteAttributeString("StartCtrl", StartCtrl ? "true" : "false");
				w.WriteAttributeString("CaliberCode1", CaliberCode1);
				w.WriteAttributeString("CaliberCode1Name", CaliberCode1Name);
				w.WriteAttributeString("CaliberCode2", CaliberCode2);
				w.WriteAttributeString("CaliberCode2Name", CaliberCode2Name);
				w.WriteAttributeString("CaliberCode3", CaliberCode3);
				w.WriteAttributeString("CaliberCode3Name", CaliberCode3Name);
				foreach (CtrlFactDatasCellDetail row in mCtrlFactDatasCellDetails)
				{
					w.WriteStartElement("Row");
					w.WriteAttributeString("RowID", row.RowID);
					w.WriteAttributeString("Period", row.Period.ToString());
					w.WriteAttributeString("CaliberKey1", row.CaliberKey1);
					w.WriteAttributeString("CaliberCode1", row.CaliberCode1);
					w.WriteAttributeString("CaliberCode1Name", row.CaliberCode1Name);
					w.WriteAttributeString("CaliberKey2", row.CaliberKey2);
					w.WriteAttributeString("CaliberCode2", row.CaliberCode2);
					w.WriteAttributeString("CaliberCode2Name", row.CaliberCode2Name);
					w.WriteAttributeString("CaliberKey3", row.CaliberKey3);
					w.WriteAttributeString("CaliberCode3", row.CaliberCode3);
					w.WriteAttributeString("CaliberCode3Name", row.CaliberCode3Name);
					// Loops over however many entries PeriodList holds, which is twelve when the
					// row was built by its constructor.
					for (int k = 0; k < row.PeriodList.Count; k++)
					{
						CtrlFactDatasTargetGroup month = (CtrlFactDatasTargetGroup)row.PeriodList[k];
						w.WriteStartElement("Month");
						// Month numbers start at 1, so index 0 is written as No="1".
						w.WriteAttributeString("No", (k + 1).ToString());
						WriteTarget(w, month.TargetCode1, month.TargetCode1Name, month.dValue1);
						WriteTarget(w, month.TargetCode2, month.TargetCode2Name, month.dValue2);
						WriteTarget(w, month.TargetCode3, month.TargetCode3Name, month.dValue3);
						WriteTarget(w, month.TargetCode4, month.TargetCode4Name, month.dValue4);
						w.WriteEndElement();
					}
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			// The text is read only after the using block has disposed the writer, because
			// disposing flushes what the writer still buffers; reading it inside the block could
			// return a cut-off string.
			return text.ToString();
		}

		private static void WriteTarget(XmlWriter w, string code, string name, decimal value)
		{
			// A null code marks an unused slot, so a month with two targets gets only two Target
			// elements. An empty code is not null and is still written.
			if (code == null)
				return;
			w.WriteStartElement("Target");
			w.WriteAttributeString("Code", code);
			w.WriteAttributeString("Name", name);
			// Invariant culture keeps "." as the decimal point whatever the thread's culture, so
			// 1234.5 is written as "1234.5" and not "1234,5".
			w.WriteAttributeString("Value", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			w.WriteEndElement();
		}
	}
}
