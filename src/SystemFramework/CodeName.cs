using System;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>A code and its name, as a reference finds them for a text typed in (a code or a name); both empty when nothing matched.</summary>
	public class CodeName
	{
		private string mCode = "";
		private string mName = "";

		public string Code { get { return mCode; } set { mCode = value; } }
		public string Name { get { return mName; } set { mName = value; } }
	}
}
