using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A group of an account (BG_SelectGroup): its id, name and right.</summary>
	public class Group
	{
		private string mGroupID;
		private string mGroupName;
		private string mAuthID;

		public string GroupID { get { return mGroupID; } set { mGroupID = value; } }
		public string GroupName { get { return mGroupName; } set { mGroupName = value; } }
		public string AuthID { get { return mAuthID; } set { mAuthID = value; } }
	}
}
