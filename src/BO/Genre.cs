using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A budget type, the class of budget forms (BG_Genre): its code and name, whether it is of the
	/// last grade, where it comes from (iSource), and the row's edit stamp as text ("" for a type not
	/// yet stored).
	/// </summary>
	public class Genre
	{
		private string mGenreCode;
		private string mGenreName;
		private bool mEnd;
		private short mSource;
		private string mStamp = "";

		public string GenreCode { get { return mGenreCode; } set { mGenreCode = value; } }
		public string GenreName { get { return mGenreName; } set { mGenreName = value; } }
		public bool End { get { return mEnd; } set { mEnd = value; } }
		public short Source { get { return mSource; } set { mSource = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
