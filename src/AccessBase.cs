/*
 * Base for data-access classes: it passes login and transaction data, or a connection string, to
 * TransactionBase, and adds a helper that escapes text for a quoted SQL LIKE pattern.
 */
namespace SELSARO.U8.Budget.Access {
    using System;
    using System.Data.SqlClient;
    using SELSARO.U8.Budget.BO;
    using SELSARO.U8.Budget.SystemFramework;

    public class AccessBase : TransactionBase,IDisposable {
        public AccessBase(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans) {
        }

        public AccessBase(string connStr) : base(connStr) {
        }

        public void Dispose() {
        }

		/// <summary>
		/// ‘[’->[[] ;   ‘_’->[_]  ;   '%'->[%] ;   ''' -> ''
		/// </summary>
		public string ReplaceSqlWildcard(string strSql){  
			// Brackets are escaped first; otherwise the brackets added by the next two steps would
			// be escaped again, so '%' would end up as '[[]%]'.
			strSql=strSql.Replace("[","[[]");
			strSql=strSql.Replace("%","[%]");
			strSql=strSql.Replace("_","[_]");

			strSql=strSql.Replace("'","''");


			return strSql;
		}
    }
}
