/*
 * Reads and writes budget target groups and their targets in SQL Server through the inherited
 * Transaction wrapper. Groups sit in BG_TargetGroup with per-language names in BG_TargetGroup_Res,
 * and targets sit in BG_Target with per-language names and aliases in BG_Target_Res. Reads join on
 * the locale returned by dbo.UDF_GetLocaleID(), while writes touch the rows for the three language
 * IDs listed in Update. GetTargetGroups loads every group and target once and caches them, and
 * GetTargets, GetTarget, Contains and the analysis-target methods all build on that cached set.
 * Update and Delete run in their own transactions and turn some database error messages into
 * AppException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Target 数据访问层
	/// </summary>
	public class TargetAccess : AccessBase
	{
        /// <summary>
        /// Holds the collection built by the first successful GetTargetGroups call; once it is set,
        /// every later call returns it without reading the database again.
        /// </summary>
        private TargetGroupCollection mTargetGroups=null;

		public TargetAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans)
		{
		}

        /// <summary>
        /// Moves every group whose iSource is 0 to iSource 1 in a single statement. It neither
        /// opens, commits nor rolls back anything, so the caller must already have begun the SQL
        /// transaction and must finish it.
        /// </summary>
        public void ConvertGroupTargetsToCustom()
        {
            // Fails fast instead of running the update outside a transaction the caller controls.
            if (!Transaction.IsSqlTransactionExist)
            {
                throw new AppException("ConvertGroupTargetsToCustom needs SqlTransaction!", 0);
            }

            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "update BG_TargetGroup set iSource=1 where iSource=0";

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Loads one group and its targets for the current locale with two queries on the same
        /// command. When no group row matches the code, it returns a new, unfilled TargetGroup that
        /// still carries whatever targets the second query finds for that code.
        /// </summary>
        public TargetGroup GetTargetGroup(string targetGroupCode) {
            Transaction.Open();
            SqlCommand cmd = Transaction.NewCommand();
            // The parameter is added once and reused by both queries below; a null code becomes an
            // empty string.
            cmd.Parameters.AddWithValue("@cGroupCode", targetGroupCode ?? "");
            // The timestamp goes through money to nvarchar with style 2, so Stamp is a plain
            // string; Update treats an empty Stamp as a group that does not exist yet.
            cmd.CommandText = "SELECT dbo.BG_TargetGroup.cGroupCode, dbo.BG_TargetGroup_Res.cGroupName, "
                              + "      dbo.BG_TargetGroup.bPeriodicity, dbo.BG_TargetGroup.bDefFormula,  "
                              + "      dbo.BG_TargetGroup.bTotal, dbo.BG_TargetGroup.iType,  "
                              + "      dbo.BG_TargetGroup.iSource,CONVERT(nvarchar, CONVERT(money, dbo.BG_TargetGroup.tStamp), 2) AS tStamp "
                               + " FROM dbo.BG_TargetGroup INNER JOIN "
                      + "      dbo.BG_TargetGroup_Res ON "
                      + "      dbo.BG_TargetGroup.cGroupCode = dbo.BG_TargetGroup_Res.cGroupCode AND "
                      + "      dbo.BG_TargetGroup_Res.cLangID = dbo.UDF_GetLocaleID() and dbo.BG_TargetGroup.cGroupCode=@cGroupCode  order by dbo.BG_TargetGroup.cGroupCode";
            SqlDataReader dr = cmd.ExecuteReader();
            TargetGroup gr = new TargetGroup();
            if (dr.Read())
            {
                gr.Code = Convert.ToString(dr["cGroupCode"]);
                gr.Name = Convert.ToString(dr["cGroupName"]);
                gr.IsPeriodicity = Convert.ToBoolean(dr["bPeriodicity"]);
                gr.IsDefaultformula = Convert.ToBoolean(dr["bDefFormula"]);
                gr.IsTotal = Convert.ToBoolean(dr["bTotal"]);
                gr.TargetType = Convert.ToInt32(dr["iType"]);
                gr.Source = BGEnum.ToSourceEnum(Convert.ToInt16(dr["iSource"]));
                gr.Stamp = Convert.ToString(dr["tStamp"]);
            }
            // The reader must be closed before the same command runs its second query on this
            // connection.
            dr.Close();
            
            // Only targets whose BG_Target row belongs to this group and whose resource row
            // matches the current locale are returned.
            cmd.CommandText = @"select BG_Target_Res.*, BG_Target.cGroupCode from BG_Target_Res
inner join BG_Target on BG_Target.cTargetCode=BG_Target_Res.cTargetCode and BG_Target_Res.cLangID = dbo.UDF_GetLocaleID() 
and  BG_Target.cGroupCode=@cGroupCode";
            dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                BudgetTarget target = new BudgetTarget();
                target.Code = Convert.ToString(dr["cTargetCode"]);
                target.Name = Convert.ToString(dr["cTargetName"]);
                target.Alias = Convert.ToString(dr["cTargetAlias"]);
                gr.Targets.Add(target);
            }
            dr.Close();
            Transaction.Close();
            return gr;
        }

		/// <summary>
		/// Builds the full group list in two passes: first all groups ordered by code, then all
		/// targets of the current locale. Each target is attached to its group through the
		/// collection's code indexer. The result is cached in mTargetGroups.
		/// </summary>
		public TargetGroupCollection GetTargetGroups()
		{
            if (mTargetGroups != null) return mTargetGroups;
            Transaction.Open();
            try
            {
                // Uses the longer command timeout because both queries read whole tables.
                SqlCommand cmd = Transaction.NewCommand(SqlCommandTimeOut.NeedOneHour);
                cmd.CommandText = "SELECT dbo.BG_TargetGroup.cGroupCode, dbo.BG_TargetGroup_Res.cGroupName, "
                                + "      dbo.BG_TargetGroup.bPeriodicity, dbo.BG_TargetGroup.bDefFormula,  "
                                + "      dbo.BG_TargetGroup.bTotal, dbo.BG_TargetGroup.iType,  "
                                + "      dbo.BG_TargetGroup.iSource,CONVERT(nvarchar, CONVERT(money, dbo.BG_TargetGroup.tStamp), 2) AS tStamp "
                                + " FROM dbo.BG_TargetGroup INNER JOIN "
                        + "      dbo.BG_TargetGroup_Res ON "
                        + "      dbo.BG_TargetGroup.cGroupCode = dbo.BG_TargetGroup_Res.cGroupCode AND "
                        + "      dbo.BG_TargetGroup_Res.cLangID = dbo.UDF_GetLocaleID() order by dbo.BG_TargetGroup.cGroupCode";
                SqlDataReader dr = cmd.ExecuteReader();
                TargetGroupCollection grs = new TargetGroupCollection();
                while (dr.Read())
                {
                    TargetGroup gr = new TargetGroup();
                    gr.Code = Convert.ToString(dr["cGroupCode"]);
                    gr.Name = Convert.ToString(dr["cGroupName"]);
                    gr.IsPeriodicity = Convert.ToBoolean(dr["bPeriodicity"]);
                    gr.IsDefaultformula = Convert.ToBoolean(dr["bDefFormula"]);
                    gr.IsTotal = Convert.ToBoolean(dr["bTotal"]);
                    gr.TargetType = Convert.ToInt32(dr["iType"]);
                    gr.Source = BGEnum.ToSourceEnum(Convert.ToInt16(dr["iSource"]));
                    gr.Stamp = Convert.ToString(dr["tStamp"]);

                    grs.Add(gr);
                }
                dr.Close();
                // Unlike GetTargetGroup, this query has no group filter; the selected cGroupCode
                // routes each row to its group below.
                cmd.CommandText = @"select BG_Target_Res.*, BG_Target.cGroupCode from BG_Target_Res
inner join BG_Target on BG_Target.cTargetCode=BG_Target_Res.cTargetCode and BG_Target_Res.cLangID = dbo.UDF_GetLocaleID()";
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    BudgetTarget target = new BudgetTarget();
                    target.Code = Convert.ToString(dr["cTargetCode"]);
                    target.Name = Convert.ToString(dr["cTargetName"]);
                    target.Alias = Convert.ToString(dr["cTargetAlias"]);
                    // Looks up the owning group by code. This relies on each target's group having
                    // been read in the first pass, which means the group needs a name row for the
                    // same locale.
                    grs[Convert.ToString(dr["cGroupCode"])].Targets.Add(target);
                }
                dr.Close();
                this.mTargetGroups = grs;
                return grs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
		}

		/// <summary>
		/// Deletes a group and all its targets in one serializable transaction. Rows are removed
		/// children first: target names, targets, group names, then the group.
		/// </summary>
		public void Delete(string strID)
		{
			try
			{
                Transaction.Open();
                // Serializable isolation keeps other sessions from adding targets to this group
                // while the four deletes run.
                Transaction.Begin(IsolationLevel.Serializable);
				SqlCommand cmd=Transaction.NewCommand();
				cmd.Parameters.AddWithValue("@cGroupCode", strID ?? "");
				// This must run before the BG_Target delete, because the subquery finds the
				// group's target codes through BG_Target rows.
				cmd.CommandText="DELETE FROM [BG_Target_Res] WHERE [cTargetCode] in "
                    + " (select [cTargetCode] from [BG_Target] WHERE [cGroupCode]=@cGroupCode)";
				cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM [BG_Target] WHERE [cGroupCode]= @cGroupCode";
				cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM [BG_TargetGroup_Res] WHERE [cGroupCode]= @cGroupCode";
				cmd.ExecuteNonQuery();
				
				cmd.CommandText="DELETE FROM [BG_TargetGroup] WHERE [cGroupCode]= @cGroupCode";
				cmd.ExecuteNonQuery();

				Transaction.Commit();
			}
			catch(Exception ex)
			{
				// The rollback happens before the message checks, so any exception thrown below
				// leaves no partial delete behind.
				Transaction.RollBack();
				// The checks run in order, so a message containing "FOREIGN KEY" always maps to
				// Targetgroup.002, even if it also names one of the tables tested below. Only
				// messages without that text reach the table-specific errors, which report use by
				// budget forms, adjustment bills, existing data or formulas.
				if(ex.Message.IndexOf("FOREIGN KEY") > -1)
				{
                    throw new AppException("Targetgroup.002");
				}
                else if (ex.Message.IndexOf("BG_FormItemTargetGroup") > -1)
                {
                    throw new AppException("该指标组已经被预算表使用！",9999);
                }
                else if (ex.Message.IndexOf("BG_RegulateBills") > -1)
                {
                    throw new AppException("该指标组已经被调整单使用！", 9999);
                }
                else if (ex.Message.IndexOf("BG_FormBGDatas") > -1)
                {
                    throw new AppException("该指标组已经存在数据，不允许删除！", 9999);
                }
                else if (ex.Message.IndexOf("BG_FormBgTextDatas") > -1)
                {
                    throw new AppException("该指标组已经存在数据，不允许删除！", 9999);
                }
                else if (ex.Message.IndexOf("BG_BudgetFormula") > -1
                    || ex.Message.IndexOf("BG_RefFormula") > -1
                    || ex.Message.IndexOf("BG_FactFormula") > -1)
                {
                    throw new AppException("该指标组已经定义项目公式，不允许删除！", 9999);
                }
				throw ex;
			}
            finally {
                Transaction.Close();
            }
		}


        /// <summary>
        /// 指标参照名
        /// </summary>
        public void UpdateAlias(TargetCollection objs)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin();

                SqlCommand cmd = Transaction.NewCommand();
                foreach (BudgetTarget obj in objs)
                {
                    // The command is reused across iterations, so parameters are cleared each
                    // time; otherwise AddWithValue would add a second parameter with the same
                    // name.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@cTargetAlias", obj.Alias ?? "");
                    cmd.Parameters.AddWithValue("@cTargetCode", obj.Code ?? "");
                    cmd.CommandText = "UPDATE [BG_Target_Res] SET [cTargetAlias]="
                                + "@cTargetAlias WHERE [cTargetCode] = @cTargetCode";
                    cmd.ExecuteNonQuery();
                }
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw new AppException(ex.Message);
            }
            finally
            {
                Transaction.Close();
            }
        }

		/// <summary>
		/// Saves a group and its targets in one transaction. An empty Stamp means insert: the group
		/// is created, its targets are cleared and all supplied targets are inserted. A non-empty
		/// Stamp means update: the supplied targets are reconciled against those already stored.
		/// </summary>
		public void Update(TargetGroup obj)
		{
            try
            {
                Transaction.Open();
                Transaction.Begin();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.Parameters.AddWithValue("@cGroupCode", obj.Code ?? "");
                cmd.Parameters.AddWithValue("@cGroupName", obj.Name ?? "");
                // The target parameters start empty so the loops below can set their Value on the
                // same command instead of adding them again.
                cmd.Parameters.AddWithValue("@cTargetCode", "");
                cmd.Parameters.AddWithValue("@cTargetName", "");
                cmd.Parameters.AddWithValue("@cTargetAlias", "");

                // Each name row is written once per language listed here, and the per-language
                // inserts and updates loop over this same array.
                string[] languages = { "zh-CN", "zh-TW", "en-US" }; 

                if (obj.Stamp == "")
                {
                    // The flags are written as 0 or 1 through Convert.ToInt16, and Source is
                    // written as its numeric enum value.
                    cmd.CommandText = "INSERT INTO [BG_TargetGroup] ([cGroupCode], [bPeriodicity], [bDefFormula], [bTotal], [iType], [iSource]) VALUES(" 
                                    + "@cGroupCode, " + Convert.ToInt16(obj.IsPeriodicity)
                                    + ", " + Convert.ToInt16(obj.IsDefaultformula) + ", " + Convert.ToInt16(obj.IsTotal)
                                    + ", " + obj.TargetType.ToString()  + ", " + Convert.ToInt16(obj.Source).ToString() + ")";
                    
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // A primary-key violation means the group code already exists, and it is
                        // reported as System.Err.Insert; any other failure propagates to the outer
                        // catch.
                        if (ex.Message.IndexOf("PRIMARY KEY") > -1)
                        {
                            throw new AppException("System.Err.Insert");
                        }
                        throw ex;
                    }

                    for (int i = 0; i < languages.Length; i++)
                    {
                        cmd.CommandText = "INSERT INTO [BG_TargetGroup_Res]([cGroupCode], [cLangID], [cGroupName]) VALUES("
                                        + "@cGroupCode, '" + languages[i] + "', @cGroupName)";
                        cmd.ExecuteNonQuery();
                    }

                    // Clears any targets already stored under this group code, so that the inserts
                    // below leave exactly obj.Targets. As in Delete, the name rows go first
                    // because the subquery depends on BG_Target.
                    cmd.CommandText = "DELETE FROM [BG_Target_Res] WHERE [cTargetCode] in "
                        + " (select [cTargetCode] from [BG_Target] WHERE [cGroupCode]=@cGroupCode)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DELETE FROM [BG_Target] WHERE [cGroupCode]= @cGroupCode";
                    cmd.ExecuteNonQuery();

                    foreach (BudgetTarget target in obj.Targets)
                    {
                        // Only Value changes here; the parameters added above are reused for every
                        // target.
                        cmd.Parameters["@cTargetCode"].Value = target.Code ?? "";
                        cmd.Parameters["@cTargetName"].Value = target.Name ?? "";
                        cmd.Parameters["@cTargetAlias"].Value = target.Alias ?? "";
                        cmd.CommandText = "INSERT INTO [BG_Target]([cGroupCode], [cTargetCode]) VALUES("
                                        + "@cGroupCode, @cTargetCode);";
                        cmd.ExecuteNonQuery();

                        for (int i = 0; i < languages.Length; i++)
                        {
                            cmd.CommandText = "INSERT INTO [BG_Target_Res]([cTargetCode], [cLangID], [cTargetName], [cTargetAlias]) VALUES("
                                            + "@cTargetCode,'" + languages[i] + "', @cTargetName, "
                                            + "@cTargetAlias)";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // Renames the group in every language row, since the WHERE clause filters only
                    // on group code.
                    cmd.CommandText = "UPDATE [BG_TargetGroup_Res]  SET [cGroupName]=" 
                                    + "@cGroupName WHERE [cGroupCode]=@cGroupCode";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "UPDATE [BG_TargetGroup] SET [bPeriodicity]=" + Convert.ToInt16(obj.IsPeriodicity)
                                    + ", [bDefFormula]=" + Convert.ToInt16(obj.IsDefaultformula) + ", [bTotal]= "
                                    + Convert.ToInt16(obj.IsTotal) + ", [iType]=" + obj.TargetType + ", [iSource]=" 
                                    + Convert.ToInt16(obj.Source).ToString() + " WHERE [cGroupCode]=@cGroupCode";
                    cmd.ExecuteNonQuery();
                    // Reads the stored targets so they can be compared by code. For example, if
                    // {A, B} is stored and obj holds {B, C}, then C is inserted, B is updated and
                    // removed from this list, and A is left over for deletion.
                    TargetGroup curTargetGroup = GetTargetGroup(obj.Code);
                    foreach (BudgetTarget target in obj.Targets)
                    {
                        cmd.Parameters["@cTargetCode"].Value = target.Code ?? "";
                        cmd.Parameters["@cTargetName"].Value = target.Name ?? "";
                        cmd.Parameters["@cTargetAlias"].Value = target.Alias ?? "";
                        // A code not yet stored gets a BG_Target row plus one name row per
                        // language.
                        if (!curTargetGroup.Targets.Contains(target.Code))
                        {
                            cmd.CommandText = "INSERT INTO [BG_Target]([cGroupCode], [cTargetCode]) VALUES("
                                            + "@cGroupCode, @cTargetCode);";
                            cmd.ExecuteNonQuery();

                            for (int i = 0; i < languages.Length; i++)
                            {
                                cmd.CommandText = "INSERT INTO [BG_Target_Res]([cTargetCode], [cLangID], [cTargetName], [cTargetAlias]) VALUES("
                                                + "@cTargetCode,'" + languages[i] + "', @cTargetName, "
                                                + "@cTargetAlias)";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            for (int i = 0; i < languages.Length; i++)
                            {
                                cmd.CommandText = "update BG_Target_Res set cTargetName=@cTargetName,cTargetAlias="
                                                    + "@cTargetAlias  where cTargetCode=@cTargetCode and cLangID='"
                                                    + languages[i] + "'";
                                cmd.ExecuteNonQuery();
                            }
                            // Removing matched codes leaves curTargetGroup holding only the
                            // targets that obj no longer contains.
                            curTargetGroup.Targets.Remove(target.Code);
                        }
                    }

                    // Deletes the leftover targets, name rows first and then the BG_Target row, in
                    // the same order Delete uses.
                    foreach (BudgetTarget target in curTargetGroup.Targets)
                    {
                        cmd.Parameters["@cTargetCode"].Value = target.Code ?? "";
                        cmd.CommandText = "DELETE FROM [BG_Target_Res] WHERE [cTargetCode] = @cTargetCode";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DELETE FROM [BG_Target] WHERE [cTargetCode] = @cTargetCode";
                        cmd.ExecuteNonQuery();
                    }
                }

                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                // A message naming IX_BG_TargetGroup_Res is reported as a duplicate group name.
                // Any other error is rethrown after the rollback.
                if (ex.Message.IndexOf("IX_BG_TargetGroup_Res") > -1)
                {
                    throw new AppException("指标组名称重复，请使用其它名称！", 9999);
                }
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
		}

		/// <summary>
		/// Searches the flattened, cached target list for an exact code match and returns null when
		/// nothing matches.
		/// </summary>
		public BudgetTarget GetTarget(string strID)
		{
			TargetCollection targets=this.GetTargets();
			foreach(BudgetTarget target in targets)
			{
				if (target.Code==strID)
				{
					return target;
				}
			}
			return null;
		}

		/// <summary>
		/// Flattens all groups into one list, in group-code order. When the same target code
		/// appears in several groups, only the first occurrence is kept.
		/// </summary>
		public TargetCollection GetTargets()
		{
			TargetCollection targets=new TargetCollection();
			TargetGroupCollection targetGroups=this.GetTargetGroups();
			foreach(TargetGroup tgr in targetGroups)
			{
				foreach(BudgetTarget target in tgr.Targets)
				{
					if(!targets.Contains(target.Code))
					{
						targets.Add(target);
					}
				}
			}
			return targets;
		}

        /// <summary>
        /// Reads the named targets for the current locale straight from BG_Target_Res, ordered by
        /// code. An empty list returns an empty collection without touching the database.
        /// </summary>
        public TargetCollection GetTargets(ArrayList targetCodes)
        {
            TargetCollection targets = new TargetCollection();
            if (targetCodes.Count == 0)
            {
                return targets;
            }
            try
            {
                this.Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select cTargetCode,cTargetName,cTargetAlias from BG_Target_Res "
                                + " where cLangID=dbo.UDF_GetLocaleID() and (";
                int index = 0;
                foreach (string code in targetCodes)
                {
                    // Each code gets its own numbered parameter. For two codes, the loop leaves
                    // the text ending "((cTargetCode=@cTargetCode0) or(cTargetCode=@cTargetCode1)
                    // or".
                    string paramName = "@cTargetCode" + index;
                    index++;
                    cmd.Parameters.AddWithValue(paramName, code ?? "");
                    cmd.CommandText = cmd.CommandText + "(cTargetCode=" + paramName + ") or";
                }
                // Drops the trailing "or", so the example ends "...@cTargetCode1) ) order by
                // cTargetCode" once the closing text is appended.
                cmd.CommandText = cmd.CommandText.Remove(cmd.CommandText.Length - 2, 2);
                cmd.CommandText += ") order by cTargetCode";
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    BudgetTarget target = new BudgetTarget();
                    target.Code = reader["cTargetCode"].ToString();
                    target.Name = reader["cTargetName"].ToString();
                    target.Alias = reader["cTargetAlias"].ToString();
                    targets.Add(target);
                }
                reader.Close();
                return targets;
            }
            finally
            {
                Transaction.Close();
            }
        }

		/// <summary>
		/// Returns true only when every target passed in exists by code among all known targets,
		/// and collects the missing ones in delTargets. An empty input returns true with an empty
		/// delTargets.
		/// </summary>
		public bool Contains(TargetCollection targets,out TargetCollection delTargets)
		{
			bool Contained=true;
			delTargets=new TargetCollection();
			TargetCollection refs=this.GetTargets();
			foreach(BudgetTarget target in targets)
			{
				if(!refs.Contains(target.Code))
				{
					Contained=false;
                    delTargets.Add(target);
				}
			}
			return Contained;
		}

		#region AnalysisTarget

		/// <summary>
		/// Derives one analysis target from each stored target that is both current-period and
		/// budget. The dimension names from positions 1 and 2 are stripped from the front of the
		/// name, and the alias is set equal to the stripped name.
		/// </summary>
		public TargetCollection GetAnalysisTargets()
		{
			TargetCollection oldTargets=GetTargets();
			TargetCollection targets = new TargetCollection();
			foreach(BudgetTarget target in oldTargets)
			{
				if(target.IsCurPeriod && target.IsBudget)
				{
					string dimenName=target.GetDimensionalityName(1)+target.GetDimensionalityName(2);
					BudgetTarget analysisTarget = new BudgetTarget();
					// The name must be at least as long as the two joined dimension names;
					// otherwise Remove throws.
					analysisTarget.Name = target.Name.Remove(0,dimenName.Length);
					analysisTarget.Alias = analysisTarget.Name;
					// Sets the second character of the code to '0', so "BA01" becomes "B001". The
					// code needs at least two characters for Substring(2).
					analysisTarget.Code = target.Code[0]+"0"+target.Code.Substring(2);
					targets.Add(analysisTarget);
				}
			}
			return targets;
		}

		/// <summary>
		/// Rebuilds the full analysis list on each call, then copies the name and alias for each
		/// requested code through the collection's code indexer. The results follow the order of
		/// targetCodes.
		/// </summary>
		public  TargetCollection GetAnalysisTargets(ArrayList targetCodes)
		{
			TargetCollection oldTargets = GetAnalysisTargets();
			TargetCollection targets = new TargetCollection();
			foreach(string code in targetCodes)
			{
				BudgetTarget target=new BudgetTarget();
				target.Code=code;
				target.Name=oldTargets[target.Code].Name;
				target.Alias=oldTargets[target.Code].Alias;
				targets.Add(target);
			}
			return targets;
		}
		#endregion


	}
}
