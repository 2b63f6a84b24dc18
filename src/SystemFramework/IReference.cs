using System;
using System.Collections;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// What a reference (a list to pick codes from) asks of the access class behind it: the code and
	/// name that a typed text stands for, and the items that a search condition matches.
	/// </summary>
	public interface IReference
	{
		CodeName GetCodeName(string cKey, string text);

		ArrayList GetMatchedItems(string cKey, QueryCondition condition);
	}
}
