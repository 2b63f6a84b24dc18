using System;
using System.Collections;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A budget form's definition (BG_Form): code, name, genre, kind, source, money unit, designer and
	/// auditor, relative year, flags and up to three caliber keys (CaliberKeys, in column order, empty
	/// ones left out). Stamp is the row's stamp as text, "" for a form never saved.
	/// </summary>
	public class Form
	{
		private string mCode;
		private string mName;
		private string mGenreCode;
		private BGEnum.FormType mType;
		private BGEnum.SourceEnum mSource;
		private BGEnum.MoneyUnitEnum mMoneyUnit;
		private string mDesigner;
		private string mAuditor;
		private int mRelativeYear;
		private bool mIsMakingDutyOrganSame;
		private bool mIsDynamic;
		private bool mIsListForm;
		private bool mIsRowMaking;
		private readonly ArrayList mCaliberKeys = new ArrayList();
		private string mStamp = "";

		public string Code { get { return mCode; } set { mCode = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public string GenreCode { get { return mGenreCode; } set { mGenreCode = value; } }
		public BGEnum.FormType Type { get { return mType; } set { mType = value; } }
		public BGEnum.SourceEnum Source { get { return mSource; } set { mSource = value; } }
		public BGEnum.MoneyUnitEnum MoneyUnit { get { return mMoneyUnit; } set { mMoneyUnit = value; } }
		public string Designer { get { return mDesigner; } set { mDesigner = value; } }
		public string Auditor { get { return mAuditor; } set { mAuditor = value; } }
		public int RelativeYear { get { return mRelativeYear; } set { mRelativeYear = value; } }
		/// <summary>The making organisation is the duty organisation: the first caliber key is the organ, taken from BG_FormOrgan.</summary>
		public bool IsMakingDutyOrganSame { get { return mIsMakingDutyOrganSame; } set { mIsMakingDutyOrganSame = value; } }
		public bool IsDynamic { get { return mIsDynamic; } set { mIsDynamic = value; } }
		public bool IsListForm { get { return mIsListForm; } set { mIsListForm = value; } }
		public bool IsRowMaking { get { return mIsRowMaking; } set { mIsRowMaking = value; } }
		public ArrayList CaliberKeys { get { return mCaliberKeys; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
