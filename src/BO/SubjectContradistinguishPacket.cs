using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// The subject mapping lines of one control account for one budget item and target group, which a
	/// control rule's save stores in place of the ones there.
	/// </summary>
	public class SubjectContradistinguishPacket
	{
		private SubjectContradistinguishCollection mSubjectContradistinguishCollection = new SubjectContradistinguishCollection();

		public string AccountID { get; set; }
		public string ItemCode { get; set; }
		public string TargetGroup { get; set; }
		public SubjectContradistinguishCollection SubjectContradistinguishCollection { get { return mSubjectContradistinguishCollection; } set { mSubjectContradistinguishCollection = value; } }
	}
}
