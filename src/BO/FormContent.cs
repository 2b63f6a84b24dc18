using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A form with everything its editor needs: the form, its items and targets, the items and
	/// targets they name, its calibers with the codes it uses, and the caliber combinations taken
	/// out (one column per caliber key).
	/// </summary>
	public class FormContent
	{
		private Form mBgForm;
		private ItemTargetCollection mItemTargets;
		private ItemCollection mItems;
		private TargetCollection mTargets;
		private ArchiveContentCollection mCaliberContents;
		private DataTable mDelCaliberCombinations;

		public Form BgForm { get { return mBgForm; } set { mBgForm = value; } }
		public ItemTargetCollection ItemTargets { get { return mItemTargets; } set { mItemTargets = value; } }
		public ItemCollection Items { get { return mItems; } set { mItems = value; } }
		public TargetCollection Targets { get { return mTargets; } set { mTargets = value; } }
		public ArchiveContentCollection CaliberContents { get { return mCaliberContents; } set { mCaliberContents = value; } }
		public DataTable DelCaliberCombinations { get { return mDelCaliberCombinations; } set { mDelCaliberCombinations = value; } }
	}
}
