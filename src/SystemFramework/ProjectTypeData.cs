using System.Data;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>The types of budget items (projects), as a table; the list callers get is empty.</summary>
	public class ProjectTypeData : DataTable
	{
		public ProjectTypeData() : base("ProjectType")
		{
		}
	}
}
