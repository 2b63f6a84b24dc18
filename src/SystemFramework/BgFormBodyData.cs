using System.Data;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>The body (cells) of a free budget form's style, as a table; callers only make it.</summary>
	public class BgFormBodyData : DataTable
	{
		public BgFormBodyData() : base("BgFormBody")
		{
		}
	}
}
