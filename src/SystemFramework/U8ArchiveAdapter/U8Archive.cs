using System;

namespace SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter
{
	/// <summary>
	/// An auxiliary accounting item of a subject in a controlled account: KeyWord is the archive key
	/// that archive mappings name as the control archive (e.g. "Dept").
	/// </summary>
	public class U8Archive
	{
		private string mKeyWord;

		public string KeyWord { get { return mKeyWord; } set { mKeyWord = value; } }
	}
}
