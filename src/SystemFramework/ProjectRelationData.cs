using System.Data;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// Relations between budget items (BG_ItemRelation) as a DataSet with one table,
	/// "Bg_ItemRelation", with the table's columns in its order (rows are copied between sets by
	/// position): the order, the left and right items with their groups and units, the source
	/// item and target whose formula relates them to the related item and target, and the stamp.
	/// </summary>
	public class ProjectRelationData : DataSet
	{
		public ProjectRelationData()
		{
			DataTable table = Tables.Add("Bg_ItemRelation");
			table.Columns.Add("iOrder", typeof(int));
			table.Columns.Add("cLeftItemCode", typeof(string));
			table.Columns.Add("cLeftGroupCode", typeof(string));
			table.Columns.Add("cLeftOrganCode", typeof(string));
			table.Columns.Add("cRightItemCode", typeof(string));
			table.Columns.Add("cRightGroupCode", typeof(string));
			table.Columns.Add("cRightOrganCode", typeof(string));
			table.Columns.Add("cSourceItem", typeof(string));
			table.Columns.Add("cRelationItem", typeof(string));
			table.Columns.Add("cSourceTarget", typeof(string));
			table.Columns.Add("cRelationTarget", typeof(string));
			table.Columns.Add("tStamp", typeof(byte[]));
		}
	}
}
