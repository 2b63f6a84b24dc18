using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>One caliber of a form constitute: the caliber key (an archive's key, e.g. "Organ") and the code taken in it.</summary>
	public class FormCaliber
	{
		private string mCaliberKey;
		private string mCaliberCode;

		public FormCaliber()
		{
		}

		public FormCaliber(string caliberKey, string caliberCode)
		{
			mCaliberKey = caliberKey;
			mCaliberCode = caliberCode;
		}

		public string CaliberKey { get { return mCaliberKey; } set { mCaliberKey = value; } }
		public string CaliberCode { get { return mCaliberCode; } set { mCaliberCode = value; } }
	}
}
