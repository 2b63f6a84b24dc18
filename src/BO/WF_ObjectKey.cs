using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A key of a workflow object (BG_WF_ObjectKey) and its place among the object's keys (Index,
	/// numbered by the database). Stamp is the row's timestamp as text.
	/// </summary>
	public class WF_ObjectKey
	{
		private string mObjID;
		private string mKey;
		private int mIndex;
		private string mStamp = "";

		public string ObjID { get { return mObjID; } set { mObjID = value; } }
		public string Key { get { return mKey; } set { mKey = value; } }
		public int Index { get { return mIndex; } set { mIndex = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
