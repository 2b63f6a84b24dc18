using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One input point of a form: a budget item, a target, its period type and the codes taken in
	/// the form's calibers. HashKey ("item#target#code1#code2...") tells constitutes apart.
	/// </summary>
	public class FormConstitute
	{
		private string mItemCode;
		private string mTargetCode;
		private BGEnum.PeriodType mPeriodType;
		private readonly FormCaliberCollection mCalibers = new FormCaliberCollection();

		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetCode { get { return mTargetCode; } set { mTargetCode = value; } }
		public BGEnum.PeriodType PeriodType { get { return mPeriodType; } set { mPeriodType = value; } }
		public FormCaliberCollection Calibers { get { return mCalibers; } }

		public string HashKey
		{
			get
			{
				string key = mItemCode + "#" + mTargetCode;
				foreach (FormCaliber caliber in mCalibers)
					key += "#" + caliber.CaliberCode;
				return key;
			}
		}
	}
}
