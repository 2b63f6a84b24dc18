/*
 * Loads the consult settings for one function name into a FunctionConsultData object as two
 * tables. BG_FunctionConsult holds the function's own rows, and BG_DefConsult holds the definition
 * rows joined to them by cConsultKey.
 */
namespace SELSARO.U8.Budget.Access
{
	using System.Data;
	using System.Data.OleDb;
	using System.Data.SqlClient;
	using SELSARO.U8.Budget.BO;
	using SELSARO.U8.Budget.SystemFramework;


	public class FunctionConsultAccess : AccessBase
	{


		#region constructor
		public FunctionConsultAccess(LoginData objLogin , TransactionWrapper objTrans):base(objLogin, objTrans)
		{

		}

		#endregion
		public SELSARO.U8.Budget.BO.FunctionConsultData GetFunctionConsultDataByFuncName(string sFuncName)
		{
			base.Transaction.Open();

			SqlCommand cmd = base.Transaction.NewCommand();
			
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "select * from Bg_FunctionConsult where cFuncName=@cFuncName order by iorder";
			// A null name is sent as an empty string.
			cmd.Parameters.Add("@cFuncName", SqlDbType.NVarChar).Value = sFuncName ?? string.Empty;
			FunctionConsultData vFunctionConsultData = new FunctionConsultData();

			using(SqlDataAdapter da = new SqlDataAdapter(cmd))
			{
				da.Fill(vFunctionConsultData,"BG_FunctionConsult");
			}
            // Because the WHERE filters on a Bg_FunctionConsult column, the right outer join keeps
            // only definition rows that match this function's consult keys. DISTINCT removes
            // duplicate rows.
            string sql = "SELECT DISTINCT  dbo.Bg_FunctionConsult.cConsultKey as cConsultKey, dbo.Bg_DefConsult.cName as cName,  dbo.Bg_DefConsult.cValue as cValue,dbo.bg_defconsult.cKey as cKey, dbo.Bg_DefConsult.iOrder as iOrder FROM dbo.Bg_FunctionConsult RIGHT OUTER JOIN\tdbo.Bg_DefConsult ON \tdbo.Bg_FunctionConsult.cConsultKey = dbo.Bg_DefConsult.cConsultKey WHERE (dbo.Bg_FunctionConsult.cFuncName = @cFuncName) ORDER BY dbo.Bg_FunctionConsult.cConsultKey, dbo.Bg_DefConsult.iOrder";
			using(SqlDataAdapter da1 = new SqlDataAdapter(cmd))
			{
				// The second adapter reuses the same command object, keeping its @cFuncName
				// parameter and changing only the SQL text.
				da1.SelectCommand.CommandText = sql;
				da1.Fill(vFunctionConsultData,"BG_DefConsult");
			}    

			base.Transaction.Close();
			return vFunctionConsultData;
		}

	}
}
