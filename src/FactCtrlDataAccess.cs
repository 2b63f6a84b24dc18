/*
 * Loads the rows of BG_CtrlFactDatas whose item code starts with a given code and whose target
 * code equals a given one, and returns them in a FactDataStructure dataset. GetFactDataStructure
 * opens Transaction, fills the dataset through the command that GetLoadCmd builds and keeps in
 * mLoadByItemCodeCmd, and then closes Transaction. The kept command is rebuilt only when it is
 * missing or has no transaction while Transaction now reports one. Otherwise later calls just
 * rebind the two parameter values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access {
    public class FactCtrlDataAccess : AccessBase{

        /// <summary>
        /// 执行加载命令的sql命令参数名
        /// </summary>
        private const string cRowID_Parm = "@cRowID";
        private const string cItemCode_Parm = "@cItemCode";
        private const string cTargetCode_Parm = "@cTargetCode";
        private const string cCaliberKey1_Parm = "@cCaliberKey1";
        private const string cCaliberCode1_Parm = "@cCaliberCode1";
        private const string cCaliberKey2_Parm = "@cCaliberKey2";
        private const string cCaliberCode2_Parm = "@cCaliberCode2";
        private const string cCaliberKey3_Parm = "@cCaliberKey3";
        private const string cCaliberCode3_Parm = "@cCaliberCode3";
        private const string cPeriod_Parm = "@cPeriod";
        private const string fPeriod1_Parm = "@fPeriod1";
        private const string fPeriod2_Parm = "@fPeriod2";
        private const string fPeriod3_Parm = "@fPeriod3";
        private const string fPeriod4_Parm = "@fPeriod4";
        private const string fPeriod5_Parm = "@fPeriod5";
        private const string fPeriod6_Parm = "@fPeriod6";
        private const string fPeriod7_Parm = "@fPeriod7";
        private const string fPeriod8_Parm = "@fPeriod8";
        private const string fPeriod9_Parm = "@fPeriod9";
        private const string fPeriod10_Parm = "@fPeriod10";
        private const string fPeriod11_Parm = "@fPeriod11";
        private const string fPeriod12_Parm = "@fPeriod12";
        
        /// <summary>
        /// 执行加载命令的sql命令字段名
        /// </summary>
        private const string cRowID_Field = "cRowID";
        private const string cItemCode_Field = "cItemCode";
        private const string cTargetCode_Field = "cTargetCode";
        private const string cCaliberKey1_Field = "cCaliberKey1";
        private const string cCaliberCode1_Field = "cCaliberCode1";
        private const string cCaliberKey2_Field = "cCaliberKey2";
        private const string cCaliberCode2_Field = "cCaliberCode2";
        private const string cCaliberKey3_Field = "cCaliberKey3";
        private const string cCaliberCode3_Field = "cCaliberCode3";
        private const string cPeriod_Field = "cPeriod";
        private const string fPeriod1_Field = "fPeriod1";
        private const string fPeriod2_Field = "fPeriod2";
        private const string fPeriod3_Field = "fPeriod3";
        private const string fPeriod4_Field = "fPeriod4";
        private const string fPeriod5_Field = "fPeriod5";
        private const string fPeriod6_Field = "fPeriod6";
        private const string fPeriod7_Field = "fPeriod7";
        private const string fPeriod8_Field = "fPeriod8";
        private const string fPeriod9_Field = "fPeriod9";
        private const string fPeriod10_Field = "fPeriod10";
        private const string fPeriod11_Field = "fPeriod11";
        private const string fPeriod12_Field = "fPeriod12";

        //用项目编码和目标编码查询条件
        private SqlCommand mLoadByItemCodeCmd = null;

        public FactCtrlDataAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans) {
        }

        /// <summary>
        /// 获取加载文件的sql命令
        /// </summary>
        /// <param name="ItemCode">项目编码</param>
        /// <param name="TargetCode">目标编码</param>
        /// <returns>加载文件的sql命令</returns>
        private SqlCommand GetLoadCmd(string ItemCode, string TargetCode) {
            // The command is built on the first call. It is built again when the kept one was made
            // with no transaction but Transaction now has one, so a command created outside a
            // transaction is not reused inside it. In every other case the same SqlCommand object
            // is returned, with new values.
            if ((mLoadByItemCodeCmd == null) ||
                (mLoadByItemCodeCmd.Transaction == null &&
                Transaction.IsSqlTransactionExist)) {
                //命令语句
                string strCmdText = "select ";

                // Each column is followed by a comma and the final comma is removed below. The
                // period amount columns are selected after the period.
                strCmdText += "cRowId,";
                strCmdText += cItemCode_Field + ",";
                strCmdText += cCaliberKey1_Field + ",";
                strCmdText += cCaliberCode1_Field + ",";
                strCmdText += cCaliberKey2_Field + ",";
                strCmdText += cCaliberCode2_Field + ",";
                strCmdText += cCaliberKey3_Field + ",";
                strCmdText += cCaliberCode3_Field + ",";
                strCmdText += cTargetCode_Field + ",";
                strCmdText += cPeriod_Field + ",";
                strCmdText += fPeriod1_Field + ",";
                strCmdText += fPeriod2_Field + ",";
                strCmdText += fPeriod3_Field + ",";
                strCmdText += fPeriod4_Field + ",";
                strCmdText += fPeriod5_Field + ",";
                strCmdText += fPeriod6_Field + ",";
                strCmdText += fPeriod7_Field + ",";
                strCmdText += fPeriod8_Field + ",";
                strCmdText += fPeriod9_Field + ",";
                strCmdText += fPeriod10_Field + ",";
                strCmdText += fPeriod11_Field + ",";
                strCmdText += fPeriod12_Field + ",";
                // Strips the single trailing comma left by the last column, so the text reads
                // "...,fPeriod12 from BG_CtrlFactDatas".
                strCmdText = strCmdText.Remove(strCmdText.Length - 1, 1) + " from BG_CtrlFactDatas";
                //加上查询条件
                strCmdText += " where " + cItemCode_Field + " like " + cItemCode_Parm +
                    "+'%' and " + cTargetCode_Field + "=" + cTargetCode_Parm;
                //从事务对象中获得命令对象
                mLoadByItemCodeCmd = Transaction.NewCommand();
                // The where clause built above matches the item code as a prefix: an ItemCode of
                // "1001" selects rows with cItemCode "1001" or "100101". cTargetCode must equal
                // TargetCode exactly.
                mLoadByItemCodeCmd.CommandType = CommandType.Text;
                mLoadByItemCodeCmd.CommandText = strCmdText;
                // Parameters are declared once, with fixed types and sizes: the item code as
                // NVarChar of 20 and the target code as NChar of 8. Only their values change
                // between calls.
                mLoadByItemCodeCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
                mLoadByItemCodeCmd.Parameters.Add(cTargetCode_Parm, SqlDbType.NChar, 8);
            }
            // Values are rebound on every call, including when the kept command is reused, so the
            // returned command always carries the latest ItemCode and TargetCode.
            mLoadByItemCodeCmd.Parameters[cItemCode_Parm].Value = ItemCode;
            mLoadByItemCodeCmd.Parameters[cTargetCode_Parm].Value = TargetCode;
            return mLoadByItemCodeCmd;
        }

        //获取数据流结构
        //获取预算科目和指标编码为条件的结构
        public SELSARO.U8.Budget.BO.Alert.FactDataStructure  GetFactDataStructure(string cItemCode,
            string cTargetCode) {
            // Transaction is opened before the command is requested, because GetLoadCmd checks
            // Transaction.IsSqlTransactionExist and takes its command from Transaction. The
            // finally block closes it whether the fill succeeds or throws.
            Transaction.Open();
            try {
                SELSARO.U8.Budget.BO.Alert.FactDataStructure fdTab = new SELSARO.U8.Budget.BO.Alert.FactDataStructure();
                SqlDataAdapter da = new SqlDataAdapter(GetLoadCmd(cItemCode, cTargetCode));
                // Fill writes into the table named after the dataset's first table, so the
                // selected columns land in that predefined table and not in a new one. An empty
                // result leaves that table with no rows.
                da.Fill(fdTab, fdTab.Tables[0].TableName);
                return fdTab;
            }
            catch (Exception err) {
                // Exceptions go on to the caller after the finally block has closed Transaction.
                throw err;
            }
            finally {
                Transaction.Close();
            }
        }
    }
}
