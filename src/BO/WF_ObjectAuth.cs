using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A right of a workflow object (BG_WF_ObjectAuth); Stamp is the row's timestamp as text.</summary>
	public class WF_ObjectAuth
	{
		private string mObjID;
		private string mAuthID;
		private string mStamp = "";

		public string ObjID { get { return mObjID; } set { mObjID = value; } }
		public string AuthID { get { return mAuthID; } set { mAuthID = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
