using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The rights of one workflow object; ObjID names the object, whose rights a save replaces.</summary>
	public class WF_ObjectAuthCollection : Collection<WF_ObjectAuth>
	{
		private readonly string mObjID;

		public WF_ObjectAuthCollection(string objID)
		{
			mObjID = objID;
		}

		public string ObjID { get { return mObjID; } }
	}
}
