using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A row of a control report: an item and up to two caliber codes with their names, how many
	/// periods the control runs on (Period: 12, 4 or 1) and its period type ("0" months, "1"
	/// quarters, "2"/"3" one amount), and PeriodList, where months 1 to 12 (index 1 to 12; a quarter
	/// sits at its first month) each hold a CtrlReportTargetGroup; the indexer reads them. GetXml
	/// gives the row's content as XML: its codes and names, then a Period per period of the control
	/// with its four figures.
	/// </summary>
	public class CtrlReportCellDetail
	{
		private ArrayList mPeriodList = new ArrayList();

		public CtrlReportCellDetail()
		{
			for (int i = 0; i <= 12; i++)
				mPeriodList.Add(new CtrlReportTargetGroup());
		}

		public string ItemCode { get; set; }
		public string ItemName { get; set; }
		public string CaliberKey1 { get; set; }
		public string CaliberCode1 { get; set; }
		public string CaliberCode1Name { get; set; }
		public string CaliberKey2 { get; set; }
		public string CaliberCode2 { get; set; }
		public string CaliberCode2Name { get; set; }
		public string CaliberKey3 { get; set; }
		public string CaliberCode3 { get; set; }
		public int Period { get; set; }
		public string PeriodType { get; set; }
		public ArrayList PeriodList { get { return mPeriodList; } }

		public CtrlReportTargetGroup this[int month]
		{
			get { return (CtrlReportTargetGroup)mPeriodList[month]; }
		}

		public string GetXml()
		{
			StringWriter text = new StringWriter();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			using (XmlWriter w = XmlWriter.Create(text, settings))
			{
				w.WriteElementString("ItemCode", ItemCode);
				w.WriteElementString("ItemName", ItemName);
				w.WriteElementString("CaliberCode1", CaliberCode1);
				w.WriteElementString("CaliberCode1Name", CaliberCode1Name);
				w.WriteElementString("CaliberCode2", CaliberCode2);
				w.WriteElementString("CaliberCode2Name", CaliberCode2Name);
				for (int i = 1; Period > 0 && i <= Period; i++)
				{
					int month = 12 / Period * (i - 1) + 1;
					w.WriteStartElement("Period");
					w.WriteAttributeString("No", i.ToString());
					for (int j = 0; j < 4; j++)
					{
						CtrlReport figure = this[month][j];
						w.WriteStartElement("Figure");
						w.WriteAttributeString("No", j.ToString());
						w.WriteAttributeString("Budget", figure.dBudgetValue.ToString(CultureInfo.InvariantCulture));
						w.WriteAttributeString("Fact", figure.FactShowAuth ? figure.dFactValue.ToString(CultureInfo.InvariantCulture) : "");
						w.WriteEndElement();
					}
					w.WriteEndElement();
				}
			}
			return text.ToString();
		}
	}
}
