using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A workflow condition (BG_WF_Condition), graded by the WF_Condition coding rule: its code and
	/// name, the assembly, class and method that test it, its parameters and whether it is shown.
	/// Stamp is the row's timestamp as text, "" for a condition not stored yet.
	/// </summary>
	public class WF_Condition
	{
		private string mConditionID;
		private string mConditionName;
		private string mAssemblyName;
		private string mClassName;
		private string mMethod;
		private string mParameter;
		private bool mShow;
		private string mStamp = "";

		public string ConditionID { get { return mConditionID; } set { mConditionID = value; } }
		public string ConditionName { get { return mConditionName; } set { mConditionName = value; } }
		public string AssemblyName { get { return mAssemblyName; } set { mAssemblyName = value; } }
		public string ClassName { get { return mClassName; } set { mClassName = value; } }
		public string Method { get { return mMethod; } set { mMethod = value; } }
		public string Parameter { get { return mParameter; } set { mParameter = value; } }
		public bool Show { get { return mShow; } set { mShow = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
