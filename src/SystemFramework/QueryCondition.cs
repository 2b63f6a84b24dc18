using System;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>What a search of archive codes matches: a text found in the code or the name, or null for every code.</summary>
	public class QueryCondition
	{
		private string mMatchCodeOrName;

		public string MatchCodeOrName { get { return mMatchCodeOrName; } set { mMatchCodeOrName = value; } }
	}
}
