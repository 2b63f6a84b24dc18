/*
 * Carries a remapping of codes, given as a Hashtable of old code to new code plus a key naming the
 * kind of code, into stored data. UpdateCodeBase supplies a config DataTable in which each row
 * names a table, its key column and the text column holding expressions. Subclasses fill that
 * table and override Update, which does nothing in the base. UpdateExprCodeAccess rewrites
 * expression text in seven tables with SQL replace statements, choosing the search pattern by key.
 * UpdateCellCodeAccess hands the same mapping to CellStyleUpdate to rewrite cell-style notes.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Utility = SELSARO.U8.Budget.SystemFramework.Utility;
namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// UpdateCodeBase 的摘要说明。
	/// </summary>
	public class UpdateCodeBase : AccessBase, IUpdateCode
	{
		#region 常量
		internal const string Key_Organ				= "Organ";
		internal const string Key_ItemType			= "ItemType";
		internal const string Key_Genre				= "Genre";
		internal const string Key_Hypothesis		= "Hypothesis";
		internal const string Key_Item				= "Item";
		public const string TableName_Field			= "TableName";
		public const string PKID_Field				= "PKID";
		public const string CaliberKey_Field		= "CaliberKey";
		public const string CaliberValue_Field		= "CaliberValue";
		#endregion

		#region 字段

		/// <summary>
		/// Each row describes one target. TableName and CaliberValue are spliced directly into SQL
		/// text, so they must be valid table and column names.
		/// </summary>
		private System.Data.DataTable mConfigTable;
		public System.Data.DataTable ConfigTable
		{
			get
			{
				return this.mConfigTable;
			}
		}
		#endregion

		#region 构造函数
		public UpdateCodeBase(LoginData objLogin, TransactionWrapper tran) : base(objLogin, tran)
		{			
			mConfigTable = new DataTable();
			mConfigTable.Columns.Add(TableName_Field, System.Type.GetType("System.String"));
			mConfigTable.Columns.Add(PKID_Field, System.Type.GetType("System.String"));
			mConfigTable.Columns.Add(CaliberKey_Field, System.Type.GetType("System.String"));
			mConfigTable.Columns.Add(CaliberValue_Field, System.Type.GetType("System.String"));
		}
		#endregion

		#region 方法
		public virtual void Update(string key, System.Collections.Hashtable ht)
		{
		}
		#endregion
	}

	public class UpdateExprCodeAccess : UpdateCodeBase, IUpdateCode
	{
		public UpdateExprCodeAccess(LoginData objLogin, TransactionWrapper tran) : base(objLogin, tran)
		{
			// Seven targets are registered. Each rewrite works on the column named in
			// CaliberValue, which is cFormula for BG_ItemFormula and cExpr for all the others.
			DataRow dr = this.ConfigTable.NewRow();//1
			dr[TableName_Field] = "BG_Alert";
			dr[PKID_Field] = "cAlertID";
			dr[CaliberKey_Field] = "";
			dr[CaliberValue_Field] = "cExpr";
			this.ConfigTable.Rows.Add(dr);

			dr = this.ConfigTable.NewRow();//2
			dr[TableName_Field] = "BG_BudgetFormula";
			dr[PKID_Field] = "cPKID";
			dr[CaliberKey_Field] = "";
			dr[CaliberValue_Field] = "cExpr";
			this.ConfigTable.Rows.Add(dr);
			
			dr = this.ConfigTable.NewRow();//3
			dr[TableName_Field] = "BG_BudgetFormulaParse";
			dr[PKID_Field] = "cPKID";
			dr[CaliberKey_Field] = "";
			dr[CaliberValue_Field] = "cExpr";
			this.ConfigTable.Rows.Add(dr);

			dr = this.ConfigTable.NewRow();//4
			dr[TableName_Field] = "BG_FactFormula";
			dr[PKID_Field] = "cPKID";
			dr[CaliberKey_Field] = "";
			dr[CaliberValue_Field] = "cExpr";
			this.ConfigTable.Rows.Add(dr);

			dr = this.ConfigTable.NewRow();//5
			dr[TableName_Field] = "BG_RefFormula";
			dr[PKID_Field] = "cPKID";
			dr[CaliberKey_Field] = "";
			dr[CaliberValue_Field] = "cExpr";
			this.ConfigTable.Rows.Add(dr);

			dr = this.ConfigTable.NewRow();//6
			dr[TableName_Field] = "BG_ItemFormula";
			dr[PKID_Field] = "cName";
			dr[CaliberKey_Field] = "";
			dr[CaliberValue_Field] = "cFormula";
			this.ConfigTable.Rows.Add(dr);

			dr = this.ConfigTable.NewRow();//7
			dr[TableName_Field] = "BG_SynExpr";
			dr[PKID_Field] = "cID";
			dr[CaliberKey_Field] = "";
			dr[CaliberValue_Field] = "cExpr";
			this.ConfigTable.Rows.Add(dr);
		}

		/// <summary>
		/// Every mapping is applied to every configured table in two passes: each old code is
		/// first moved to a unique temporary code, then each temporary code to its new code, so
		/// swapped codes such as A to B with B to A do not collide.
		/// </summary>
		public override void Update(string key, System.Collections.Hashtable ht)
		{
			// Runs once per config row. With n mappings and seven rows that is 14n calls to
			// ReplaceCode, and each call issues one statement per row it reads from the target
			// table.
			foreach(DataRow dr in this.ConfigTable.Rows)
			{
				System.Collections.Hashtable tempCodes = new System.Collections.Hashtable();
				foreach(string sKey in ht.Keys)
				{
					string oldCode = sKey;
					string newCode = ht[sKey].ToString();
					// The "N" format gives 32 hex digits with no dashes; this interim code stands
					// in for the old one until the second loop.
					string tempCode = Guid.NewGuid().ToString("N");
					tempCodes[tempCode] = newCode;
					ReplaceCode(dr, key, oldCode, tempCode);
				}
				// Hashtable order is unspecified, but order does not matter here because every
				// interim code is distinct.
				foreach(string tempCode in tempCodes.Keys)
				{
					ReplaceCode(dr, key, tempCode, (string)tempCodes[tempCode]);
				}
			}
		}

		private void ReplaceCode(DataRow dr, string key, string oldCode, string newCode)
		{
			// Item and Hypothesis codes appear as function arguments and need the expression
			// parser. Every other key is matched as a quoted key,code pair.
			if(key == Key_Item)
			{
				ReplaceItemCode(dr, key, oldCode, newCode);
			}
			else if(key == Key_Hypothesis)
			{
				ReplaceHypothesisCode(dr, key, oldCode, newCode);
			}
			else
			{
				ReplaceArchiveCode(dr, key, oldCode, newCode);
			}
		}

		private void ReplaceArchiveCode(DataRow obj, string key, string oldCode, string newCode)
		{
			this.Transaction.Open();
			try
			{
				DataTable dt = GetObjectTable(obj);

				foreach(DataRow drExpr in dt.Rows)
				{
					SqlCommand cmd = this.Transaction.NewCommand();
					cmd.CommandText = 
						"update "+obj[TableName_Field]+ " " + 
						" set "+ obj[CaliberValue_Field] +"=" +
						"replace(" + obj[CaliberValue_Field] + ",@OldText,@NewText)" +
						"  where "+obj[CaliberValue_Field]+" like '%'+@OldText+'%' ";
					// With key Organ and old code 01, the searched text is "Organ","01". Each
					// UPDATE covers the whole table and its WHERE clause limits it to rows that
					// still contain that text. The same statement therefore repeats once per row
					// of dt.
					cmd.Parameters.AddWithValue("@OldText", "\"" + key + "\",\"" + oldCode + "\"");
					cmd.Parameters.AddWithValue("@NewText", "\"" + key + "\",\"" + newCode + "\"");
					cmd.ExecuteNonQuery();
				}
			}
			catch(Exception err)
			{
				throw err;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		/// <summary>
		/// Reads only the expression column of every row in the target table. It is called between
		/// the caller's Open and Close on the same wrapper.
		/// </summary>
		private DataTable GetObjectTable(DataRow obj)
		{
			this.Transaction.Open();
			try
			{
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = 
					"select " + obj[CaliberValue_Field] + " from " +obj[TableName_Field] + "";
				DataTable dt = new DataTable();
				SqlDataAdapter sda = new SqlDataAdapter(cmd);
				sda.Fill(dt);
				return dt;
			}
			catch(Exception err)
			{
				throw err;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		private void ReplaceItemCode(DataRow obj, string key, string oldCode, string newCode)
		{
			this.Transaction.Open();
			try
			{
				DataTable dt = GetObjectTable(obj);

				foreach(DataRow dr in dt.Rows)
				{
					SqlCommand cmd = this.Transaction.NewCommand();
					// A parser is built for each row from the login's expression object.
					// GetFuncList returns the function expressions found in the row's text, and
					// each one's English name chooses the rewrite.
					UFIDA.U8.Framework.Expr.ExpressionParse pExprPar = new UFIDA.U8.Framework.Expr.ExpressionParse(this.GetLoginData().GetExpr());
					System.Collections.ArrayList list = pExprPar.GetFuncList(dr[obj[CaliberValue_Field].ToString()].ToString(), false);
					foreach(string funcExpression in list)
					{
						string enumFuncName = pExprPar.GetFuncENGName(pExprPar.GetFunctionNameByFunctionExpression(funcExpression)).ToUpper();
						switch(enumFuncName)
						{
							case "GETBG":
								UFIDA.U8.Framework.Expr.BGFunction bgFunction = pExprPar.GetBGFunction(funcExpression);
								// The version argument is quoted unless it equals the fixed
								// literal compared here. For example, version V1 and old code 100
								// give the search text GETBG("V1","100" and the UPDATE then
								// changes every row of the table containing it, not just this one.
								if(bgFunction.VersionCode!="预算版本号")
									bgFunction.VersionCode = "\"" + bgFunction.VersionCode + "\"";
								// The LIKE pattern passes @OldText through dbo.BPM_BM_SpecialChar,
								// while replace uses the raw @OldText.
								cmd.CommandText =
									"update "+obj[TableName_Field] + "  set " +obj[CaliberValue_Field] + " =" + 
									"replace(" + obj[CaliberValue_Field]+ ",@OldText,@NewText)   " +
									"where "+ obj[CaliberValue_Field] + " like '%'+dbo.BPM_BM_SpecialChar(@OldText)+'%'";
								// Cleared because one command object is reused for every function
								// found in the row.
								cmd.Parameters.Clear();
								cmd.Parameters.AddWithValue("@OldText", "GETBG(" + bgFunction.VersionCode + ",\"" + oldCode + "\"");
								cmd.Parameters.AddWithValue("@NewText", "GETBG(" + bgFunction.VersionCode + ",\"" + newCode + "\"");
								cmd.ExecuteNonQuery();
								break;
							case "YSKZSJS":
								cmd.CommandText =
									"update " +obj[TableName_Field]+ "  set " +obj[CaliberValue_Field] + "=" + 
									"replace(" + obj[CaliberValue_Field]+ ",@OldText,@NewText)" +
									"  where "+obj[CaliberValue_Field]+" like '%'+@OldText+'%' ";
								cmd.Parameters.Clear();
								// Only the opening of the call and its first argument are matched,
								// as in YSKZSJS("100" so any later arguments stay untouched.
								cmd.Parameters.AddWithValue("@OldText", "YSKZSJS(\"" + oldCode + "\"");
								cmd.Parameters.AddWithValue("@NewText", "YSKZSJS(\"" + newCode + "\"");
								cmd.ExecuteNonQuery();
								break;
							default:
								break;
						}
					}
				}
			}
			catch(Exception err)
			{
				throw err;
			}
			finally
			{
				this.Transaction.Close();
			}
		}

		private void ReplaceHypothesisCode(DataRow obj, string key, string oldCode, string newCode)
		{
			this.Transaction.Open();
			try
			{
				DataTable dt = GetObjectTable(obj);

				foreach(DataRow dr in dt.Rows)
				{
					SqlCommand cmd = this.Transaction.NewCommand();
					UFIDA.U8.Framework.Expr.ExpressionParse pExprPar = new UFIDA.U8.Framework.Expr.ExpressionParse(this.GetLoginData().GetExpr());
					System.Collections.ArrayList list = pExprPar.GetFuncList(dr[obj[CaliberValue_Field].ToString()].ToString(), false);
					foreach(string funcExpression in list)
					{
						string enumFuncName = pExprPar.GetFuncENGName(pExprPar.GetFunctionNameByFunctionExpression(funcExpression)).ToUpper();
						switch(enumFuncName)
						{
							// For hypothesis codes only YSJSV calls are rewritten; other functions
							// in the expression are left as they are.
							case "YSJSV":
								cmd.CommandText =
									"update "+obj[TableName_Field]+ "  set " +obj[CaliberValue_Field] + "=" + 
									"replace(" + obj[CaliberValue_Field]+ ",@OldText,@NewText)" +
									"  where "+obj[CaliberValue_Field]+" like '%'+@OldText+'%' ";
								cmd.Parameters.Clear();
								cmd.Parameters.AddWithValue("@OldText", "YSJSV(\"" + oldCode + "\"");
								cmd.Parameters.AddWithValue("@NewText", "YSJSV(\"" + newCode + "\"");
								cmd.ExecuteNonQuery();
								break;
							default:
								break;
						}
					}
				}
			}
			catch(Exception err)
			{
				throw err;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
	}

	public class UpdateCellCodeAccess : UpdateCodeBase, IUpdateCode
	{
		public UpdateCellCodeAccess(LoginData objLogin, TransactionWrapper tran) : base(objLogin, tran)
		{
		}

		/// <summary>
		/// Key and ItemTable are set before UpdateStyleCell because that method reads both of them.
		/// </summary>
		public override void Update(string key, System.Collections.Hashtable table)
		{
			Utility.LogFile.WriteLog("UpdateCellCodeAccess.Update Begin");
			CellStyleUpdate styleUpdate=new CellStyleUpdate(this.GetLoginData(),this.Transaction);
			styleUpdate.Key=key;
			styleUpdate.ItemTable=table;
			styleUpdate.UpdateStyleCell();
			Utility.LogFile.WriteLog("UpdateCellCodeAccess.Update End");
		}
	}
}
