using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// Which workflow entity a lookup means: a regulation bill (Regulate, the entity's cCode4),
	/// or, when Regulate is empty, a budget by version, organ and form (cCode1 to cCode3).
	/// </summary>
	public class WF_EntityData
	{
		private string mRegulate = "";
		private string mVersion;
		private string mOrgan;
		private string mForm;

		public string Regulate { get { return mRegulate; } set { mRegulate = value; } }
		public string Version { get { return mVersion; } set { mVersion = value; } }
		public string Organ { get { return mOrgan; } set { mOrgan = value; } }
		public string Form { get { return mForm; } set { mForm = value; } }
	}
}
