/*
 * Reads and writes archive definitions, their item codes and each item's column values in the
 * BG_Archive, BG_ArchiveData and BG_ArchiveColumn tables, and builds caliber views that merge an
 * archive with the archive named by its SortKey. Most methods open the shared Transaction inside
 * try and close it in finally, and they call one another freely, so GetArchive, GetArchiveItems
 * and GetArchiveColumns often open and close it again inside an outer call. Items of the owner
 * organ are stored with an empty organ code and get the owner's code back when read. For an
 * archive that is not a sort archive but has one, an item is identified by item code plus organ
 * code joined by an apostrophe, and its caliber code is sort code, item code and organ code joined
 * the same way. Public methods that write several rows begin a transaction, commit at the end, and
 * roll back and rethrow on any exception.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using System.Text;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Utility;


namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// 档案数据库访问层(自定义访问)
	/// </summary>
	public class CustomArchiveAccess : AccessBase, IReference, ICaliberArchiveUsed,ICaliberArchiveAccess
    {
        /// <summary>
        /// Cached code rule accessor, created on the first read of CodeRuleAccessInstance with this
        /// instance's login data and transaction.
        /// </summary>
        private CodeRuleAccess codeRuleAccessInstance;

        /// <summary>
        /// Caliber archives loaded by ReplaceCaliberKey on its first call and reused by every later
        /// call for the life of this instance, so archives added or renamed afterwards are not
        /// seen.
        /// </summary>
        private ArchiveCollection mCaliberTypes;

        /// <summary>
        /// 编码规则
        /// </summary>
        private CodeRuleAccess CodeRuleAccessInstance
        {
            get
            {
                // Created only once; later reads return the same accessor, bound to the
                // transaction given to the constructor.
                if (this.codeRuleAccessInstance == null)
                {
                    this.codeRuleAccessInstance = new CodeRuleAccess(this.GetLoginData(), this.Transaction);
                }
                return this.codeRuleAccessInstance;
            }
        }
      
		#region "档案"
		/// <summary>
		/// Every command built by this class comes from the TransactionWrapper passed here, so all
		/// methods of one instance share its connection and any transaction begun on it.
		/// </summary>
		public CustomArchiveAccess(LoginData objLogin, TransactionWrapper tran) :
			base(objLogin, tran)
		{
		}
		/// <summary>
		/// 获取档案列表
		/// </summary>
		/// <returns></returns>
		public ArchiveCollection GetArchives()
		{
			try
			{
				this.Transaction.Open();
				SqlCommand cmd = this.Transaction.NewCommand();
				// Only the keys are read here; each archive is then loaded in full by GetArchive.
				cmd.CommandText = "select cKey from BG_Archive";
				cmd.CommandType = CommandType.Text;

				SqlDataReader reader = cmd.ExecuteReader();
				ArchiveCollection archives = new ArchiveCollection();
				ArrayList keys = new ArrayList();
				while (reader.Read())
				{
					keys.Add(reader["cKey"].ToString());
				}
				// The reader is closed before the loop below, because each GetArchive call
				// executes its own reader on the same transaction; collecting the keys first keeps
				// one reader open at a time.
				reader.Close();

				foreach (string strKey in keys)
				{
					// One header query and one code rule query per key, so the cost grows with the
					// number of archives; an empty table gives an empty collection.
					archives.Add(this.GetArchive(strKey));
				}
				return archives;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
        // 取消该档案下的编码
        public bool ContainArchiveItems(string cKey, ArrayList itemCodes, out ArrayList delItemCodes)
        {
            // Throws Archive.Deleted through GetArchive when the key does not exist.
            Archive archive = this.GetArchive(cKey);
            // Only sort archives and archives without a sort archive are accepted; a non-sort
            // archive that has a sort archive keys its items by item code and organ code, and is
            // rejected with Not Supported.
            if (!(archive.IsSort || !archive.HasSortArchive))
            {
                throw new AppException("Not Supported!", 0);
            }
            // Each requested code becomes a filter item carrying only its ItemCode, and
            // GetArchiveItems returns those that exist.
            ArchiveItemCollection condition = new ArchiveItemCollection();
            foreach (string itemCode in itemCodes)
            {
                ArchiveItem item = new ArchiveItem();
                item.ItemCode = itemCode;
                condition.Add(item);
            }
            ArchiveItemCollection focus = this.GetArchiveItems(cKey, condition);
            delItemCodes = new ArrayList();
            // Codes the existing items do not contain are reported back; for example with
            // itemCodes 01 and 02 and only 01 stored, delItemCodes holds 02 and the result is
            // false.
            foreach (string itemCode in itemCodes)
            {
                if (!focus.Contains(itemCode))
                {
                    delItemCodes.Add(itemCode);
                }
            }
            // True only when every requested code was found, which includes an empty itemCodes
            // list, since an empty filter returns no items and nothing is reported.
            if (delItemCodes.Count <= 0)
            {
                return true;
            }
            return false;
        }
		/// <summary>
		/// 获取档案分类编码最末级分类编码集合
		/// </summary>
		/// <param name="cKey"></param>
		/// <returns></returns>
		public ArchiveItemCollection GetEndArchiveItems(string cKey)
		{
			try
			{
				this.Transaction.Open();
				Archive archive = this.GetArchive(cKey);
				// Leaf codes are only computed for sort archives, whose codes form a hierarchy
				// through the code rule; any other archive throws BG.NotImplemented.
				if (!archive.IsSort)
				{
					throw new AppException("BG.NotImplemented");
				}
                // Starts from all codes of the archive and strips every code that is the parent of
                // another one, so what remains are the leaves.
                ArchiveItemCollection items = this.GetArchiveItems(cKey);
                // With no codes the code rule is never loaded.
                if (items.Count == 0)
                    return items;

                CodeRule rule = new CodeRuleAccess(this.GetLoginData(), this.Transaction).GetCodeRule(cKey);
                foreach (string itemCode in items.ItemCodes)
                {
                    // The code rule derives the parent code from the code itself, for instance 01
                    // for 0102 when the rule makes 01 its upper level.
                    string parentCode = rule.GetParentCode(itemCode);
                    // An empty parent marks a top-level code, which has nothing to remove.
                    if (parentCode == "")
                    {
                        continue;
                    }
                    //itemCode是itemCodes里的，parentCode是其上级，能查到上级，一定在itemCodes里，既然在，应该去掉
                    if (items.Contains(parentCode))
                    {
                        items.Remove(parentCode);
                    }
                }
				// Example: with codes 01, 0101, 0102 and 02, the parent 01 is found twice and
				// removed once, while 01 and 02 have no parent, so 0101, 0102 and 02 are returned.
				return items;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取档案编码
		/// </summary>
		/// <param name="cKey"></param>
		/// <returns></returns>
		public ArchiveItemCollection GetArchiveItems(string cKey)
		{
			// A null filter makes the overload below return every item of the archive, whereas an
			// empty filter would return none.
			return this.GetArchiveItems(cKey, null);
		}
		/// <summary>
		/// 解析编码集合分为编码集合，部门编码集合
		/// </summary>
		/// <param name="itemCodes"></param>
		/// <param name="sortCodes"></param>
		/// <param name="nonSortCodes"></param>
		private void AnalysisItemCodes(ArrayList itemCodes, out ArrayList sortCodes, out ArrayList nonSortCodes)
		{
			// Both lists are always created, even when itemCodes is empty.
			sortCodes = new ArrayList();
			nonSortCodes = new ArrayList();

			foreach (string itemCode in itemCodes)
			{
				// A code containing an apostrophe is split in two: A01'D02 adds A01 to sortCodes
				// and D02 to nonSortCodes, while a plain A01 only adds to sortCodes, so the lists
				// can differ in length and any text after a second apostrophe is dropped.
				if (itemCode.IndexOf("'") > -1)
				{
					string[] items = itemCode.Split(new char[] { '\'' });
					sortCodes.Add(items[0]);
					nonSortCodes.Add(items[1]);
				}
				else
				{
					sortCodes.Add(itemCode);
				}
			}
		}
		/// <summary>
		/// 获取指定档案下的编码集合（含编码名称）
		/// </summary>
		/// <param name="cKey"></param>
		/// <param name="items">查询条件(参数可以为空)</param>
		/// <returns></returns>
		/// <remarks>
		/// <para>排序档案和非排序档案下的编码集合不同，排序档案编码集合不使用User,Key包含，使用ItemCode,SortCode唯一区别一个编码，而非排序档案使用User,Key包含唯一区别一个编码。</para>
		/// </remarks>
		public ArchiveItemCollection GetArchiveItems(string cKey, ArchiveItemCollection items)
		{
			// The owner organ is looked up before this method opens the transaction; its code is
			// what empty stored organ codes are translated into below.
			OrganAccess organAccess = new OrganAccess(this.GetLoginData(), this.Transaction);
			string ownerCode = organAccess.GetOwnerOrgan().OrganCode;
			//返回值
			ArchiveItemCollection archiveItems = new ArchiveItemCollection();

			// A non-null but empty filter can match nothing, so no query runs; a null filter means
			// no filtering at all.
			if ((items != null && items.Count == 0))
				return archiveItems;

			try
			{
				this.Transaction.Open();
				//构造SqlCommand
				ItemCommandManager cmdManager = new ItemCommandManager(this.Transaction);
				// The manager builds the WHERE clause from the filter passed in; its parameters
				// are then filled by name below.
				SqlCommand cmd = cmdManager.GetSelectCommand(items);
				cmd.Parameters["@cKey"].Value = cKey;
				if (items != null)
				{
					//最多支持50个查询条件，大于50条记录使用全档案数据，从效率考虑
					if (items.Count < 50)
					{
						// Parameter names are numbered from 1 here, so the first filter item fills
						// @cItemCode1 and @cOrganCode1; filters of 50 or more items skip this
						// binding entirely.
						int num = 0;
						foreach (ArchiveItem item in items)
						{
							num++;
							string organCode = item.OrganCode;
							//参数化查询不能带入null值，使用空字符串
							if (organCode == ownerCode)
							{
								//公共机构保存为""
								organCode = "";
							}
							// Each filter item fills one numbered pair of parameters, in the
							// collection's order.
							cmd.Parameters["@cItemCode" + num.ToString()].Value = item.ItemCode;
							cmd.Parameters["@cOrganCode" + num.ToString()].Value = organCode;
						}
					}
				}

				SqlDataReader reader = cmd.ExecuteReader();
				//取出返回值
				while (reader.Read())
				{
					ArchiveItem node = new ArchiveItem();
					node.ItemCode = reader["cItemCode"].ToString();
					node.ItemName = reader["cItemName"].ToString();
					node.SortCode = reader["cSortCode"].ToString();
					node.OrganCode = reader["cOrganCode"].ToString();
					// iSource is unboxed directly as short, so the column must hold a non-null
					// smallint value for this cast to succeed.
					node.Source = BGEnum.ToSourceEnum((short)reader["iSource"]);
					//处理部门编码
					if (node.OrganCode == "")
					{
						//档案引用的部门编码为空，表示为默认部门
						node.IsOwnerOrgan = true;
						// Rows stored with an empty organ code come back with the owner's code,
						// and IsOwnerOrgan records that, which SaveArchiveItems and
						// DeleteArchiveItems use to store the empty form again.
						node.OrganCode = ownerCode;
					}
					else
					{
						node.IsOwnerOrgan = false;
					}

					// Rows are checked against the filter again in memory, which is what narrows
					// the result when 50 or more filter items were not bound to the query; a row
					// passes if the filter contains its UniqueCode or its item code followed by an
					// apostrophe.
					if (items != null)//带有使用OR连接的条件
					{
						//处理带有SortCode的编码
						if (items.Contains(node.UniqueCode) || items.Contains(node.ItemCode + "'"))
							archiveItems.Add(node);
					}
					else
					{
						archiveItems.Add(node);
					}
				}
				reader.Close();
				return archiveItems;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取档案下所有编码(只有编码，没有名称)
		/// </summary>
		/// <param name="cKey"></param>
		/// <returns></returns>
		public string[] GetDownItemCodes(string cKey)
		{
			try
			{
				this.Transaction.Open();
				SqlCommand cmd = this.Transaction.NewCommand();
				// Only rows with iSource 0 or 1 are read, and distinct collapses a code stored for
				// several organs into one entry.
				cmd.CommandText = " select distinct cItemCode from BG_ArchiveData where cKey=@cKey" +
					" and ((iSource=1) or (iSource=0))";
				// A null key is sent as an empty string, since the parameter value cannot be null.
				cmd.Parameters.AddWithValue("@cKey", cKey ?? "");

				SqlDataReader reader = cmd.ExecuteReader();
				//存储编码
				ArrayList itemCodes = new ArrayList();
				while (reader.Read())
				{
					itemCodes.Add(reader["cItemCode"].ToString());
				}
				reader.Close();

				// Copied into a plain string array; with no rows the result is an empty array, not
				// null.
				string[] _itemCodes = new string[itemCodes.Count];
				itemCodes.CopyTo(_itemCodes, 0);

				return _itemCodes;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取档案列数据
		/// </summary>
		/// <param name="cKey"></param>
		/// <returns></returns>
		public ArchiveColumnData GetArchiveColumnData(string cKey)
		{
			try
			{
				this.Transaction.Open();
				// Loaded first to choose the row layout below, and to throw Archive.Deleted for a
				// missing key.
				Archive archive = this.GetArchive(cKey);

				// Rows are created from the archive's items first and general column values are
				// written into them by key afterwards, so the column set is built before any row
				// is added.
				ArchiveColumnData columnData = new ArchiveColumnData();
				//获取档案列对象
				ArchiveColumnCollection columns = this.GetArchiveColumns(cKey);
				//构建列数据表
				columnData.BuildTable(columns.GetColumnNames());
				//获取档案编码集合
				ArchiveItemCollection items = this.GetArchiveItems(cKey, null);
				// An archive with no items returns the empty table with its columns already built.
				if (items.Count == 0)
				{
					return columnData;
				}
				// Layout for a non-sort archive with a sort archive: 0 row key item'organ, 1 item
				// code, 2 item name, 3 sort code, 4 sort name, 5 organ code, 6 organ name. Other
				// archives fill only columns 0 to 2, with the item code as the key.
				if (!archive.IsSort && archive.HasSortArchive)
				{
					OrganAccess organAccess = new OrganAccess(this.GetLoginData(), this.Transaction);
					ArchiveItemCollection condition = new ArchiveItemCollection();
					// Only the sort codes the items actually use are fetched from the sort
					// archive, to supply the names in column 4.
					foreach (string code in items.UsedSortCodes)
					{
						ArchiveItem node = new ArchiveItem();
						node.ItemCode = code;
						condition.Add(node);
					}
                    ArchiveItemCollection cacheItems = this.GetArchiveItems(archive.SortKey, condition);
					OrganCollection organs = organAccess.GetOrgans();

					foreach (ArchiveItem item in items)
					{
						ColumnDataRow row = (ColumnDataRow)columnData.NewRow();
						// Example: item 0101 of organ D02 gets the key 0101'D02; an owner item
						// already carries the owner's code here because GetArchiveItems filled it
						// in.
						row[0] = item.ItemCode + "'" + item.OrganCode;
						row[1] = item.ItemCode;
						row[2] = item.ItemName;
						row[3] = item.SortCode;
						row[4] = cacheItems[item.SortCode].ItemName;
						row[5] = item.OrganCode;
						row[6] = organs[item.OrganCode].OrganName;
						row.IsOwnerOrgan = item.IsOwnerOrgan;
						columnData.Rows.Add(row);
					}
				}
				else
				{
					foreach (ArchiveItem item in items)
					{
						DataRow row = columnData.NewRow();

						row[0] = item.ItemCode;
						row[1] = item.ItemCode;
						row[2] = item.ItemName;
						columnData.Rows.Add(row);
					}
				}
				// General column values are stored in a separate table, one row per item, organ
				// and column, and are merged in only when the archive defines such columns.
				if (columns.ContainGeneralColumn())
				{
					OrganAccess organAccess = new OrganAccess(this.GetLoginData(), this.Transaction);
					Organ owner = organAccess.GetOwnerOrgan();
					// The row index is built after all rows have been added and before any
					// GetDataRow lookup below.
					columnData.BuildRowIndex();

					ColumnCommandManager cmdManager = new ColumnCommandManager(this.Transaction);
					//构建SqlCommand
					SqlCommand cmd = cmdManager.GetSelectColumnDataCommand();
					// The command reads every stored value of the archive, with no item filter.
					cmd.Parameters["@cKey"].Value = cKey;
					//构建DataAdapter
					SqlDataAdapter adapter = new SqlDataAdapter(cmd);
					//构建DataTable
					DataTable table = new DataTable();
					//填充数据
					adapter.Fill(table);
					// Stored values use an empty organ code for the owner, so it is replaced by
					// the owner's code first; otherwise the composite key built below would not
					// match the row keys built above.
					if (!archive.IsSort && archive.HasSortArchive)
					{
						foreach (DataRow row in table.Rows)
						{
							string organCode = row["cOrganCode"].ToString();
							if (organCode == "")
							{
								// Without an owner organ there is no code to substitute, so the
								// call fails with Organ.NoOwner.
								if (owner == null)
								{
									throw new AppException("Organ.NoOwner");
								}
								else
								{
									row["cOrganCode"] = owner.OrganCode;
								}
							}
						}

						foreach (DataRow row in table.Rows)
						{
							string strKey = row["cItemCode"].ToString() + "'" + row["cOrganCode"].ToString();
							DataRow GRow = columnData.GetDataRow(strKey);
							// The value goes into the table column named by cColumnName, in the
							// row whose key is item code, apostrophe, organ code.
							GRow[row["cColumnName"].ToString()] = row["cColumnValue"];
						}
					}
					else
					{
						foreach (DataRow row in table.Rows)
						{
							// Other archives key rows by item code alone, and the stored organ
							// code is ignored.
							string strKey = row["cItemCode"].ToString();
							DataRow GRow = columnData.GetDataRow(strKey);
							GRow[row["cColumnName"].ToString()] = row["cColumnValue"];
						}
					}
				}

				// All rows end up Unchanged, so when this table is passed to SaveArchiveColumnData
				// its rows take the update command rather than the insert one.
				columnData.AcceptChanges();
				return columnData;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 获取档案列数据
		/// </summary>
		/// <param name="cKey">档案Key</param>
		/// <param name="_items">数据限制条件</param>
		/// <param name="columnNames">列集合</param>
		/// <returns></returns>
		public ArchiveColumnData GetArchiveColumnData(string cKey, ArchiveItemCollection _items, ArrayList columnNames)
		{
			try
			{
				this.Transaction.Open();
				// Loaded first so that a missing archive throws before any column check.
				Archive archive = this.GetArchive(cKey);
				//档案列定义
				ArchiveColumnCollection archiveColumns = this.GetArchiveColumns(cKey);

				// Every requested column must still be defined for the archive; the first missing
				// one throws Archive.ColumnDeleted with its name.
				foreach (string column in columnNames)
				{
					ArchiveColumn acColumn = archiveColumns.GetColumnByName(column);
					if (acColumn == null)
					{
						throw new AppException("Archive.ColumnDeleted", column);
					}
				}

				//获取档案下编码
				ArchiveItemCollection items = this.GetArchiveItems(cKey, _items);
				// The filter decides which items become rows: null gives every item, an empty
				// collection gives none.
				ArchiveColumnData columnData = new ArchiveColumnData();
				// The table is built from items and columnNames, and the converters below write
				// value i into row i, relying on rows following the item order.
				columnData.BuildTable(items, columnNames);

				//存放一般数据的列编码
				ArrayList generatlCols = new ArrayList();
				// No items means no rows, so no column values are computed or loaded.
				if (items.Count == 0) return columnData;

				foreach (string cName in columnNames)
				{
					ArchiveColumn column = archiveColumns.GetColumnByName(cName);

					ColumnDataConverter columnConvertor = null;
					// Code, name, sort code, sort name, organ code and organ name columns are
					// derived from data already in memory; any other column type is a general
					// column whose stored values are loaded afterwards.
					switch (column.Type)
					{
						case BGEnum.ColumnType.Code:
							columnConvertor = new CodeColumnDataConverter(items);
							break;
						case BGEnum.ColumnType.Name:
							columnConvertor = new NameColumnDataConverter(items);
							break;
						case BGEnum.ColumnType.SortCode:
							columnConvertor = new SortCodeColumnDataConverter(items);
							break;
						case BGEnum.ColumnType.SortName:
							// Sort names come from the sort archive, fetched only for the sort
							// codes the items use.
							ArchiveItemCollection condition = new ArchiveItemCollection();
							foreach (string usedSortCode in items.UsedSortCodes)
							{
								condition.Add(new ArchiveItem(usedSortCode));
							}
							ArchiveItemCollection all = this.GetArchiveItems(archive.SortKey, condition);
							columnConvertor = new SortNameColumnDataConverter(all, items);
							break;
						case BGEnum.ColumnType.OrganCode:
							columnConvertor = new OrganCodeColumnDataConverter(items);
							break;
						case BGEnum.ColumnType.OrganName:
							// Organ names come from the full organ list.
							OrganAccess organAccess = new OrganAccess(this.GetLoginData(), this.Transaction);
							OrganCollection organs = organAccess.GetOrgans();
							columnConvertor = new OrganNameColumnDataConverter(organs, items);
							break;
						default:
							//记入需要一次加载数据集中
							generatlCols.Add(column.ColumnCode);
							break;
					}
					if (columnConvertor != null)
					{
						string[] values = columnConvertor.GetColumnValues();
                        // Each converter returns one value per item, written by row position into
                        // the column named after the archive column.
                        for (int i = 0; i < values.Length; i++)
						{
							columnData.Rows[i][column.ColumnName] = values[i];
						}
					}
				}
				//如果有一般列则加入数据
				if (generatlCols.Count > 0)
				{
					// One query fills every general column at once instead of one query per
					// column.
					this.LoadGeneralColumnData(archive, archiveColumns, generatlCols, items, columnData);
				}
				// Rows end Unchanged, as in the other overload's result.
				columnData.AcceptChanges();
				return columnData;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 加载一般列数据
		/// </summary>
		/// <param name="archive"></param>
		/// <param name="columns"></param>
		/// <param name="generalColumnCodes"></param>
		/// <param name="items"></param>
		/// <param name="columnData"></param>
		private void LoadGeneralColumnData(Archive archive, ArchiveColumnCollection columns, ArrayList generalColumnCodes, ArchiveItemCollection items, ArchiveColumnData columnData)
		{
			// The key is taken from the archive object rather than passed separately.
			string cKey = archive.Key;
			ColumnCommandManager cmdManager = new ColumnCommandManager(this.Transaction);
			// The command is built for these items and general columns; its item parameters are
			// numbered from 0, unlike the 1-based numbering in GetArchiveItems.
			SqlCommand cmd = cmdManager.GetSelectColumnDataCommand(items, generalColumnCodes);
			cmd.Parameters["@cKey"].Value = cKey;
            int i = 0;
			for (; i < items.Count; i++)
			{
				// Each item fills one pair, @cItemCodeN and @cOrganCodeN, in collection order.
				cmd.Parameters["@cItemCode" + i.ToString()].Value = items[i].ItemCode;
                string organCode = items[i].OrganCode;
				//公共机构传递为""
				if (items[i].IsOwnerOrgan)
				{
					organCode = "";
				}
				// Owner items are sent with an empty organ code, matching their stored form.
				cmd.Parameters["@cOrganCode" + i.ToString()].Value = organCode;
			}
		
			// Rows of a non-sort archive with a sort archive are keyed by item code and organ
			// code, so stored empty organ codes are mapped back to the owner first; other archives
			// are keyed by item code alone.
			if (!archive.IsSort && archive.HasSortArchive)
			{
				//有部门档案
				OrganAccess organAccess = new OrganAccess(this.GetLoginData(), this.Transaction);
				Organ owner = organAccess.GetOwnerOrgan();
				SqlDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					string itemCode = reader["cItemCode"].ToString();
					string organCode = reader["cOrganCode"].ToString();
					// Example: stored item 0101 with an empty organ code under owner 01 fills the
					// row with key 0101'01.
					if (organCode == "") organCode = owner.OrganCode;
					string colCode = reader["cColumnCode"].ToString();
					string colValue = reader["cColumnValue"].ToString();
					// The stored column code is mapped to the column's name, which is what the
					// table columns are named after.
					string colName = columns[colCode].ColumnName;
					DataRow row = columnData.GetDataRow(itemCode + "'" + organCode);
					row[colName] = colValue;
				}
				reader.Close();
			}
			else
			{
				SqlDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					string itemCode = reader["cItemCode"].ToString();
					string organCode = reader["cOrganCode"].ToString();
					string colCode = reader["cColumnCode"].ToString();
					string colValue = reader["cColumnValue"].ToString();
					string colName = columns[colCode].ColumnName;
					// The organ code read above plays no part in this layout.
					DataRow row = columnData.GetDataRow(itemCode);
					row[colName] = colValue;
				}
				reader.Close();
			}
		}
		/// <summary>
		/// 是否有档案编码
		/// </summary>
		/// <param name="Key"></param>
		/// <returns></returns>
		public bool ContainItems(string cKey)
		{
			try
			{
				this.Transaction.Open();
				SqlCommand cmd = this.Transaction.NewCommand();
				// top 1 keeps the check to a single row; the result only says whether any item
				// exists.
				cmd.CommandText = "select top 1 cItemCode from BG_ArchiveData where cKey=@cKey";
				cmd.Parameters.AddWithValue("@cKey", cKey ?? "");

				SqlDataReader reader = cmd.ExecuteReader();
				if (reader.Read())
				{
					reader.Close();
					return true;
				}
				reader.Close();
				return false;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 获取指定分类编码下引用的档案Key集合
		/// </summary>
		/// <param name="sortKey"></param>
		/// <returns></returns>
		public ArrayList GetArchiveBySortKey(string sortKey)
		{
			ArrayList keys = new ArrayList();
			try
			{
				this.Transaction.Open();
				SqlCommand cmd = this.Transaction.NewCommand();
				// Lists archives that name sortKey as their sort archive; an empty list means none
				// does.
				cmd.CommandText = "select cKey from BG_Archive where cSortKey=@cSortKey";
				cmd.Parameters.AddWithValue("@cSortKey", sortKey ?? "");

				SqlDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					keys.Add(reader["cKey"].ToString());
				}
				reader.Close();
				return keys;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 获取档案保留关键字
		/// </summary>
		/// <returns></returns>
		public ArrayList GetReservedKeys()
		{
			// A new list is built on each call, so a caller may change it without affecting
			// others.
			ArrayList reservedKeys = new ArrayList();

			reservedKeys.Add("Genre");
			reservedKeys.Add("Hypothesis");
			reservedKeys.Add("Item");
			reservedKeys.Add("ItemType");
			reservedKeys.Add("Organ");

			return reservedKeys;
		}
		
		/// <summary>
		/// 保存档案(不保存档案编码及列数据)
		/// </summary>
		/// <param name="archive"></param>
		public void SaveArchive(Archive archive)
		{
			this.Transaction.Open();
			// Header and column rows are written in one serializable transaction, so they change
			// together or not at all.
			this.Transaction.Begin(System.Data.IsolationLevel.Serializable);
			try
			{
				HeadCommandManager headCommandManager = new HeadCommandManager(this.Transaction);
				ColumnCommandManager columnCommandManager = new ColumnCommandManager(this.Transaction);

				// A non-empty TimeStamp marks an archive read from the database, whose header is
				// updated; an empty one marks a new archive, which is inserted.
				if (archive.TimeStamp != "")
				{
					headCommandManager.UpdateCommand.Parameters["@cKey"].Value = archive.Key;
					headCommandManager.UpdateCommand.Parameters["@cName"].Value = archive.Name;
					headCommandManager.UpdateCommand.Parameters["@cSortKey"].Value = archive.SortKey;
					headCommandManager.UpdateCommand.Parameters["@iSource"].Value = Convert.ToInt16(archive.Source);
					int result = headCommandManager.UpdateCommand.ExecuteNonQuery();
					// No row updated means the archive was removed in the meantime; the exception
					// rolls everything back.
					if (result == 0)
					{
						throw new AppException("档案(" + archive.Name + ")已经被删除!");
					}
				}
				else
				{
					headCommandManager.InsertCommnad.Parameters["@cKey"].Value = archive.Key;
					headCommandManager.InsertCommnad.Parameters["@cName"].Value = archive.Name;
					headCommandManager.InsertCommnad.Parameters["@cSortKey"].Value = archive.SortKey;
					headCommandManager.InsertCommnad.Parameters["@iSource"].Value = Convert.ToInt16(archive.Source);
					headCommandManager.InsertCommnad.ExecuteNonQuery();
				}
                // Column definitions are replaced from archive.Columns; item codes and column
                // values are left as they are.
                this.SaveArchiveColumns(archive, columnCommandManager); 

				this.Transaction.Commit();
			}
			catch (Exception ex)
			{
				// Any failure, including the deleted-archive check, undoes both header and column
				// changes before the exception is rethrown.
				this.Transaction.RollBack();
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		#endregion
        /// <summary>
        /// 保存档案
        /// </summary>
        /// <param name="archive">档案对象</param>
        /// <param name="objNewColumns">新增的列项</param>
        public void SaveArchive(Archive archive, ArchiveColumnCollection objNewColumns)
        {
            this.Transaction.Open();
            // Unlike the one-argument overload this always updates the header, so the archive must
            // already exist.
            this.Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                HeadCommandManager headCommandManager = new HeadCommandManager(this.Transaction);
                headCommandManager.UpdateCommand.Parameters["@cKey"].Value = archive.Key;
                headCommandManager.UpdateCommand.Parameters["@cName"].Value = archive.Name;
                headCommandManager.UpdateCommand.Parameters["@cSortKey"].Value = archive.SortKey;
                headCommandManager.UpdateCommand.Parameters["@iSource"].Value = Convert.ToInt16(archive.Source);
                int result = headCommandManager.UpdateCommand.ExecuteNonQuery();
                if (result == 0)
                {
                    throw new AppException("档案(" + archive.Name + ")已经被删除!");
                }
                ColumnCommandManager columnCommandManager = new ColumnCommandManager(this.Transaction);
                // Only the new columns are inserted; existing definitions are kept.
                this.SaveArchiveColumns(archive, columnCommandManager, objNewColumns);

                //添加新增的档案列数据
                System.Data.SqlClient.SqlCommand cmd = null;

                cmd = columnCommandManager.InsertColumnDataCmd;
                // Existing items are read inside the same transaction; each one gets a value row
                // per new column.
                ArchiveItemCollection items = this.GetArchiveItems(archive.Key);
                // The owner organ decides which items are stored with an empty organ code.
                Organ ownerOrgan = new OrganAccess(this.GetLoginData(), this.Transaction).GetOwnerOrgan();

                // Example: three items and two new columns produce six inserted value rows.
                foreach (ArchiveColumn column in objNewColumns)
                {
                    foreach (ArchiveItem item in items)
                    {
                        cmd.Parameters["@cKey"].Value = archive.Key;
                        cmd.Parameters["@cItemCode"].Value = item.ItemCode;

                        //处理档案类型
                        string organCode = "";
                        // Only a non-sort archive with a sort archive stores an organ code, and
                        // even there the owner's items keep the empty one; every other archive
                        // stores an empty organ code.
                        if (!archive.IsSort && archive.HasSortArchive)
                        {
                            //有部门档案
                            if (item.OrganCode != ownerOrgan.OrganCode)
                            {
                                organCode = item.OrganCode;
                            }
                        }

                        cmd.Parameters["@cOrganCode"].Value = organCode;
                        cmd.Parameters["@cColumnCode"].Value = column.ColumnCode;

                        // Defaults: empty text for Str, Date and any other type, and 0 for Int,
                        // Mon, Qty and Bool.
                        switch (column.DataType)
                        {
                            case BGEnum.ColumnDataType.Str:
                                cmd.Parameters["@cColumnValue"].Value = "";
                                break;
                            case BGEnum.ColumnDataType.Int:
                                cmd.Parameters["@cColumnValue"].Value = "0";
                                break;
                            case BGEnum.ColumnDataType.Mon:
                                cmd.Parameters["@cColumnValue"].Value = "0";
                                break;
                            case BGEnum.ColumnDataType.Qty:
                                cmd.Parameters["@cColumnValue"].Value = "0";
                                break;
                            case BGEnum.ColumnDataType.Date:
                                cmd.Parameters["@cColumnValue"].Value = "";
                                break;
                            case BGEnum.ColumnDataType.Bool:
                                cmd.Parameters["@cColumnValue"].Value = "0";
                                break;
                            default:
                                cmd.Parameters["@cColumnValue"].Value = "";
                                break;
                        }
                        // The same insert command is reused, with every parameter overwritten
                        // before each execution.
                        cmd.ExecuteNonQuery();
                    }
                }
                //提交事务
                this.Transaction.Commit();
            }
            catch (Exception ex)
            {
                this.Transaction.RollBack();
                //抛出异常
                throw ex;
            }
            finally
            {
                //关闭事务
                this.Transaction.Close();
            }

        }

        #region "档案列"
        /// <summary>
		/// 保存档案列
		/// </summary>
		/// <param name="archive"></param>
		/// <param name="objNewColumns"></param>
		private void SaveArchiveColumns(Archive archive, ColumnCommandManager columnCommand, ArchiveColumnCollection objNewColumns)//objNewColumns表示要新插入的列
		{
			System.Data.SqlClient.SqlCommand cmd;
			// Inserts one definition row per given column; nothing is deleted first.
			foreach (ArchiveColumn column in objNewColumns)
			{
				// The same insert command is fetched and its parameters overwritten on every pass.
				cmd = columnCommand.InsertCommnad;

				cmd.Parameters["@cKey"].Value = archive.Key;
				cmd.Parameters["@cColumnCode"].Value = column.ColumnCode;
				cmd.Parameters["@cColumnName"].Value = column.ColumnName;
				cmd.Parameters["@iDataType"].Value = column.DataType;
				cmd.Parameters["@iDataLength"].Value = column.DataLength;
				cmd.Parameters["@Precision"].Value = column.Precision;
				cmd.Parameters["@cColumnType"].Value = column.Type.ToString();
				cmd.Parameters["@iOrder"].Value = column.Order;

				cmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// 更新档案列信息
		/// </summary>
		/// <param name="archive"></param>
		private void SaveArchiveColumns(Archive archive, ColumnCommandManager columnCommand)
		{
			// For an existing archive the definitions are deleted and inserted again from
			// archive.Columns, replacing the whole column set; a new archive only inserts.
			if (archive.TimeStamp != "")
			{
				//档案更新时先删除相关的档案列记录
				SqlCommand cmd;
				cmd = this.Transaction.NewCommand();
				cmd.CommandType = CommandType.Text;
				// Runs inside the caller's transaction, so the delete and the inserts commit or
				// roll back together.
				cmd.CommandText = "delete from BG_ArchiveColumn where cKey=@cKey";
				cmd.Parameters.AddWithValue("@cKey", archive.Key ?? "");
				cmd.ExecuteNonQuery();
			}
			// An archive with no columns ends up with no definition rows.
			foreach (ArchiveColumn column in archive.Columns)
			{
				SqlCommand cmd = columnCommand.InsertCommnad;
				cmd.Parameters["@cKey"].Value = archive.Key;
				cmd.Parameters["@cColumnCode"].Value = column.ColumnCode;
				cmd.Parameters["@cColumnName"].Value = column.ColumnName;
				cmd.Parameters["@iDataType"].Value = column.DataType;
				cmd.Parameters["@iDataLength"].Value = column.DataLength;
				cmd.Parameters["@Precision"].Value = column.Precision;
				cmd.Parameters["@cColumnType"].Value = column.Type.ToString();
				cmd.Parameters["@iOrder"].Value = column.Order;

				cmd.ExecuteNonQuery();
			}
		}
		#endregion
		#region "档案编码"
		/// <summary>
		/// 批量保存档案编码
		/// </summary>
		/// <param name="Key"></param>
		/// <param name="items"></param>
		public void SaveArchiveItems(string cKey, ArchiveItemCollection items)
		{
			//用于保存编码重复时的提示
			string itemCode = "";

			try
			{
				this.Transaction.Open();

				// Begin is called without an isolation level here, unlike SaveArchive and
				// DeleteArchive.
				this.Transaction.Begin();
				ItemCommandManager cmdManager = new ItemCommandManager(this.Transaction);
				foreach (ArchiveItem item in items)
				{
					SqlCommand cmd = null;

					// An empty TimeStamp means the item is new and is inserted; otherwise the
					// stored item is updated.
					if (item.TimeStamp == "")
					{
						cmd = cmdManager.InsertCommnad;
						cmd.Parameters["@iSource"].Value = Convert.ToInt16(item.Source);
					}
					else
					{
						cmd = cmdManager.UpdateCommand;
						cmd.Parameters["@iSource"].Value = Convert.ToInt16(item.Source);
					}
					// Owner items are stored with an empty organ code; this changes OrganCode on
					// the caller's item object itself.
					if (item.IsOwnerOrgan)
					{
						item.OrganCode = "";
					}
					// Remembered so that a duplicate-key error can name the item being written
					// when it occurred.
					itemCode = item.ItemCode;

					cmd.Parameters["@cKey"].Value = cKey;
					cmd.Parameters["@cItemCode"].Value = item.ItemCode;
					cmd.Parameters["@cItemName"].Value = item.ItemName;
					cmd.Parameters["@cSortCode"].Value = item.SortCode;
					cmd.Parameters["@cOrganCode"].Value = item.OrganCode;
					int result = cmd.ExecuteNonQuery();

					// An update touching no row means the item was deleted; the exception rolls
					// back every item saved so far.
					if ((item.TimeStamp != "") && (result == 0))
					{
						throw new AppException("编码(" + item.ItemCode + ")已经删除,不能更新！", 0);
					}
				}
				this.Transaction.Commit();
			}
			catch (Exception ex)
			{
				this.Transaction.RollBack();
				// Constraint errors are recognised by the constraint name in the message: a
				// primary key violation becomes a duplicate-code message for the last code
				// attempted, a foreign key violation a missing-archive message, and anything else
				// is rethrown as is.
				if (ex.Message.IndexOf("PK_BG_ARCHIVEDATA") != -1)
				{

					throw new AppException("编码(" + itemCode + ")重复！", 0);
				}
				if (ex.Message.IndexOf("FK_BG_ARCHI_REFERENCE_BG_ARCHI_1") != -1)
				{
					throw new AppException("该档案已经不存在！", 0);
				}
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 保存档案列数据
		/// </summary>
		/// <param name="archive"></param>
		/// <param name="columnData"></param>
		public void SaveArchiveColumnData(Archive archive, ArchiveColumnData columnData)
		{
			try
			{
				this.Transaction.Open();
				this.Transaction.Begin();
				ColumnCommandManager cmdManager = new ColumnCommandManager(this.Transaction);
				foreach (ColumnDataRow row in columnData.Rows)
				{
					SqlCommand cmd = null;
					// Rows added to the table are inserted; every other row state goes through the
					// update command.
					if (row.RowState == DataRowState.Added)
					{
						cmd = cmdManager.InsertColumnDataCmd;
					}
					else
					{
						cmd = cmdManager.UpdateColumnDataCmd;
					}
					// Column 1 carries the organ code and is written only for rows not flagged
					// IsOwnerOrgan; owner rows use the empty stored form.
					string organCode = "";
					if (!row.IsOwnerOrgan)
					{
						organCode = row[1].ToString();
					}
					// Columns 0 and 1 hold the item and organ codes, so each column from index 2
					// on becomes one stored value; a table with two value columns writes two rows
					// per item.
					for (int i = 2; i < columnData.Columns.Count; i++)
					{
						cmd.Parameters["@cKey"].Value = archive.Key;
						cmd.Parameters["@cItemCode"].Value = row[0];
						cmd.Parameters["@cOrganCode"].Value = organCode;
						// The table column's name is matched to an archive column by name to get
						// the code that is stored.
						string columnCode = archive.Columns.GetColumnByName(columnData.Columns[i].ToString()).ColumnCode;
						cmd.Parameters["@cColumnCode"].Value = columnCode;
						cmd.Parameters["@cColumnValue"].Value = row[i].ToString();

						cmd.ExecuteNonQuery();
					}
				}
				this.Transaction.Commit();
			}
			catch (Exception ex)
			{
				this.Transaction.RollBack();
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		#endregion		

		#region "删除"
		/// <summary>
		/// 删除档案编码
		/// </summary>
		/// <param name="cKey"></param>
		/// <param name="items"></param>
		public void DeleteArchiveItems(string cKey, ArchiveItemCollection items)
		{
			try
			{
				this.Transaction.Open();
				this.Transaction.Begin(System.Data.IsolationLevel.Serializable);
				ItemCommandManager cmdManager = new ItemCommandManager(this.Transaction);
				// One delete command is reused for every item; owner items are matched with an
				// empty organ code.
				SqlCommand cmd = cmdManager.DeleteCommand;
				foreach (ArchiveItem item in items)
				{
					cmd.Parameters["@cKey"].Value = cKey;
					cmd.Parameters["@cItemCode"].Value = item.ItemCode;
					string organCode = "";
					if (!item.IsOwnerOrgan)
					{
						organCode = item.OrganCode;
					}
					cmd.Parameters["@cOrganCode"].Value = organCode;
					cmd.ExecuteNonQuery();
				}
				this.Transaction.Commit();
			}
			catch (Exception ex)
			{
				this.Transaction.RollBack();
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 删除档案
		/// </summary>
		/// <param name="cKey"></param>
		public void DeleteArchive(string cKey)
		{
			this.Transaction.Open();
			this.Transaction.Begin(System.Data.IsolationLevel.Serializable);

			try
			{
				//档案列
				ColumnCommandManager columnCommandManager = new ColumnCommandManager(this.Transaction);
				// Column definitions are removed before the header row, both inside one
				// serializable transaction.
				columnCommandManager.DeleteCommand.Parameters["@cKey"].Value = cKey;
				columnCommandManager.DeleteCommand.ExecuteNonQuery();

				//档案			
				HeadCommandManager headCommandManager = new HeadCommandManager(this.Transaction);
				headCommandManager.DeleteCommand.Parameters["@cKey"].Value = cKey;
				headCommandManager.DeleteCommand.ExecuteNonQuery();

				this.Transaction.Commit();
			}
			catch (Exception ex)
			{
				this.Transaction.RollBack();
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		#endregion

		#region "查询"
		/// <summary>
		/// 获取编码名称一体数据
		/// </summary>
		/// <param name="Key"></param>
		/// <param name="text"></param>
		/// <returns></returns>
		public CodeName GetCodeName(string cKey, string text)
		{
			CodeName codeName = new CodeName();

			// The archive and owner organ are loaded before this method opens the transaction;
			// each of those calls opens and closes it itself.
			Archive archive = this.GetArchive(cKey);
			OrganAccess organAccess = new OrganAccess(this.GetLoginData(), this.Transaction);
			Organ ownerOrgan = organAccess.GetOwnerOrgan();

			this.Transaction.Open();
			try
			{
				SqlCommand cmd = this.Transaction.NewCommand();
				// The text is compared with both code and name, so either one finds the item.
				cmd.CommandText = " select * from BG_ArchiveData "
					+ " where (cItemCode =@CodeName or cItemName = @CodeName) ";

				//有排序档案
				if (archive.HasSortArchive)
				{
					// With a sort archive, rows of that archive match too, so the text can also
					// name a sort code.
					cmd.CommandText += " and (cKey=@cKey or cKey=@cSortKey)";
					cmd.Parameters.AddWithValue("@cSortKey", archive.SortKey ?? "");
				}
				else
				{
					cmd.CommandText += " and cKey=@cKey";
				}
				cmd.Parameters.AddWithValue("@cKey", cKey ?? "");
				//设置参数
				cmd.Parameters.Add("@CodeName", SqlDbType.NVarChar);
				cmd.Parameters["@CodeName"].Value = text;

				SqlDataReader reader = cmd.ExecuteReader();
				// Every matching row overwrites the result, so with several matches the last row
				// read wins; with no match the empty CodeName is returned.
				while (reader.Read())
				{
					if (archive.HasSortArchive)
					{
						string organCode;
						// An empty stored organ code stands for the owner organ.
						if (reader["cOrganCode"].ToString() == "")
						{
							organCode = ownerOrgan.OrganCode;
						}
						else
						{
							organCode = reader["cOrganCode"].ToString();
						}
						string sortCode = reader["cSortCode"].ToString();
						if (sortCode != "")
						{
							// Example: sort code A1, item 0101 and owner organ D01 give
							// A1'0101'D01; rows without a sort code, such as those of the sort
							// archive, keep their plain code.
							codeName.Code = sortCode + "'" + reader["cItemCode"].ToString() + "'" + organCode;
						}
						else
						{
							codeName.Code = reader["cItemCode"].ToString();
						}
						codeName.Name = reader["cItemName"].ToString();
					}
					else
					{
						codeName.Code = reader["cItemCode"].ToString();
						codeName.Name = reader["cItemName"].ToString();
					}
				}
				reader.Close();

				return codeName;

			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取指定编码的所有上级分类编码
		/// </summary>
		/// <param name="cKey">分类档案</param>
		/// <param name="sortItems">档案分类编码集合</param>
		/// <returns></returns>
		private ArchiveItemCollection GetUpSortItems(string cKey, ArchiveItemCollection sortItems)
		{
			ArchiveItemCollection items = new ArchiveItemCollection();
			// The empty check comes first, because with no items the loop appends nothing and the
			// trim below would cut into the fixed text.
			if (sortItems.Count == 0) return items;
			try
			{
				this.Transaction.Open();
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = "select cItemCode,cItemName from BG_ArchiveData where cKey=@cKey and (";
				cmd.Parameters.AddWithValue("@cKey", cKey ?? "");
				int num = 0;
				foreach (ArchiveItem item in sortItems)
				{
					// charindex(cItemCode, given)=1 holds when the stored code is a prefix of the
					// given code, so each given code matches itself and every ancestor; for 010203
					// the rows 01, 0102 and 010203 match if stored.
					cmd.CommandText += " charindex(cItemCode,@cItemCode" + num.ToString() + ")=1";
					cmd.CommandText += "or";
					cmd.Parameters.AddWithValue("@cItemCode" + num.ToString(), item.ItemCode ?? "");
					num++;
				}
				// Drops the trailing or left by the last loop pass.
				cmd.CommandText = cmd.CommandText.Remove(cmd.CommandText.Length - 2, 2);
				// Ordering by code puts each ancestor before its descendants, since a prefix sorts
				// first.
				cmd.CommandText += ") order by cItemCode";
				SqlDataReader reader = cmd.ExecuteReader();

				while (reader.Read())
				{
					ArchiveItem item = new ArchiveItem();
					item.ItemCode = reader["cItemCode"].ToString();
					item.ItemName = reader["cItemName"].ToString();
					items.Add(item);
				}
				reader.Close();
				return items;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 获取符合条件的编码
		/// </summary>
		/// <param name="cKey"></param>
		/// <param name="condition"></param>
		/// <returns></returns>
		public ArrayList GetMatchedItems(string cKey, QueryCondition condition)
		{
			try
			{
				this.Transaction.Open();
				//构造搜索语句
				ItemCommandManager cmdManager = new ItemCommandManager(this.Transaction);
				// The manager builds the WHERE clause for this key and condition.
				SqlCommand cmd = cmdManager.GetSelectCommand(cKey, condition);
				ArchiveItemCollection items = new ArchiveItemCollection();
				SqlDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					ArchiveItem item = new ArchiveItem();
					item.ItemCode = reader["cItemCode"].ToString();
					item.ItemName = reader["cItemName"].ToString();
					item.SortCode = reader["cSortCode"].ToString();
					item.OrganCode = reader["cOrganCode"].ToString();

					items.Add(item);
				}
				reader.Close();
				ArrayList ar = new ArrayList();
				//返回结果
				if (items.Count == 0)
				{
					// No match returns an empty list without further queries.
					return ar;
				}
                //获取档案下编码
				items = this.GetArchiveItems(cKey, items);
				// The matched items are reloaded through GetArchiveItems, which maps empty organ
				// codes to the owner and applies its own filter; for sort archives they are then
				// widened to themselves plus all ancestor codes.
				Archive archive = this.GetArchive(cKey);
                //如果是分类档案
				if (archive.IsSort)
				{
                    //获取所有上级编码
					items = this.GetUpSortItems(cKey, items);
				}
				// The list holds ArchiveItem objects; after widening, sort archive items carry
				// only code and name.
				foreach (ArchiveItem item in items)
				{
					ar.Add(item);
				}
				return ar;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		#endregion
		#region "方法"
		/// <summary>
		/// 检查要删除的档案是否正被档案引用
		/// </summary>
		/// <param name="cName"></param>
		/// <returns></returns>
		public bool IsArchiveUsed(string cKey, string cName)
		{
			try
			{
				this.Transaction.Open();
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandType = CommandType.Text;
				// Looks for any archive that uses cKey as its sort archive; only the first one
				// found is named in the message.
				cmd.CommandText = "select top 1 cKey,cName from BG_Archive where cSortKey=@cSortKey";
				cmd.Parameters.AddWithValue("@cSortKey", cKey ?? "");

				SqlDataReader reader = cmd.ExecuteReader();
				if (reader.Read())
				{
					string name = reader["cName"].ToString();
					reader.Close();
					// The message is left in ShareString for GetErrorMessage to return.
					this.ShareString = "当前档案已被档案(" + name + ")作为所属分类引用！";
					return true;
				}
				reader.Close();
				return false;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 获取错误提示字符串
		/// </summary>
		/// <returns></returns>
		public string GetErrorMessage()
		{
			// Returns the message of the last check that returned true; checks returning false do
			// not clear it.
			return this.ShareString;
		}
		/// <summary>
		/// 检查被档案引用为排序编码
		/// </summary>
		/// <param name="cKey"></param>
		/// <param name="itemCodes"></param>
		/// <returns></returns>
		public string IsUsedAsSortCode(string cKey, ArrayList itemCodes)
		{
			// This method does not open the transaction itself; IsArchiveItemsUsed calls it while
			// the transaction is open.
			SqlCommand cmd = this.Transaction.NewCommand();
			string inSql = "in (";
			int num = 0;
			// Each code gets its own parameter, @cSortCode0, @cSortCode1 and so on, listed in the
			// IN clause.
			foreach (string itemCode in itemCodes)
			{
				inSql += "@cSortCode" + num.ToString() + ",";
				cmd.Parameters.AddWithValue("@cSortCode" + num.ToString(), itemCode ?? "");
				num++;
			}
			// Replaces the trailing comma with the closing parenthesis; for codes 01 and 02 the
			// clause reads in (@cSortCode0,@cSortCode1).
			inSql = inSql.Remove(inSql.Length - 1, 1) + ")";

			string msg = "";

			// Finds items of archives that use cKey as their sort archive and refer to any of the
			// codes as their sort code; distinct leaves one row per archive and code.
			cmd.CommandText = "select distinct cKey, cSortCode from BG_ArchiveData where cSortCode "
				+ inSql +
				" and cKey in (select cKey from BG_Archive where cSortkey=@cKey)";
			cmd.Parameters.AddWithValue("@cKey", cKey ?? "");

			SqlDataAdapter adapter = new SqlDataAdapter(cmd);
			DataTable table = new DataTable();
			adapter.Fill(table);

			// An empty string means no code is in use.
			if (table.Rows.Count == 0)
			{
				return msg;
			}

			// All archives are loaded only to turn keys into names for the message.
			ArchiveCollection archives = this.GetArchives();
			foreach (DataRow row in table.Rows)
			{
				// One line per archive and code pair, each ending in a newline.
				msg += "编码(" + row["cSortCode"].ToString() + ")被档案(" +
					archives[row["cKey"].ToString()].Name + ")引用为分类编码！\n";
			}
			return msg;
		}
		/// <summary>
		/// 检查删除档案编码的合法性并返回错误信息
		/// </summary>
		/// <returns></returns>
		public bool IsArchiveItemsUsed(string cKey, ArrayList itemCodes)
		{
			try
			{
				this.Transaction.Open();
				// Throws Archive.Deleted for an unknown key.
				Archive archive = this.GetArchive(cKey);

				//1.被分类档案引用且具有下级分类，不能删除
				if (archive.IsSort)
				{
					// Any requested code that is not a leaf still has child codes; the first such
					// code stops the check.
					ArchiveItemCollection items = this.GetEndArchiveItems(cKey);
					foreach (string itemCode in itemCodes)
					{
						//说明当前选择的编码下有下级分类
						if (!items.Contains(itemCode))
						{
							// Example: with leaves 0101, 0102 and 02, deleting 01 fails here
							// because 01 has children.
							this.ShareString = "(" + itemCode + ")有下级,不能删除！";
							return true;
						}
					}
					//2.被其他档案引用且档案分类编码
					string msg = this.IsUsedAsSortCode(cKey, itemCodes);
					// Leaf codes are then checked against other archives' sort codes; an empty
					// message means none of them is referenced.
					if (msg == "")
						return false;
					else
					{
						this.ShareString = msg;
						return true;
					}
				}
				// Archives that are not sort archives are never reported as in use here.
				return false;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		#endregion

		#region "独立方法"
		/// <summary>
		/// 获取档案对象
		/// </summary>
		/// <param name="cKey"></param>
		/// <returns></returns>
		public Archive GetArchive(string cKey)
		{
			try
			{
				this.Transaction.Open();
				HeadCommandManager headManager = new HeadCommandManager(this.Transaction);
				// The same select is used by ContainArchive; here a missing row throws instead of
				// returning false.
				headManager.SelectCommand.Parameters["@cKey"].Value = cKey;

				SqlDataReader reader = headManager.SelectCommand.ExecuteReader();
				Archive obj = null;
				// Each row read replaces obj, so the last row read wins.
				while (reader.Read())
				{
					//创建档案
					obj = new Archive();
					obj.Key = Convert.ToString(reader["cKey"]);
					obj.Name = Convert.ToString(reader["cName"]);
					obj.SortKey = Convert.ToString(reader["cSortKey"]);
					obj.Source = BGEnum.ToSourceEnum((short)reader["iSource"]);
					obj.TimeStamp = Convert.ToString(reader["cTimeStamp"]);

				}
				reader.Close();

				// A missing archive throws Archive.Deleted with the key, so callers get an
				// exception rather than null.
				if (obj == null)
				{
					throw new AppException("Archive.Deleted", cKey);
				}

                //处理编码规则

                CodeRuleAccess ruleAccess = new CodeRuleAccess(this.GetLoginData(), this.Transaction);
                // All code rules are loaded and the one keyed by the archive key, if any, is
                // attached; archives without a rule keep CodingRule unset.
                CodeRuleCollection rules = ruleAccess.GetCodeRules();
                if (rules.Contains(obj.Key))
                    obj.CodingRule = rules[obj.Key].Rule;

				return obj;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 获取档案列集合
		/// </summary>
		/// <returns></returns>
		public ArchiveColumnCollection GetArchiveColumns(string cKey)
		{
			try
			{
				this.Transaction.Open();
				ColumnCommandManager columnManager = new ColumnCommandManager(this.Transaction);
				SqlCommand cmd = columnManager.GetSelectCommand();
				// Returns an empty collection for an archive with no column definitions.
				cmd.Parameters["@cKey"].Value = cKey;
				SqlDataReader reader = cmd.ExecuteReader();
				ArchiveColumnCollection columns = new ArchiveColumnCollection();
				while (reader.Read())
				{
					ArchiveColumn column = new ArchiveColumn();

					column.ColumnCode = reader["cColumnCode"].ToString();
					column.ColumnName = reader["cColumnName"].ToString();
					column.Type = BGEnum.ToColumnType(reader["cColumnType"].ToString());
					// The smallint columns arrive boxed as short, which must be unboxed as short
					// before widening to int; a direct int cast would throw InvalidCastException.
					column.DataType = BGEnum.ToColumnDataType((int)(short)reader["iDataType"]);
					column.DataLength = (int)(short)reader["iDataLength"];
					column.Precision = (int)(short)reader["iPrecision"];
					column.Order = (int)(short)reader["iOrder"];

					columns.Add(column);
				}
				reader.Close();

				return columns;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		/// <summary>
		/// 档案是否存在
		/// </summary>
		/// <param name="cKey"></param>

		/// <returns></returns>
		public bool ContainArchive(string cKey)
		{
			try
			{
				this.Transaction.Open();
				// True as soon as one header row exists; unlike GetArchive this never throws for a
				// missing key.
				HeadCommandManager headManager = new HeadCommandManager(this.Transaction);
				headManager.SelectCommand.Parameters["@cKey"].Value = cKey;
				SqlDataReader reader = headManager.SelectCommand.ExecuteReader();
				if (reader.Read())
				{
					reader.Close();
					return true;
				}
				reader.Close();
				return false;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		/// <summary>
		/// 档案是否存在
		/// </summary>
		/// <param name="cName"></param>
		/// <returns></returns>
		public bool ContainArchiveName(string cName)
		{
			try
			{
				Transaction.Open();
				SqlCommand cmd = Transaction.NewCommand();
				cmd.CommandText = "select count(cKey)from BG_Archive where cName=@cName";
				cmd.Parameters.AddWithValue("@cName", cName ?? "");
				// Any positive count reports the name as already taken.
				if (Convert.ToInt16(cmd.ExecuteScalar()) > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			finally
			{
				Transaction.Close();
			}
		}
		#endregion

        #region ICaliberArchiveAccess 成员

        /// <summary>
        /// Returns true when every requested caliber item still exists; delItems lists those that
        /// do not, in input order.
        /// </summary>
        public bool ContainCaliberItems(string cKey, CaliberItemCollection items, out CaliberItemCollection delItems)
        {
            // GetCaliberItems keeps only existing items, so anything absent from focus no longer
            // exists.
            CaliberItemCollection focus = this.GetCaliberItems(cKey, items);
            delItems = new CaliberItemCollection();
            foreach (CaliberItem item in items)
            {
                if (!focus.Contain(item.CaliberCode))
                {
                    delItems.Add(item);
                }
            }
            // An empty items collection yields true with an empty delItems.
            return delItems.Count == 0;
        }

        public CaliberItemCollection GetCaliberItems(string cKey)
        {
            CaliberItemCollection caliberItems = new CaliberItemCollection();
            try
            {
                this.Transaction.Open();
                Archive archive = this.GetArchive(cKey);

                CaliberItem caliberItem = null;
                // A non-sort archive with a sort archive lists both levels: its own items as
                // composite codes and the sort archive's items as plain codes, sorted together.
                if (!archive.IsSort && archive.HasSortArchive)
                {
                    ArchiveItemCollection nonSortItems = this.GetArchiveItems(cKey);
                    
                    foreach (ArchiveItem item in nonSortItems)
                    { 
                        // Example: sort code A1, item 0101 and organ D02 give the caliber code
                        // A1'0101'D02; owner items carry the owner's code, filled in by
                        // GetArchiveItems.
                        caliberItem = new CaliberItem(item.SortCode + "'" + item.ItemCode + "'" + item.OrganCode, item.ItemName); 
                        caliberItems.Add(caliberItem);
                    }

                    // The sort archive's codes stand alone, without apostrophes, which is how
                    // ParseCaliberItems and GetCaliberArchiveColumnData tell the two kinds apart.
                    ArchiveItemCollection sortItems = this.GetArchiveItems(archive.SortKey);

                    foreach (ArchiveItem item in sortItems)
                    {
                        caliberItem = new CaliberItem(item.ItemCode, item.ItemName);
                        caliberItems.Add(caliberItem);
                    }

                    // Sorted once both kinds are in the list, by CaliberItemCollection's own
                    // ordering.
                    caliberItems.Sort();
                }
                else
                {
                    // Sort archives and archives without a sort archive list their own codes only,
                    // in the order read.
                    ArchiveItemCollection sortItems = this.GetArchiveItems(cKey);

                    foreach (ArchiveItem item in sortItems)
                    {
                        caliberItem = new CaliberItem(item.ItemCode, item.ItemName);
                        caliberItems.Add(caliberItem);
                    }
                }
                return caliberItems;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        private void ParseCaliberItems(CaliberItemCollection caliberItems, Organ owner, ref ArchiveItemCollection sortItems, ref ArchiveItemCollection nonSortItems)
        {
            // Splits caliber codes: one containing the separator goes to nonSortItems with its
            // sort, item and organ parts, a plain code goes to sortItems as an item code.
            foreach(CaliberItem caliberItem in caliberItems)
            {
                ArchiveItem item = new ArchiveItem();
                if (ArchiveItemParse.HasCodeSeparatorChar(caliberItem.CaliberCode))
                {
                    item.ItemCode = ArchiveItemParse.GetCode(caliberItem.CaliberCode);
                    item.OrganCode = ArchiveItemParse.GetOrganCode(caliberItem.CaliberCode);
                    item.SortCode = ArchiveItemParse.GetSortCode(caliberItem.CaliberCode);
                    // IsOwnerOrgan follows whether the organ part equals the owner organ's code,
                    // as for items read from the database.
                    if (item.OrganCode == owner.OrganCode)
                    {
                        item.IsOwnerOrgan = true;
                    }
                    else
                    {
                        item.IsOwnerOrgan = false;
                    }
                    nonSortItems.Add(item);
                }
                else
                {
                    item.ItemCode = caliberItem.CaliberCode;
                    sortItems.Add(item);
                }
            }
        }

        public CaliberItemCollection GetCaliberItems(string cKey, CaliberItemCollection items)
        {
            CaliberItemCollection caliberItems = new CaliberItemCollection();
            // The archive is loaded without an explicit Open here; each inner call opens and
            // closes the transaction itself.
            Archive archive = this.GetArchive(cKey);
            if (!archive.IsSort && archive.HasSortArchive)
            {
                OrganAccess organAccess = new OrganAccess(this.GetLoginData(),this.Transaction);
                Organ owner = organAccess.GetOwnerOrgan();
                // Composite codes need the owner organ, so a missing owner fails with
                // Organ.NoOwner.
                if (owner == null)
                {
                    throw new AppException("Organ.NoOwner");
                }
                ArchiveItemCollection sortItems = new ArchiveItemCollection();
                ArchiveItemCollection nonSortItems = new ArchiveItemCollection();
                // Both collections are created above and filled by ParseCaliberItems.
                this.ParseCaliberItems(items, owner, ref sortItems, ref nonSortItems);

                // Each part is checked against its own archive: plain codes against the sort
                // archive, composite codes against this archive.
                sortItems = this.GetArchiveItems(archive.SortKey, sortItems);
                nonSortItems = this.GetArchiveItems(archive.Key, nonSortItems);

                // realItems rebuilds caliber codes from what exists, in the same formats as the
                // input, so they can be compared code for code.
                CaliberItemCollection realItems = new CaliberItemCollection();
                CaliberItem caliberItem = null;
                foreach (ArchiveItem item in sortItems)
                {
                    caliberItem = new CaliberItem();
                    caliberItem.CaliberCode = item.ItemCode;
                    caliberItem.CaliberName = item.ItemName;
                    realItems.Add(caliberItem);
                }
                foreach (ArchiveItem item in nonSortItems)
                {
                    caliberItem = new CaliberItem();
                    caliberItem.CaliberCode = item.SortCode + "'"+item.ItemCode + "'"+item.OrganCode;
                    caliberItem.CaliberName = item.ItemName;
                    realItems.Add(caliberItem);
                }
                // Requested items are kept in input order only when they exist; the stored name is
                // written onto the caller's item object, which is what is returned.
                foreach (CaliberItem item in items)
                {
                    if (realItems.Contain(item.CaliberCode))
                    {
                        item.CaliberName = realItems[item.CaliberCode].CaliberName;
                        caliberItems.Add(item);
                    }
                }
            }
            else
            {
                // Other archives look up plain codes directly, each caliber code used as an item
                // code.
                ArchiveItemCollection condition = new ArchiveItemCollection();
                foreach (CaliberItem item in items)
                {
                    ArchiveItem temp = new ArchiveItem(item.CaliberCode);
                    condition.Add(temp);
                }
                condition = this.GetArchiveItems(cKey, condition);
                foreach (CaliberItem item in items)
                {
                    // Example: requesting 01 and 99 with only 01 stored returns 01 with its stored
                    // name.
                    if (condition.Contains(item.CaliberCode))
                    {
                        item.CaliberName = condition[item.CaliberCode].ItemName;
                        caliberItems.Add(item);
                    }
                }
            }
            return caliberItems;
        }

        public CaliberItem GetCaliberItem(string cKey, string caliberCode)
        {
            // Wraps the code in a one-item request with an empty name, which GetCaliberItems fills
            // in.
            CaliberItemCollection condition = new CaliberItemCollection();
            condition.Add(new CaliberItem(caliberCode, ""));
            condition = this.GetCaliberItems(cKey, condition);
            // Returns the first item of the filtered result.
            return condition[0];
        }

        public ArchiveColumnData GetCaliberArchiveColumnData(string cKey, CaliberItemCollection items, ArrayList columnNames)
        {
            try
            {
                this.Transaction.Open();
                // Loaded to choose between the composite-code layout and the plain one.
                Archive archive = this.GetArchive(cKey);

                if (!archive.IsSort && archive.HasSortArchive)
                {
                    OrganAccess organAccess = new OrganAccess(this.GetLoginData(), this.Transaction);
                    Organ ownerOrgan = organAccess.GetOwnerOrgan();

                    ArchiveItemCollection nonSortItems = new ArchiveItemCollection();
                    ArchiveItemCollection sortItems = new ArchiveItemCollection();
                    // As in ParseCaliberItems, nonSortItems collects the composite codes and
                    // sortItems the plain codes of the sort archive.
                    foreach (CaliberItem item in items)
                    {
                        // The apostrophe marks a composite caliber code; plain codes belong to the
                        // sort archive.
                        if (item.CaliberCode.IndexOf("'") != -1)
                        {
                            ArchiveItem a = new ArchiveItem();
                            a.ItemCode = ArchiveItemParse.GetCode(item.CaliberCode);
                            a.OrganCode = ArchiveItemParse.GetOrganCode(item.CaliberCode);
                            a.SortCode = ArchiveItemParse.GetSortCode(item.CaliberCode);
                            if (a.OrganCode == ownerOrgan.OrganCode)
                            {
                                a.IsOwnerOrgan = true;
                            }
                            else
                            {
                                a.IsOwnerOrgan = false;
                            }
                            nonSortItems.Add(a);
                        }
                        else
                        {
                            ArchiveItem a = new ArchiveItem();
                            a.ItemCode = item.CaliberCode;
                            a.ItemName = item.CaliberName;
                            sortItems.Add(a);
                        }
                            
                    }
                    // Column data is fetched for the composite items only; sort archive codes are
                    // added in a separate table below.
                    ArchiveColumnData columnData = this.GetArchiveColumnData(cKey, nonSortItems, columnNames);
                    foreach (ColumnDataRow row in columnData.Rows)
                    {
                        string itemCode = row[0].ToString();
                        // Column 0 is read as the item code and replaced with the full caliber
                        // code, so rows can be found by the codes the caller passed; item 0101 of
                        // organ D02 with sort code A1 becomes A1'0101'D02.
                        row[0] = nonSortItems[itemCode].SortCode + "'" + itemCode + "'" + row.OrganCode;
                    }

                    // With only composite codes the fetched table is returned as it is.
                    if (sortItems.Count > 0)
                    {
                        columnData.BuildRowIndex();

                        // A new table in the caller's order: composite rows copy all values from
                        // the fetched table, plain sort codes start with just their code in column
                        // 0.
                        ArchiveColumnData targetData = new ArchiveColumnData();
                        targetData.BuildTable(columnNames);
                        foreach (CaliberItem item in items)
                        {
                            DataRow row = targetData.NewRow();
                            if (item.CaliberCode.IndexOf("'") != -1)
                            {
                                DataRow sourceData = columnData.GetDataRow(item.CaliberCode);
                                row.ItemArray = sourceData.ItemArray;
                            }
                            else
                            {
                                row[0] = item.CaliberCode;
                            }
                            targetData.Rows.Add(row);
                        }

                        // Only Code and Name columns can be filled for sort codes; every other
                        // column stays empty on those rows.
                        ArchiveColumnCollection columns = this.GetArchiveColumns(cKey);
                        ArchiveColumn codeColumn = null;
                        ArchiveColumn nameColumn = null;

                        foreach (string columnName in columnNames)
                        {
                            ArchiveColumn ACColumn = columns.GetColumnByName(columnName);
                            if (ACColumn.Type == BGEnum.ColumnType.Code)
                            {
                                codeColumn = ACColumn;
                            }
                            else if (ACColumn.Type == BGEnum.ColumnType.Name)
                            {
                                nameColumn = ACColumn;
                            }
                        }
                        if (codeColumn != null || nameColumn != null)
                        {
                            // Codes and names are read from the sort archive for the requested
                            // sort codes only.
                            ArchiveItemCollection temp = this.GetArchiveItems(archive.SortKey, sortItems);
                            // The index is built after every row has been added and before the
                            // lookups by code below.
                            targetData.BuildRowIndex();
                            if (codeColumn != null)
                            {
                                foreach (ArchiveItem item in temp)
                                {
                                    // Rows of sort codes are found by their plain code in column
                                    // 0.
                                    DataRow row = targetData.GetDataRow(item.ItemCode);
                                    row[codeColumn.ColumnName] = item.ItemCode;
                                }
                            }
                            if (nameColumn != null)
                            {
                                foreach (ArchiveItem item in temp)
                                {
                                    DataRow row = targetData.GetDataRow(item.ItemCode);
                                    row[nameColumn.ColumnName] = item.ItemName;
                                }
                            }
                        }
                        // The rebuilt table replaces the fetched one as the result.
                        columnData = targetData;
                    }
                    // Rows are marked Unchanged and the lookup index is dropped before the table
                    // is returned.
                    columnData.AcceptChanges();
                    columnData.ClearIndex();
                    return columnData;
                }
                else
                {
                    // Other archives take the caliber codes as plain item codes and reuse the
                    // general column data path.
                    ArchiveItemCollection realItems = new ArchiveItemCollection();
                    foreach (CaliberItem item in items)
                    {
                        ArchiveItem temp = new ArchiveItem(item.CaliberCode);
                        realItems.Add(temp);
                    }
                    return this.GetArchiveColumnData(cKey, realItems, columnNames);
                }
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        #endregion

        #region ICaliberArchiveUsed 成员

        public bool IsArchiveNameUsedByOther(Archive archive) 
        {
            SqlDataReader reader = null;
            try
            {
                this.Transaction.Open();
                SqlCommand cmd = this.Transaction.NewCommand();
                // Only the first row with that name is examined.
                cmd.CommandText = "select cKey,cName from BG_Archive where cName =@cName";
                cmd.Parameters.AddWithValue("@cName", archive.Name ?? "");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    // A row with the same key is the archive itself, so the name counts as used
                    // only when it belongs to another key.
                    if (reader.GetString(0) == archive.Key)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                reader.Close();
                this.Transaction.Close();
            }
        }

        #endregion

        #region ICaliberArchiveUsed 成员


        public System.Collections.ArrayList GetSortArchiveKeyList()
        {
            this.Transaction.Open();
            try
            {
                SqlCommand cmd = this.Transaction.NewCommand();
                // Keys come back in ascending order; an empty table gives an empty list.
                cmd.CommandText = "select cObjectKey from BG_MKV_Archive order by cObjectKey";
                SqlDataReader reader = cmd.ExecuteReader();
                ArrayList list = new ArrayList();
                while (reader.Read())
                {
                    list.Add(reader["cObjectKey"].ToString());
                }
                reader.Close();
                return list;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Transaction.Close();
            }
        }

        #endregion

        #region ICaliberArchiveUsed 成员

        public string ReplaceCaliberKey(string expr)
        {
            // The caliber archive list is read on the first call and cached in mCaliberTypes.
            if (mCaliberTypes == null) mCaliberTypes = (new CaliberArchiveAccessFactory(this.GetLoginData(), this.Transaction)).GetArchives();

            //存储返回值
            string value = expr;
            Hashtable values = new Hashtable();
            foreach (Archive type in mCaliberTypes)
            {
                // Hashtable.Add throws ArgumentException if two caliber archives share a name.
                values.Add(type.Name, type.Key);
            }

            //排序
            ArrayList names = new ArrayList(values.Keys);
            // Names are sorted ascending and replaced from the last one down, so a name that
            // extends another is replaced first; with Cost and CostCenter, CostCenter is replaced
            // before Cost could split it.
            names.Sort();

            for (int i = names.Count - 1; i >= 0; i--)
            {
                value = StringFunction.ReplaceA(value, names[i].ToString(), values[names[i]].ToString(), false);
            }
            return value;
        }

        #endregion
        /// <summary>
        /// 更新列的排序
        /// </summary>
        /// <param name="cKey"></param>
        /// <param name="cCode"></param>
        /// <param name="cOrder"></param>
        public void UpdateColumnOrder(string cKey, string cCode, string cOrder)
        {
            try
            {
                this.Transaction.Open();
                SqlCommand cmd = this.Transaction.NewCommand();
                // Changes the order of a single column; no transaction is begun, the statement
                // runs alone.
                cmd.CommandText = "update BG_ArchiveColumn set iOrder = @iOrder where cKey = @cKey and cColumnCode = @cColumnCode";
                // The order is sent as a string and SQL Server converts it to the iOrder column's
                // type; a value it cannot convert makes the statement fail.
                cmd.Parameters.AddWithValue("@iOrder", cOrder ?? "");
                cmd.Parameters.AddWithValue("@cKey", cKey ?? "");
                cmd.Parameters.AddWithValue("@cColumnCode", cCode ?? "");
                // The affected row count is ignored, so an unknown key or column code changes
                // nothing and raises no error.
                cmd.ExecuteNonQuery();
            }
            finally
            {
                this.Transaction.Close();
            }
        }
	}
}
