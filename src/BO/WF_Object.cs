using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A workflow object (BG_WF_Object): its code and name, how its entries are created
	/// (CreateMode), whether it is started (BStart), with its rights and keys. Stamp is the row's
	/// timestamp as text, "" for an object not stored yet.
	/// </summary>
	public class WF_Object
	{
		private string mObjID;
		private string mObjName;
		private short mCreateMode;
		private bool mBStart;
		private string mStamp = "";
		private WF_ObjectAuthCollection mAuths;
		private WF_ObjectKeyCollection mKeys;

		public string ObjID { get { return mObjID; } set { mObjID = value; } }
		public string ObjName { get { return mObjName; } set { mObjName = value; } }
		public short CreateMode { get { return mCreateMode; } set { mCreateMode = value; } }
		public bool BStart { get { return mBStart; } set { mBStart = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public WF_ObjectAuthCollection Auths { get { return mAuths; } set { mAuths = value; } }
		public WF_ObjectKeyCollection Keys { get { return mKeys; } set { mKeys = value; } }
	}
}
