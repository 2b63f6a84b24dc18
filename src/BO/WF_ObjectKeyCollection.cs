using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The keys of one workflow object; ObjID names the object, whose keys a save replaces.</summary>
	public class WF_ObjectKeyCollection : Collection<WF_ObjectKey>
	{
		private readonly string mObjID;

		public WF_ObjectKeyCollection(string objID)
		{
			mObjID = objID;
		}

		public string ObjID { get { return mObjID; } }
	}
}
