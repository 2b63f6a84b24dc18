using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// The rights a user holds in one place, made from a right string: one '0'/'1' per end-grade
	/// right, at the right's digit. Digits 12 and 13 are the budget-control rights; the first of
	/// them is the right to query control data.
	/// </summary>
	public class ModuleAuth
	{
		private string mAuths;

		public ModuleAuth(string auths)
		{
			mAuths = auths;
		}

		/// <summary>Whether the right string grants the control query (digit 12).</summary>
		public bool IsControlQuery { get { return mAuths.Length > 12 && mAuths[12] == '1'; } }
	}
}
