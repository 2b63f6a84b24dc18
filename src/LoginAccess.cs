/*
 * Wraps one LoginData session object. Login copies the caller's account, year, user, password,
 * date, server and serial onto it and then calls its Login. GetLoginData returns that same
 * instance, so later callers see those values. GetYearListByAccountID queries the session's system
 * database for the years of its account, and ReadKey reads one string value from
 * HKEY_LOCAL_MACHINE.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SELSARO.U8.Budget.SystemFramework;


namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 身份登录数据库访问类
    /// </summary>
    public class LoginAccess
    {
		private LoginData mLogin = null;
        private const string c_Ufsystem = "Ufsystem";//服务器账套数据库，及服务器主数据库名
        private const string c_SQLPass_851 = @"Software\\SelsaRo\\WF\\V8.510\\Login\\";//注册表中记录登录信息的子节点
        private const string c_SQLPass_850 = @"Software\\SelsaRo\\WF\\V8.50\\Login\\";//注册表中记录登录信息的子节点
        private const string c_DBServer_851 = @"Software\\SelsaRo\\WF\\V8.510\\DbServer\\";//注册表中记录账套服务器的子节点
        private const string c_DBServer_850 = @"Software\\SelsaRo\\WF\\V8.50\\DbServer\\";//注册表中记录账套服务器的子节点
        [DllImport("SecuComm.dll",  CharSet = CharSet.Auto)]
        private static extern bool CommEncode([MarshalAs(UnmanagedType.LPStr)]string cSrc,
                                              [MarshalAs(UnmanagedType.LPStr)]StringBuilder cTar);
        
        [DllImport("SecuComm.dll",  CharSet = CharSet.Auto)]
        private static extern bool   CommDecode([MarshalAs(UnmanagedType.LPStr)]string cSrc,
                                        [MarshalAs(UnmanagedType.LPStr)]StringBuilder cTar);

        /// <summary>
        /// Opens the subkey read-only and returns null if the subkey or the value is missing; the
        /// string cast throws if the value is stored as another type, such as a DWORD.
        /// </summary>
        public static string ReadKey(string cKeyPos, string cCommand)
        {
            RegistryKey R = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(cKeyPos);
            string cString = null;
            if (R != null)
                cString =(string) R.GetValue(cCommand);
            return cString;
        }

        /// <summary>
        /// Starts from a fresh LoginData, which Login fills and GetLoginData later hands out.
        /// </summary>
        public LoginAccess()
        {
            mLogin = new LoginData();
        }

		public LoginAccess(LoginData data)
        {
            mLogin = data; 
        }

		/// <summary>
		/// 登录
		/// </summary>
		public bool Login(string pSubId, string pAccId,string pYearId,string pUserId,string pPassword,string pDate,string cSrv,string cSerial)
		{
            // Every field is assigned before the attempt, so the values stay on the shared
            // LoginData even when mLogin.Login returns false or throws.
            mLogin.SubID = pSubId;
            mLogin.AccountID = pAccId;
            mLogin.YearID = pYearId;
            mLogin.UserID = pUserId;
            mLogin.Password = pPassword;
            mLogin.OpDate = pDate;
            mLogin.Server = cSrv;
            mLogin.Serial = cSerial;

		    try
			{
				bool bResult = mLogin.Login();
				return bResult;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public LoginData GetLoginData()
		{
			return mLogin;
		}

		public string GetShareString()
		{
			try
			{
				return mLogin.ShareString;
			}
			catch (Exception e)
			{
				AppException ae = new AppException(e.Message, e.InnerException);
				throw ae;
			}
		}

		public DataSet GetYearListByAccountID()
		{
			try
			{
				// DISTINCT lists each year once, however many UA_Period rows the account has in
				// it; the query runs on the system database connection, not the account one.
				string sql = "SELECT DISTINCT iYear FROM UA_Period WHERE (cAcc_Id = @cAcc_Id)";
				SqlDataAdapter adapter =new SqlDataAdapter(sql, new SqlConnection(mLogin.SysDatabaseConnectionString));
				// A null AccountID is sent as an empty string, because a null value here would be
				// treated as a missing parameter.
				adapter.SelectCommand.Parameters.AddWithValue("@cAcc_Id", mLogin.AccountID ?? "");
				DataSet ds = new DataSet();
				adapter.Fill(ds);
				return ds;
			}
			catch (Exception e)
			{
				AppException ae = new AppException(e.Message, e.InnerException);
				throw ae;
			}
		}

    }
}
