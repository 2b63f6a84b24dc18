using System.Collections.Generic;
using System.Xml;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// Checks on the styles of free budget forms. A style's cells that name items are
	/// &lt;Cell id="item code" name="item name"/&gt; elements.
	/// </summary>
	public class BgFormData
	{
		/// <summary>
		/// Whether a new style may replace the stored one: both name the same item cells (Cell
		/// elements with the same id and name, in the same order); only their look differs. An
		/// empty style has no cells.
		/// </summary>
		public static bool checkXml(string newXml, string oldXml)
		{
			List<string> newCells = Cells(newXml);
			List<string> oldCells = Cells(oldXml);
			if (newCells.Count != oldCells.Count)
				return false;
			for (int i = 0; i < newCells.Count; i++)
			{
				if (newCells[i] != oldCells[i])
					return false;
			}
			return true;
		}

		private static List<string> Cells(string xml)
		{
			List<string> cells = new List<string>();
			if (xml == null || xml.Trim().Length == 0)
				return cells;
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			foreach (XmlElement cell in document.GetElementsByTagName("Cell"))
				cells.Add(cell.GetAttribute("id") + "\n" + cell.GetAttribute("name"));
			return cells;
		}
	}
}
