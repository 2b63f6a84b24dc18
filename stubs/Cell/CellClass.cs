// Stand-in for the spreadsheet control (not the control itself), written from its callers
// (src/CellStyleUpdate.cs, through SystemFramework.Utility.CellFunction): a workbook of sheets, each
// of a number of columns and rows, whose cells may hold a note (text). It reads and saves a
// workbook as bytes in a simple format of its own; it shows, calculates and prints nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CELL50LibU
{
	/// <summary>
	/// A workbook: sheets numbered from 0, cells addressed by column, row and sheet (each from 0).
	/// A new workbook has one sheet without columns or rows. A cell without a note reads "".
	/// </summary>
	public class CellClass : IDisposable
	{
		/// <summary>The first bytes of a saved workbook, with the format's version.</summary>
		private static readonly byte[] Magic = Encoding.ASCII.GetBytes("CELLSTANDIN1");

		private class Sheet
		{
			public int Cols;
			public int Rows;
			public readonly Dictionary<long, string> Notes = new Dictionary<long, string>();
		}

		private List<Sheet> mSheets = new List<Sheet>();

		public CellClass()
		{
			mSheets.Add(new Sheet());
		}

		/// <summary>Sheets added at the end are empty; sheets taken away lose their cells.</summary>
		public void SetTotalSheets(int count)
		{
			if (count < 1)
				throw new ArgumentOutOfRangeException("count");
			while (Sheets.Count < count)
				Sheets.Add(new Sheet());
			Sheets.RemoveRange(count, Sheets.Count - count);
		}

		public int GetCols(int sheet)
		{
			return GetSheet(sheet).Cols;
		}

		public int GetRows(int sheet)
		{
			return GetSheet(sheet).Rows;
		}

		/// <summary>Cells left outside the new size lose their notes.</summary>
		public void SetCols(int cols, int sheet)
		{
			Sheet s = GetSheet(sheet);
			s.Cols = Math.Max(0, cols);
			Trim(s);
		}

		/// <summary>Cells left outside the new size lose their notes.</summary>
		public void SetRows(int rows, int sheet)
		{
			Sheet s = GetSheet(sheet);
			s.Rows = Math.Max(0, rows);
			Trim(s);
		}

		public string GetCellNote(int col, int row, int sheet)
		{
			string note;
			return GetSheet(sheet).Notes.TryGetValue(CellKey(GetSheet(sheet), col, row), out note) ? note : "";
		}

		/// <summary>A null or empty note takes the cell's note away.</summary>
		public void SetCellNote(int col, int row, int sheet, string note)
		{
			Sheet s = GetSheet(sheet);
			long key = CellKey(s, col, row);
			if (string.IsNullOrEmpty(note))
				s.Notes.Remove(key);
			else
				s.Notes[key] = note;
		}

		/// <summary>The workbook as bytes (a byte[] in buffer), which ReadFromBuffer reads back.</summary>
		public void SaveToBuffer(ref object buffer)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write(Magic);
			writer.Write(Sheets.Count);
			foreach (Sheet s in Sheets)
			{
				writer.Write(s.Cols);
				writer.Write(s.Rows);
				writer.Write(s.Notes.Count);
				foreach (KeyValuePair<long, string> note in s.Notes)
				{
					writer.Write((int)(note.Key >> 32));
					writer.Write((int)(note.Key & 0xFFFFFFFF));
					writer.Write(note.Value);
				}
			}
			writer.Flush();
			buffer = stream.ToArray();
		}

		/// <summary>
		/// Replaces the workbook with the one saved in buffer (a byte[] that SaveToBuffer made);
		/// anything else gives a FormatException and leaves the workbook as it was.
		/// </summary>
		public void ReadFromBuffer(object buffer)
		{
			byte[] bytes = buffer as byte[];
			if (bytes == null)
				throw new FormatException("The buffer holds no workbook.");
			List<Sheet> sheets = new List<Sheet>();
			try
			{
				BinaryReader reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8);
				byte[] magic = reader.ReadBytes(Magic.Length);
				if (Convert.ToBase64String(magic) != Convert.ToBase64String(Magic))
					throw new FormatException("The buffer holds no workbook of this format.");
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					Sheet s = new Sheet();
					s.Cols = reader.ReadInt32();
					s.Rows = reader.ReadInt32();
					int notes = reader.ReadInt32();
					for (int j = 0; j < notes; j++)
					{
						int col = reader.ReadInt32();
						int row = reader.ReadInt32();
						s.Notes[CellKey(s, col, row)] = reader.ReadString();
					}
					sheets.Add(s);
				}
				if (sheets.Count == 0 || reader.BaseStream.Position != bytes.Length)
					throw new FormatException("The workbook's bytes are not whole.");
			}
			catch (Exception e) when (e is EndOfStreamException || e is ArgumentOutOfRangeException)
			{
				throw new FormatException("The workbook's bytes are not whole.");
			}
			mSheets = sheets;
		}

		/// <summary>Lets the workbook go; any later use gives an ObjectDisposedException.</summary>
		public void Dispose()
		{
			mSheets = null;
		}

		private List<Sheet> Sheets
		{
			get
			{
				if (mSheets == null)
					throw new ObjectDisposedException("CellClass");
				return mSheets;
			}
		}

		private Sheet GetSheet(int sheet)
		{
			if (sheet < 0 || sheet >= Sheets.Count)
				throw new ArgumentOutOfRangeException("sheet");
			return Sheets[sheet];
		}

		/// <summary>A cell of the sheet as one number; a cell outside the sheet gives ArgumentOutOfRangeException.</summary>
		private static long CellKey(Sheet s, int col, int row)
		{
			if (col < 0 || col >= s.Cols || row < 0 || row >= s.Rows)
				throw new ArgumentOutOfRangeException("col, row");
			return ((long)col << 32) | (uint)row;
		}

		private static void Trim(Sheet s)
		{
			List<long> outside = new List<long>();
			foreach (long key in s.Notes.Keys)
				if ((int)(key >> 32) >= s.Cols || (int)(key & 0xFFFFFFFF) >= s.Rows)
					outside.Add(key);
			foreach (long key in outside)
				s.Notes.Remove(key);
		}
	}
}
