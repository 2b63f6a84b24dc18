/*
 * Releases budget versions, cancels releases and checks whether a version may be released, each
 * through a stored procedure that gets the version code and a form type; isInput picks InputForm
 * or InputChg. Every public method opens the shared Transaction and closes it in finally. Release
 * and cancel also begin a transaction, then commit or roll back. Errors caught here become a false
 * return with the exception message in ShareString. GetExecuteVersion instead lets errors
 * propagate; it lists versions that have forms in state 4 for the form type set through FormType.
 */
namespace SELSARO.U8.Budget.Access{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using SELSARO.U8.Budget.BO;
	using SELSARO.U8.Budget.SystemFramework.Resources;
	using SELSARO.U8.Budget.SystemFramework;
	
	public class MakingReleaseAccess : AccessBase{
		private SqlDataAdapter da;
		private SqlCommand cmd;
		/// <summary>
		/// This form type is used only by GetExecuteVersion. It defaults to InputForm and is
		/// changed through the write-only FormType property.
		/// </summary>
		private BGEnum.FormType formType = BGEnum.FormType.InputForm;

		public MakingReleaseAccess(LoginData objLogin, TransactionWrapper objTrans): base(objLogin, objTrans){
		}

		public bool ReleaseBudget(string versionCode,bool isInput){			
			try{
				//准备数据
				Transaction.Open();
				
				cmd = Transaction.NewCommand();

                Transaction.Begin();   

				cmd.CommandText = "[BG_MK_ReleaseBudget]";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				if(isInput)
					cmd.Parameters.AddWithValue("@formType",Convert.ToInt32(BGEnum.FormType.InputForm));
				else
					cmd.Parameters.AddWithValue("@formType",Convert.ToInt32(BGEnum.FormType.InputChg));
				// Only a count of exactly zero rolls back. Any other value commits, including the
				// -1 that ExecuteNonQuery returns when the procedure reports no row count.
				if (cmd.ExecuteNonQuery() == 0){
					Transaction.RollBack();
					ShareString = BudgetResMgr.GetResString("Making.5555");
					return false;
				} else {
                    Transaction.Commit(); 
					return true;
				}						
			} catch(Exception ex){
                ShareString = ex.Message;
                Transaction.RollBack(); 
				return false;
			} finally{
				Transaction.Close();
			}
		}

		public bool CancelRelease(string versionCode, bool isInput){
			try{
				//准备数据
				Transaction.Open();
				cmd = Transaction.NewCommand();
                Transaction.Begin();   
				cmd.CommandText = "[BG_MK_ReleaseCancel]";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				if(isInput)
					cmd.Parameters.AddWithValue("@formType",Convert.ToInt32(BGEnum.FormType.InputForm));
				else
					cmd.Parameters.AddWithValue("@formType",Convert.ToInt32(BGEnum.FormType.InputChg));
				// Unlike ReleaseBudget, a zero count here rolls back without setting ShareString.
				if (cmd.ExecuteNonQuery() == 0){
                    Transaction.RollBack();
					return false;
				} else {
                    Transaction.Commit(); 
					return true;
				}						
			} catch(Exception ex){
                ShareString = ex.Message;
                Transaction.RollBack(); 
			    return false;
			} finally{
				Transaction.Close();
			}
		}

		public DataTable GetExecuteVersion(){
			DataTable dt = new DataTable();

			try {
				//准备数据
				Transaction.Open();
				cmd = Transaction.NewCommand();
                cmd.CommandText = @"SELECT DISTINCT BG_Version.cVersionCode, BG_Version.cVersionName
FROM BG_FormData INNER JOIN
	BG_Version ON 
	BG_FormData.cVersionCode = BG_Version.cVersionCode
WHERE (BG_FormData.iState = 4)";

				// The numeric value of formType is appended to the SQL text, so only versions that
				// have forms of that type in state 4 are listed.
				cmd.CommandText += " AND iFormType = " + Convert.ToInt16(formType);

                da = new SqlDataAdapter();
				da.SelectCommand = cmd;
				da.Fill(dt);
                
				return dt;
			} finally {
				Transaction.Close();
			}
		}

		public bool ReleaseCheck(string versionCode,bool isInput){
			DataSet ds = new DataSet();
			da = new SqlDataAdapter();
			try{
				//准备数据
				Transaction.Open();
				
				cmd = Transaction.NewCommand();
				cmd.CommandText = "[BG_MK_ReleaseCheck]";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@versionCode",versionCode);
				if(isInput)
					cmd.Parameters.AddWithValue("@formType",Convert.ToInt32(BGEnum.FormType.InputForm));
				else
					cmd.Parameters.AddWithValue("@formType",Convert.ToInt32(BGEnum.FormType.InputChg));

				da.SelectCommand = cmd;
				da.Fill(ds);

				// Any row returned by the check procedure blocks the release, and the rows
				// themselves are listed in the message.
				if (ds.Tables[0].Rows.Count > 0) {
					string strDepts = "";

					// Each row is expected to carry three columns. Any other shape yields only the
					// generic message, with no row details.
					if (ds.Tables[0].Columns.Count != 3) {
						ShareString = BudgetResMgr.GetResString("Making.5001");

						return false;
					}

					// Each row appends a new line of the form [first column] followed by the
					// second column; the third column is not shown.
					for (int i=0; i < ds.Tables[0].Rows.Count; i++) {
						strDepts += "\r\n[" + ds.Tables[0].Rows[i][0].ToString() + "]"
							+ ds.Tables[0].Rows[i][1].ToString();
					}
					ShareString = BudgetResMgr.GetResString("Making.5001") + strDepts;
					return false;
				}
				return true;
			} catch(Exception ex){
				ShareString = ex.Message;
				return false;
			} finally{
				Transaction.Close();
			}
		}

		# region Property
		public BGEnum.FormType FormType {
			set {
				formType = value;
			}
		}
		#endregion
	}
}
