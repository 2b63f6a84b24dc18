using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A form's style: the form, its style file (null when none is saved), its layout option (XML),
	/// whether the style is dirty (the form changed since the style was saved) and the reference row
	/// of its dynamic rows.
	/// </summary>
	public class StyleData
	{
		private Form mForm;
		private byte[] mStyleFile;
		private string mStyleOption;
		private bool mIsStyleDirty;
		private int mDynamicRefRow;

		public Form Form { get { return mForm; } set { mForm = value; } }
		public byte[] StyleFile { get { return mStyleFile; } set { mStyleFile = value; } }
		public string StyleOption { get { return mStyleOption; } set { mStyleOption = value; } }
		public bool IsStyleDirty { get { return mIsStyleDirty; } set { mIsStyleDirty = value; } }
		public int DynamicRefRow { get { return mDynamicRefRow; } set { mDynamicRefRow = value; } }
	}
}
