using System;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>
	/// The state of a form in a version for an organ (BG_FormData.iState), by who last acted on it:
	/// 1 made (strOrganizer), 2 submitted (strSubmit), 3 audited (strAudit), 4 released for execution
	/// (strExecute). Audited is the state 3 that a version's forms of a type have all reached.
	/// </summary>
	public enum FormStatusEnum
	{
		strOrganizer = 1,
		strSubmit = 2,
		strAudit = 3,
		Audited = 3,
		strExecute = 4
	}
}
