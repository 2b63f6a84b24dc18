using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A genre of budget forms (BG_Genre), by its code.</summary>
	public class Genre
	{
		private string mGenreCode;

		public string GenreCode { get { return mGenreCode; } set { mGenreCode = value; } }
	}
}
