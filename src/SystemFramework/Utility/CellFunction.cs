using System;

namespace SELSARO.U8.Budget.SystemFramework.Utility
{
	/// <summary>Helpers on the spreadsheet control that holds a form's style (its workbook).</summary>
	public class CellFunction
	{
		/// <summary>
		/// A workbook read from a form's style file; a form without one (null or no bytes) gives a new,
		/// empty workbook. Bytes that hold no workbook give a FormatException.
		/// </summary>
		public static CELL50LibU.CellClass GetCellFromStream(byte[] styleFile)
		{
			CELL50LibU.CellClass cell = new CELL50LibU.CellClass();
			if (styleFile != null && styleFile.Length > 0)
			{
				cell.ReadFromBuffer(styleFile);
			}
			return cell;
		}

		/// <summary>Lets the control go once it is no longer used.</summary>
		public static void Dispose(CELL50LibU.CellClass cell)
		{
			if (cell != null)
			{
				cell.Dispose();
			}
		}
	}
}
