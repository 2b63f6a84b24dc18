/*
 * Reads and writes rows of table BG_FormOrganItem, each tying a form code, an organ code and an
 * item code to a bShow flag. Query methods build parameterized SELECT commands and map each row
 * through BindFormOrganItem into a FormOrganItemCollection. Write methods reuse cached INSERT,
 * UPDATE and DELETE commands inside a Transaction.Begin/Commit block, with RollBack on any
 * exception. Every public method brackets its work with Transaction.Open and Transaction.Close.
 * SnyChcFormOrgan works out which form-organ pairs to add or drop and passes them to
 * UpdateByFormOrgan, which turns each added pair into one row per item of the form's content.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using static SELSARO.U8.Budget.BO.BGEnum;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// ‘§À„÷∆µ•÷–º‰±ÌFormOrganItem Ω”ø⁄¿‡		
    /// </summary>
    public class FormOrganItemAccess:AccessBase
    {
        #region ◊÷∂Œ≤Œ ˝
        /// <summary>
        /// Parameter names used both inside the SQL text and as keys into Parameters[...] when
        /// callers set values, so each name must match in both places.
        /// </summary>
        private const string cPKID_Parm     = "@cPKID";         // ÷˜º¸
        private const string cFormCode_Parm = "@cFormCode";     // ±Ì»ŸÊ±‡¬Î
        private const string cOrganCode_Parm= "@cOrganCode";    // ‘§À„µ•Œª±‡¬Î
        private const string cItemCode_Parm = "@cItemCode";     // œÓƒø±‡¬Î
        private const string bShow_Parm     = "@bShow";         // ÷∆µ•ƒ⁄»›ƒ¨»œ∂‡∏ˆ

        /// <summary>
        /// Column names used in the SQL text and as reader keys in BindFormOrganItem.
        /// </summary>
        private const string cPKID_Field    = "cPKID";          // ÷˜º¸
        private const string cFormCode_Field= "cFormCode";      // ±Ì»ŸÊ±‡¬Î
        private const string cOrganCode_Field="cOrganCode";     // ‘§À„µ•Œª±‡¬Î
        private const string cItemCode_Field= "cItemCode";      // œÓƒø±‡¬Î
        private const string bShow_Field    = "bShow";          // ÷∆µ•ƒ⁄»›ƒ¨»œ∂‡∏ˆ
        #endregion
        ///<summary>
        /// FormOrganItem √ø“ª∏ˆÌÿ”–µƒSqlCommand ∂‘œÛ
        ///</summary>
        private SqlCommand mLoadCmd   = null;   //select cmd
        /// <summary>
        /// The commands from GetLoadCmd, GetInsertCmd, GetDeleteCmd, GetUpdateCmd and
        /// GetDeleteCmdByFormAndOrgan are kept and reused across calls; the other fields are
        /// overwritten with a new command on every call.
        /// </summary>
        private SqlCommand mSelectCmd = null;   //select cmd
        private SqlCommand mInsertCmd = null;   //insert cmd
        private SqlCommand mDeleteCmd = null;   //delete cmd
        /// <summary>
        /// Holds the delete that matches on form and organ only, removing every item row of that
        /// pair.
        /// </summary>
        private SqlCommand mDeleteCmd1 = null;  //delete cmd
        private SqlCommand mUpdateCmd = null;   //update cmd
        /// <summary>
        /// These query commands carry their parameter values from creation, so they are rebuilt
        /// each time instead of being reused.
        /// </summary>
        private SqlCommand mLoadFormCmdbyFormCode = null;		//loadby cmd
        private SqlCommand mLoadFormCmdbyOrganCode = null;		//loadby cmd
        private SqlCommand mLoadCmdbyFormOrganCode = null;		//loadby cmd
        private SqlCommand mAllLoadFormCmdbyOrganCode = null;	//loadby cmd
        private SqlCommand mLoadCmdByFormOrganItemCode = null;  //loadby

        #region ππ‘Ï∫Ø ˝
        /// <summary>
        /// ππ‘Ï∫Ø ˝
        /// </summary>
        /// <param name="objLogin">µ±«∞µ«¬º”√ªß</param>
        /// <param name="objTrans">ÃÌº”SqlCommand µƒøÈ◊”</param>
        public FormOrganItemAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans)
        {
        }
        #endregion
        #region ◊º±∏SqlCommand
        private SqlCommand GetLoadCmd()
        {
            // && binds tighter than ||, so the command is rebuilt when it was never built, or when
            // it was built with no transaction while Transaction now has one; a command made
            // outside a transaction is thus recreated to join it.
            if(mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                string strSQL     = "select ";
                strSQL += cPKID_Field                                   + ",";
                strSQL += cFormCode_Field                                + ",";
                strSQL += cOrganCode_Field         + ",";	
                strSQL += cItemCode_Field					+ ",";
                strSQL += bShow_Field 					+ ",";
                // Remove drops the trailing comma, giving "select
                // cPKID,cFormCode,cOrganCode,cItemCode,bShow from BG_FormOrganItem order by
                // cPKID".
                strSQL  = strSQL.Remove(strSQL.Length - 1,1) + " from BG_FormOrganItem order by cPKID";
                mLoadCmd.CommandText = strSQL;
            }
            return mLoadCmd;
        }

        /// <summary>
        /// ≤È—Ø∑˚∫œ÷∏∂®ƒ⁄»›±Ì»Ê µ±÷––Ë“™ œ‘ æµƒ œÓƒø¡–±Ì
        /// </summary>
        /// <param name="formCode">ƒ⁄»›±Ì»Ê ±‡¬Î</param>
        /// <returns>÷¥––«ÈøˆSQLCommads ∂‘œÛ</returns>
        private SqlCommand GetLoadCmdbyFormCode(string formCode)
        {
            // Built anew each call, and the form code is bound right away with AddWithValue
            // instead of being set later by the caller.
            mLoadFormCmdbyFormCode = Transaction.NewCommand();
            mLoadFormCmdbyFormCode.CommandType = CommandType.Text;
            string strSQL     = "select ";
            strSQL					+= " * ";
            strSQL                  += " from BG_FormOrganItem ";
            // Rows come grouped by organ code; BShow DESC puts shown rows (1) before hidden rows
            // (0) within an organ, then item code orders the rest.
            strSQL					+= " where cFormCode = " + cFormCode_Parm + " order by cOrganCode, BShow DESC, cItemCode";
            mLoadFormCmdbyFormCode.CommandText = strSQL;
            // A null formCode becomes an empty string, so it matches only rows whose cFormCode is
            // empty.
            mLoadFormCmdbyFormCode.Parameters.AddWithValue(cFormCode_Parm, formCode ?? string.Empty);
            return mLoadFormCmdbyFormCode;
        }

        /// <summary>
        /// ≤È—Ø∑˚∫œ÷∏∂®µ•Œªµÿµ„µƒƒ⁄»›±Ì»Êµƒ ˝æ›
        /// </summary>
        /// <param name="organCode">µ•ŒªµÿµÁ±‡¬Î</param>
        /// <returns>÷¥––«ÈøˆSQLCommads ∂‘œÛ</returns>
        private SqlCommand GetLoadCmdbyOrganCode(string organCode)
        {
            mLoadFormCmdbyOrganCode = Transaction.NewCommand();
            mLoadFormCmdbyOrganCode.CommandType = CommandType.Text;
            string strSQL     = "select ";
            strSQL					+= " * ";
            strSQL                  += " from BG_FormOrganItem ";
            // Exact match on the organ code; rows come back ordered by form code only.
            strSQL					+= " where cOrganCode = " + cOrganCode_Parm + " order by cFormCode";
            mLoadFormCmdbyOrganCode.CommandText = strSQL;
            // A null organCode becomes an empty string and matches only rows with an empty
            // cOrganCode.
            mLoadFormCmdbyOrganCode.Parameters.AddWithValue(cOrganCode_Parm, organCode ?? string.Empty);
            return mLoadFormCmdbyOrganCode;
        }

        /// <summary>
        /// «È¿‡À∆µÿ≤È—ØfromÀƒ≈”µ•Œª ˝æ›
        /// </summary>
        /// <param name="organCode">√ø“ª∏ˆ±Ì…Ëƒ⁄»›</param>
        /// <returns></returns>
        private SqlCommand GetAllLoadCmdbyOrganCode(string organCode)
        {
            mAllLoadFormCmdbyOrganCode = Transaction.NewCommand();
            mAllLoadFormCmdbyOrganCode.CommandType = CommandType.Text;
            string strSQL     = "select ";
            strSQL					+= " * ";
            strSQL                  += " from BG_FormOrganItem ";
            // Prefix match: organCode "01" matches "01", "0102" and "010305" but not "1001"; a
            // null or empty organCode matches every row. A % or _ inside organCode also acts as a
            // LIKE wildcard.
            strSQL    += " where cOrganCode like " + cOrganCode_Parm + " + '%' order by cFormCode, cOrganCode, BShow DESC, cItemCode";
            mAllLoadFormCmdbyOrganCode.CommandText = strSQL;
            mAllLoadFormCmdbyOrganCode.Parameters.AddWithValue(cOrganCode_Parm, organCode ?? string.Empty);
            return mAllLoadFormCmdbyOrganCode;
        }

        /// <summary>
        /// ∏˘æ›æﬂÃÂµƒ±Ì…ÌƒÍ∂»°¢µ•ŒªªÒ»°±£¥ÊµÕ—ŒÃÌº”»∑”¶‘ˆº”µƒ≤„º∂
        /// </summary>
        /// <param name="cFormCode">±Ì…ÌƒÍ∂»µ•æ›ø«»ŸÊ±‡¬Î</param>
        /// <param name="cOrganCode">‘§À„µ•ŒªµÿµÁ±‡¬Î</param>
        /// <returns></returns>
        private SqlCommand GetLoadCmdbyFormOrganCode(string cFormCode,string cOrganCode)
        {
            mLoadCmdbyFormOrganCode = Transaction.NewCommand();
            mLoadCmdbyFormOrganCode.CommandType = CommandType.Text;
            string strSQL     = "select ";
            strSQL            += " * ";
            strSQL            += " from BG_FormOrganItem ";
            strSQL += " where cFormCode=" + cFormCode_Parm;
            // Exact form code plus the same organ-code prefix match, so the result holds the organ
            // and every code that starts with it.
            strSQL += " and cOrganCode like " + cOrganCode_Parm + " + '%' order by cOrganCode, BShow DESC, cItemCode";
            mLoadCmdbyFormOrganCode.CommandText = strSQL;
            mLoadCmdbyFormOrganCode.Parameters.AddWithValue(cFormCode_Parm, cFormCode ?? string.Empty);
            mLoadCmdbyFormOrganCode.Parameters.AddWithValue(cOrganCode_Parm, cOrganCode ?? string.Empty);
            return mLoadCmdbyFormOrganCode;
        }

        /// <summary>
        /// ª˘”⁄±Ì…Ì°¢∏˘µÿµ„°¢œÓƒø≤È—Ø∂‘”¶µƒª ¬µµ’ ˝æ›
        /// </summary>
        /// <param name="formCode"> ¬µµµ±Ã‚°¢…Ã∆∑¡œ±Ì</param>
        /// <param name="organCode">÷∆µ•¥˙¬Î</param>
        /// <param name="itemCode">œÓƒø¥˙¬Î</param>
        /// <returns></returns>
        private SqlCommand GetLoadCmdbyFormOrganItemCode(string formCode,string organCode,string itemCode)
        {
            // Exact match on all three codes; IsExists only checks whether this returns any row.
            mLoadCmdByFormOrganItemCode = Transaction.NewCommand();
            mLoadCmdByFormOrganItemCode.CommandType = CommandType.Text;
            string strSQL     = "select ";
            strSQL            += " * ";
            strSQL            += " from BG_FormOrganItem ";
            strSQL += " where cFormCode=" + cFormCode_Parm;
            strSQL += " and cOrganCode =" + cOrganCode_Parm;
            strSQL += " and cItemCode =" + cItemCode_Parm;
            mLoadCmdByFormOrganItemCode.CommandText = strSQL;
            mLoadCmdByFormOrganItemCode.Parameters.AddWithValue(cFormCode_Parm, formCode ?? string.Empty);
            mLoadCmdByFormOrganItemCode.Parameters.AddWithValue(cOrganCode_Parm, organCode ?? string.Empty);
            mLoadCmdByFormOrganItemCode.Parameters.AddWithValue(cItemCode_Parm, itemCode ?? string.Empty);
            return mLoadCmdByFormOrganItemCode;
        }

        private SqlCommand GetInsertCmd()
        {
            // Same rebuild rule as GetLoadCmd; once built, callers set the four parameter values
            // before each ExecuteNonQuery.
            if(mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;
                // cPKID is not in the column list, so this insert never supplies the key.
                string strSQL     = "insert into BG_FormOrganItem(";
                strSQL += cFormCode_Field                                + ",";
                strSQL += cOrganCode_Field         + ",";	
                strSQL += cItemCode_Field					+ ",";
                strSQL += bShow_Field 					+ ",";
                // After the trailing comma is removed: "insert into
                // BG_FormOrganItem(cFormCode,cOrganCode,cItemCode,bShow)
                // values(@cFormCode,@cOrganCode,@cItemCode,@bShow)".
                strSQL  = strSQL.Remove(strSQL.Length - 1,1) + ") values(";
                strSQL += cFormCode_Parm 					+ ",";
                strSQL += cOrganCode_Parm          + ",";
                strSQL += cItemCode_Parm 					+ ",";
                strSQL += bShow_Parm 					+ ",";
                strSQL  = strSQL.Remove(strSQL.Length-1,1) + ")";
                mInsertCmd.CommandText = strSQL;
                // Sizes 10, 18 and 20 bound the form, organ and item codes; a longer string value
                // is cut to that size when sent.
                mInsertCmd.Parameters.Add(cFormCode_Parm,SqlDbType.NVarChar,10);
                mInsertCmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,18);
                mInsertCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,20);
                mInsertCmd.Parameters.Add(bShow_Parm,SqlDbType.Bit);
            }
            return mInsertCmd;
        }

        private SqlCommand GetDeleteCmd()
        {
            if(mDeleteCmd == null || mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;
                // Deletes rows matching all three codes; a triple with no row affects zero rows
                // and raises no error.
                string strSQL     = "Delete from BG_FormOrganItem where ";
                strSQL += " cFormCode=" + cFormCode_Parm + " and cOrganCode=" + cOrganCode_Parm;
                strSQL += " and " + cItemCode_Field + "=" + cItemCode_Parm;
                mDeleteCmd.CommandText = strSQL;
                mDeleteCmd.Parameters.Add(cFormCode_Parm,SqlDbType.NVarChar,10);
                mDeleteCmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,18);
                mDeleteCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,20);
            }
            return mDeleteCmd;
        }

        private SqlCommand GetUpdateCmd()
        {
            if(mUpdateCmd == null || mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mUpdateCmd = Transaction.NewCommand();
                mUpdateCmd.CommandType = CommandType.Text;
                // Changes only bShow on rows matching all three codes; when no row matches,
                // nothing is inserted.
                string strSQL     = "Update BG_FormOrganItem set " + bShow_Field + "=" + bShow_Parm + " where ";
                strSQL += " cFormCode=" + cFormCode_Parm + " and cOrganCode=" + cOrganCode_Parm;
                strSQL += " and cItemCode=" + cItemCode_Parm;
                mUpdateCmd.CommandText = strSQL;
                mUpdateCmd.Parameters.Add(cFormCode_Parm,SqlDbType.NVarChar,10);
                mUpdateCmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,18);
                mUpdateCmd.Parameters.Add(cItemCode_Parm,SqlDbType.NVarChar,20);
                mUpdateCmd.Parameters.Add(bShow_Parm,SqlDbType.Bit);
            }
            return mUpdateCmd;
        }
        
        /// <summary>
        /// ∏˘æ›±Ì…Ì«Î«Û°¢µ•Œª«Î«Ûµƒ¡Ω∏ˆ∫œ“ª‘ˆº”≤„º∂µƒ≤È—Ø°¢÷¥––
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetSelectCmdByFormAndOrgan(string cFormCode,string cOrganCode)
        {
            // Same filter as GetLoadCmdbyFormOrganCode (form code plus organ-code prefix) but with
            // no ORDER BY, so row order is up to the server.
            mSelectCmd = Transaction.NewCommand();
            mSelectCmd.CommandType = CommandType.Text;
            string strSQL     = "Select * from BG_FormOrganItem where ";	
            strSQL += " cFormCode=" + cFormCode_Parm + " and cOrganCode like " + cOrganCode_Parm + " + '%'";
            mSelectCmd.CommandText = strSQL;
            mSelectCmd.Parameters.AddWithValue(cFormCode_Parm, cFormCode ?? string.Empty);
            mSelectCmd.Parameters.AddWithValue(cOrganCode_Parm, cOrganCode ?? string.Empty);
            return mSelectCmd;
        }
                
        /// <summary>
        /// ª˘”⁄±Ì…Ì°¢µ•Œª±Íº«°¢œÓƒø±Íº«…æ≥˝FormOrganItem≤„º∂µƒSQLcommand
        /// </summary>
        /// <returns></returns>
        private SqlCommand GetDeleteCmdByFormAndOrgan()
        {
            // Rebuilt under the same rule as the other cached commands.
            if(mDeleteCmd1 == null || mDeleteCmd1.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mDeleteCmd1 = Transaction.NewCommand();
                mDeleteCmd1.CommandType = CommandType.Text;
                string strSQL     = "Delete from BG_FormOrganItem where ";
                // With no item-code condition, this removes every item row of the given form and
                // organ pair.
                strSQL += " cFormCode=" + cFormCode_Parm + " and cOrganCode=" + cOrganCode_Parm;
                mDeleteCmd1.CommandText = strSQL;
                mDeleteCmd1.Parameters.Add(cFormCode_Parm,SqlDbType.NVarChar,10);
                mDeleteCmd1.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,18);
            }
            return mDeleteCmd1;
        }
        #endregion
        #region ∂‘Data Accessæ‰±˙µƒÀ˘”––Ë“™⁄¶¿ÌµƒBusiness Objects Ω¯––Module”≥Ë≥
        ///<summary>
        ///≈⁄÷√“ı æœÓ÷∏∂®µ•ŒªÀ˘”–±Ì—°‘Ò–Ë“™»´≤øœ‘ æ
        ///</summary>
        ///<returns>
        ///FormOrganItem ÷∏∂®µ•ŒªÀ˘”–±Ì—°‘Ò–Ë“™œÓƒø
        /// </returns>
        public FormOrganItemCollection GetFormOrganItems()
        {
            // Open comes before any command runs, and Close in finally runs on both the success
            // and the exception path.
            Transaction.Open();
            try
            {
                FormOrganItemCollection rstValue = new FormOrganItemCollection();
                // Returns the whole table in cPKID order.
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while(dr.Read())
                {
                    rstValue.Add(BindFormOrganItem(dr));
                }
                dr.Close();
                return rstValue;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// ∏˘æ›ƒ⁄»›±Ì»Êªÿ»°“ª∏ˆƒ⁄»›±Ì»ÊŒ™¡Ÿµƒ¥Ê‘⁄µƒ“ª»∫ ˝æ›
        /// </summary>
        /// <param name="formCode">ƒ⁄»›±Ì»Ê ±‡¬Î</param>
        /// <returns></returns>
        public FormOrganItemCollection GetFormOrganItemByForm(string formCode)
        {
            // Same read pattern as GetFormOrganItems, filtered to one form code.
            Transaction.Open();
            try
            {
                FormOrganItemCollection rstValue = new FormOrganItemCollection();
                SqlDataReader dr = GetLoadCmdbyFormCode(formCode).ExecuteReader();
                while(dr.Read())
                {
                    rstValue.Add(BindFormOrganItem(dr));
                }
                dr.Close();
                return rstValue;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// ∏˘æ›µ•ŒªªÿµÁªÒ»°µ•Œª≤Œøºµƒƒ⁄»›±Ì»Êµƒ ˝æ›
        /// </summary>
        /// <param name="organCode">µ•ŒªµÿµÁ±‡¬Î</param>
        /// <returns></returns>
        public FormOrganItemCollection GetFormOrganItemByOrgan(string organCode)
        {
            // Same read pattern, filtered to one exact organ code.
            Transaction.Open();
            try
            {
                FormOrganItemCollection rstValue = new FormOrganItemCollection();
                SqlDataReader dr = GetLoadCmdbyOrganCode(organCode).ExecuteReader();
                while(dr.Read())
                {
                    rstValue.Add(BindFormOrganItem(dr));
                }
                dr.Close();
                return rstValue;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// ƒ⁄»›±Ì»ÊÀ˘”–∑÷µ•Œª§£»°µ•Œª÷∆µ•ƒ⁄»›≤È—Ø¿¥”√£¨««ÈøˆæﬂÃÂ≤È—ØÕ¨“ª±Ì…Ìƒ⁄»›
        /// £®∏¥∫» ˝æ›£©–Ë“™π≤”√µƒÃÌº”»∑”¶‘ˆº”Ãÿ”–œÓƒø¡–±Ì£¨÷§ÀùÕ≥º∆
        /// </summary>
        /// <param name="organCode">∞¸∫¨¡ÀÃÌº”»∑”¶‘ˆº”µƒœÓƒø¡–±Ì÷∏∂®µƒƒ⁄»›±Ì»ÊŒ™µ•ŒªµƒœÓƒø¡–±Ì</param>
        /// <returns></returns>
        public FormOrganItemCollection GetAllFormOrganItemByOrgan(string organCode)
        {
            // Same read pattern, returning the organ and every organ code that starts with it,
            // across all forms.
            Transaction.Open();
            try
            {
                FormOrganItemCollection rstValue = new FormOrganItemCollection();
                SqlDataReader dr = GetAllLoadCmdbyOrganCode(organCode).ExecuteReader();
                while(dr.Read())
                {
                    rstValue.Add(BindFormOrganItem(dr));
                }
                dr.Close();
                return rstValue;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// ∏˘æ›²Ùø¥∏˚œÓƒø¬Î∂‘”¶µƒ∂‡æ´µ•æ›’˝‘⁄’‚¿Ô€˘Ŭ◊¥Ã¨Ω¯––≈–∂œ
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="organCode"></param>
        /// <returns></returns>
        public ArrayList GetNeedHideItems(string formCode, string organCode)
        {
            // DelItemCodes collects the result; htItemCodes maps each item code seen to whether
            // any row shows it.
            ArrayList DelItemCodes = new ArrayList();
            Hashtable htItemCodes = new Hashtable();
            Transaction.Open();
            try
            {
                FormOrganItemCollection objCol = new FormOrganItemCollection();
                // Reads the form's rows for organCode and every organ code that starts with it.
                SqlDataReader dr = GetLoadCmdbyFormOrganCode(formCode, organCode).ExecuteReader();
                while(dr.Read())
                {
                    objCol.Add(BindFormOrganItem(dr));
                }
                dr.Close();
                // Example: rows (A,false), (A,true), (B,false) leave A=true and B=false, so only B
                // is returned.
                foreach(FormOrganItem objFormOrganItem in objCol)
                {
                    //±£¥Êœ¬ºØµ•ŒªŒﬁ«Î«Û$FormOrganItem.FormCode$Œ™µ±«∞µ•ŒªÀ˘”–œÓƒø£¨µ˜’˚$FormOrganItem.ItemCode$
                    //…œº∂µ•ŒªŒ™ LIKE $FormOrganItem.OrganCode$%µ√µΩ µº µ•Œªøÿ÷∆œÓƒø£¨$FormOrganItem.BShow$Œ™browµ±«∞µ•Œª ±œ‘ æ∂‡…Ÿ∏ˆœÓƒø
                    //»Áπ˚Œ™ Ωœ‘ æø…≤ŸŒ˜£¨httstate…Ë÷√$FormOrganItem.ItemCode$Œ™false¡Ìurler§°“Âµ•Œª≤ƒ¡œœ¬g–ƒª˙ÕÊigkhle“˝÷√¥Ê‘⁄httstate÷–false
                    if(!htItemCodes.Contains(objFormOrganItem.ItemCode))
                        htItemCodes.Add(objFormOrganItem.ItemCode, false);
                    //»Áπ˚«ÂΩ‚≥˝¬Ú”›±ŒºÏ≤È…œº∂µ•ŒªœÓƒø¬Î£¨»Áπ˚“—¥Ê‘⁄»‘±£¡Ù
                    if(objFormOrganItem.BShow == true)
                        htItemCodes[objFormOrganItem.ItemCode] = true;
                }
                // Item codes still false had no shown row at any matched organ; Hashtable key
                // order is not defined, so the returned list has no set order.
                foreach(string strItemCode in htItemCodes.Keys)
                {
                    if((bool)htItemCodes[strItemCode] == false)
                        DelItemCodes.Add(strItemCode);
                }
                return DelItemCodes;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// ª˘”⁄“ª∏ˆªÚπ‘Ìœ¬Ì‡ºµƒƒ⁄»›±ÌºØ∫œ£¨µ•Œª±Íº«£¨¥”µ•Œªøÿ÷∆±ÌFormOrganItemÀ˘”–Ãÿ”–µƒµ•Œª
        ///  → ¬µµ ˝æ›¡–±Ì£¨Õ¨ ±¥Ú∂œFormOrganItemøÿ÷∆±Ì£¨ªÒµ√œÓƒø√˚≥∆
        /// </summary>
        /// <param name="arrFormCodes">ƒ⁄»›±Ì»Êº∂±Ì’Ë∂‘≥∆µƒ±Ì…Ìƒ⁄»›±Ì»ÊŒ™∏∏º∂ƒ⁄»›≤ªªÿ»°</param>
        /// <param name="organCode">µ•ŒªµƒµÁ±‡¬Î</param>
        /// <returns></returns>
        public FormOrganItemCollection GetDownFormOrganItems(ArrayList arrFormCodes, string organCode)
        {
            // Rows from every form code are appended to one collection; a repeated form code in
            // arrFormCodes adds its rows again, and an empty list returns an empty collection.
            FormOrganItemCollection objCol = new FormOrganItemCollection();
            Transaction.Open();
            try
            {
                foreach(string strFormCode in arrFormCodes)
                {
                    // Each reader is closed before the next form's ExecuteReader, because a
                    // SqlConnection without MARS allows one open reader at a time.
                    SqlDataReader dr = GetSelectCmdByFormAndOrgan(strFormCode, organCode).ExecuteReader();
                    while(dr.Read())
                    {
                        objCol.Add(BindFormOrganItem(dr));
                    }
                    dr.Close();
                }
                return objCol;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
        #endregion

        /// <summary>
        /// ÃÌº”»∑”¶‘ˆº”Ãÿ”–μƒœÓƒø
        /// </summary>
        /// <param name="ht">ºØπ≤£∫FormOrganItem</param>
        /// <returns></returns>
        public bool UpdateState(Hashtable ht)
        {
            // ht must hold ArrayLists of FormOrganItem under the keys "Add" and "Del"; both are
            // read before the transaction begins.
            ArrayList adds = (ArrayList)ht["Add"];
            ArrayList dels = (ArrayList)ht["Del"];
            Transaction.Open();
            // Serializable isolation, and every update in both lists commits together or is rolled
            // back together.
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                foreach(FormOrganItem objFormOrganItem in adds)
                {
                    // Each GetUpdateCmd() call returns the cached command unless the rebuild rule
                    // fires, so the four values and the execute all act on one command object.
                    GetUpdateCmd().Parameters[cFormCode_Parm].Value = objFormOrganItem.FormCode;
                    GetUpdateCmd().Parameters[cOrganCode_Parm].Value = objFormOrganItem.OrganCode;
                    GetUpdateCmd().Parameters[cItemCode_Parm].Value = objFormOrganItem.ItemCode;
                    // Items under "Add" get bShow true; an item with no matching row is left
                    // absent, since this only updates.
                    GetUpdateCmd().Parameters[bShow_Parm].Value = true;
                    GetUpdateCmd().ExecuteNonQuery();
                }
                foreach(FormOrganItem objFormOrganItem in dels)
                {
                    GetUpdateCmd().Parameters[cFormCode_Parm].Value = objFormOrganItem.FormCode;
                    GetUpdateCmd().Parameters[cOrganCode_Parm].Value = objFormOrganItem.OrganCode;
                    GetUpdateCmd().Parameters[cItemCode_Parm].Value = objFormOrganItem.ItemCode;
                    // Items under "Del" get bShow false; their rows stay in the table.
                    GetUpdateCmd().Parameters[bShow_Parm].Value = false;
                    GetUpdateCmd().ExecuteNonQuery();
                }
                Transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// ≈–∂œœÓƒø «∑Ò“—¥Ê‘⁄
        /// </summary>
        /// <param name="formCode">±Ì…Ì</param>
        /// <param name="organCode">µ•Œª</param>
        /// <param name="itemCode">œÓƒø</param>
        /// <returns></returns>
        public bool IsExists(string formCode, string organCode, string itemCode)
        {
            // Has its own Open/Close bracket; Add and UpdateByFormOrgan call it from inside their
            // own transactions.
            Transaction.Open();
            bool bExist = false;
            SqlDataReader dr = null;
            try
            {
                dr = GetLoadCmdbyFormOrganItemCode(formCode, organCode, itemCode).ExecuteReader();
                // Only whether a first row exists matters; the reader is closed without reading
                // further.
                if(dr.Read())
                    bExist = true;
                dr.Close();
                return bExist;
            }
            catch (Exception e)
            {
                if(!dr.IsClosed)
                    dr.Close();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
    
        /// <summary>
        /// ÃÌº”»∑”¶‘ˆº”Ãÿ”–…Ë÷√µƒœÓƒø
        /// </summary>
        /// <param name="adds">ºØπ≤£∫FormOrganItem</param>
        /// <returns></returns>
        public bool Add(ArrayList adds)
        {
            Transaction.Open();
            // Serializable isolation; all inserts in the list commit or roll back together.
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                foreach(FormOrganItem objFormOrganItem in adds)
                {
                    // Triples already in the table are skipped; new ones are inserted with the
                    // item's own BShow value.
                    if(!IsExists(objFormOrganItem.FormCode, objFormOrganItem.OrganCode, objFormOrganItem.ItemCode))
                    {   
                        GetInsertCmd().Parameters[cFormCode_Parm].Value = objFormOrganItem.FormCode;
                        GetInsertCmd().Parameters[cOrganCode_Parm].Value = objFormOrganItem.OrganCode;
                        GetInsertCmd().Parameters[cItemCode_Parm].Value = objFormOrganItem.ItemCode;
                        GetInsertCmd().Parameters[bShow_Parm].Value = objFormOrganItem.BShow;
                        GetInsertCmd().ExecuteNonQuery();
                    }
                }
                Transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// …æ≥˝»∑”¶‘ˆº”Ãÿ”–…Ë÷√µƒœÓƒø
        /// </summary>
        /// <param name="dels">ºØπ≤£∫FormOrganItem</param>
        /// <returns></returns>
        public bool Del(ArrayList dels)
        {
            Transaction.Open();
            // Serializable isolation; every delete in the list commits or rolls back together.
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                foreach(FormOrganItem objFormOrganItem in dels)
                {
                    // Each item removes the row matching its form, organ and item codes.
                    GetDeleteCmd().Parameters[cFormCode_Parm].Value = objFormOrganItem.FormCode;
                    GetDeleteCmd().Parameters[cOrganCode_Parm].Value = objFormOrganItem.OrganCode;
                    GetDeleteCmd().Parameters[cItemCode_Parm].Value = objFormOrganItem.ItemCode;
                    GetDeleteCmd().ExecuteNonQuery();
                }
                Transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// I“¿¿µ∏°ª„∑÷µ•Œªøÿ÷∆≈‰÷√,µºÕ¨≤ΩΩ‚±Êπÿœµ ˝æ›
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="isFormCodeKey"></param>
        /// <param name="keyCode">V”–FormCode∫ÕOrganCode¡Ω÷÷</param>
        public void SnyChcFormOrgan(FormOrganCollection objs, bool isFormCodeKey, string keyCode)
        {
            // Compares the wanted form-organ pairs in objs with the pairs stored for keyCode and
            // applies the difference in one call to UpdateByFormOrgan.
            try
            {
                //‘ˆº”ƒÿŒﬁ≈‰÷√µƒœÓƒø
                Hashtable htAdds = new Hashtable();
                //…æ≥˝“—æ≠≈‰÷√π˝µƒœÓƒø
                Hashtable htDels = new Hashtable();
                // Forms of types InputForm and cBudgetContent are loaded once here and used below
                // to filter the pairs to add.
                FormAccess objAcc = new FormAccess(GetLoginData(),Transaction);		
                FormCollection objCols = objAcc.GetForms(new FormType[] { FormType.InputForm, FormType.cBudgetContent });
                FormOrganItemCollection objHadAcls = new FormOrganItemCollection();
                Hashtable htAcls = new Hashtable();
                Hashtable htHad = new Hashtable();
                
                foreach(FormOrgan objAcl in objs)
                {
                    // Pairs are keyed as "formCode'organCode"; a pair repeated in objs makes
                    // Hashtable.Add throw ArgumentException.
                    htAcls.Add(objAcl.FormCode + "'" + objAcl.OrganCode, "");
                }
                // isFormCodeKey picks whether keyCode is matched as a form code or as an exact
                // organ code.
                if(isFormCodeKey)
                    objHadAcls = GetFormOrganItemByForm(keyCode);
                else
                    objHadAcls = GetFormOrganItemByOrgan(keyCode);
                //¥”µ±«∞ÃÿŒÒµ•ŒªÃÿ”–÷–ª∆µ“≥ˆ◊‘≤ÿ≈‰÷√¿Ô√Ê“—æ≠¥Ê‘⁄µƒœÓƒø
                foreach(FormOrganItem objHadAcl in objHadAcls)
                {
                    // Stored rows are one per item, so this folds them into one key per form-organ
                    // pair.
                    if(!htHad.Contains(objHadAcl.FormCode + "'" + objHadAcl.OrganCode))
                    {
                        htHad.Add(objHadAcl.FormCode + "'" + objHadAcl.OrganCode, "");
                    }
                }

                // Pairs stored but absent from objs are queued for deletion.
                foreach(string strHadKey in htHad.Keys)
                {
                    if(!htAcls.Contains(strHadKey))
                    {
                        if(!htDels.Contains(strHadKey))
                            htDels.Add(strHadKey, "");
                    }
                }
                foreach(string strFormCode in htAcls.Keys)
                {
                    // The form code is everything before the first apostrophe in the key.
                    string strFormCodeTmp = strFormCode.Substring(0, strFormCode.IndexOf("'")); 
                    Form objForm = objCols[strFormCodeTmp];
                    // Pairs whose form is not among the loaded form types are neither added nor
                    // deleted here.
                    if(objForm != null)
                    {
                        // A pair is skipped if it is already stored, or if
                        // objAcc.IsHaveMoreItemGroup returns true for its form.
                        if(htHad.Contains(strFormCode) || objAcc.IsHaveMoreItemGroup(strFormCodeTmp))
                            continue;
                        htAdds.Add(strFormCode, "");
                    }
                }
                // Example: objs holds F1'O1 and F2'O1 and the table holds rows for F1'O1 and
                // F3'O1; then F3'O1 is deleted and F2'O1 is added, if F2 is a loaded form for
                // which IsHaveMoreItemGroup is false.
                UpdateByFormOrgan(htAdds, htDels);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    
        /// <summary>
        /// ¬‰“ªª»•»°≈‰÷√µ•ŒªœÓµ´ª»•»°µ•ŒªøÿµÁ
        /// </summary>
        /// <param name="addItems"></param>
        /// <param name="delItems"></param>
        public void UpdateByFormOrgan(Hashtable addItems, Hashtable delItems)
        {
            Transaction.Open();
            // Begin is called with no isolation level here, unlike Add, Del and UpdateState.
            Transaction.Begin();
            try
            {
                FormAccess objAcc = new FormAccess(GetLoginData(), Transaction);
                foreach(string strKey in addItems.Keys)
                {
                    // Keys split at the first apostrophe: before it is the form code, after it the
                    // organ code.
                    string strFormCode = strKey.Substring(0, strKey.IndexOf("'"));
                    string strOrganCode = strKey.Substring(strKey.IndexOf("'") + 1);
                    
                    // Each item in the form's content becomes a row with bShow true, unless that
                    // triple already exists.
                    FormContent objFormContent = objAcc.GetFormContent(strFormCode);
                    foreach(Item objItem in objFormContent.Items)
                    {
                        //À˘∂‘”¶µƒœÓƒø∏¯”Ë µº µ•ŒªŒƒº˛÷–√Ê≈‰÷√µƒœÓƒøÀ˘”–œ‘ æ√¸…Ë÷√
                        if(!IsExists(strFormCode, strOrganCode, objItem.ItemCode))
                        {
                            GetInsertCmd().Parameters[cFormCode_Parm].Value = strFormCode;
                            GetInsertCmd().Parameters[cOrganCode_Parm].Value = strOrganCode;
                            GetInsertCmd().Parameters[cItemCode_Parm].Value = objItem.ItemCode;
                            GetInsertCmd().Parameters[bShow_Parm].Value = true;
                            GetInsertCmd().ExecuteNonQuery();
                        }
                    }
                }
                foreach(string strKey in delItems.Keys)
                {
                    string strFormCode = strKey.Substring(0, strKey.IndexOf("'"));
                    string strOrganCode = strKey.Substring(strKey.IndexOf("'") + 1);

                    // Deletes every item row of the pair in one statement.
                    GetDeleteCmdByFormAndOrgan().Parameters[cFormCode_Parm].Value = strFormCode;
                    GetDeleteCmdByFormAndOrgan().Parameters[cOrganCode_Parm].Value = strOrganCode;
                    GetDeleteCmdByFormAndOrgan().ExecuteNonQuery();
                }
                // Both the adds and the deletes commit together; any exception rolls all of them
                // back.
                Transaction.Commit();
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// ¬‰“ªª»•»°≈‰÷√»´≤ø≤„º∂ ±µ´ª»•»°µ˜’˚’˚øÿ÷∆≈‰÷√
        /// </summary>
        /// <param name="itemCode"></param>
        public void SnyChcItem(string itemCode)
        {
        }

        private FormOrganItem BindFormOrganItem(SqlDataReader dr)
        {
            FormOrganItem objFormOrganItem = new FormOrganItem();
            // Convert.ToString turns a DBNull column into an empty string, but Convert.ToBoolean
            // on a DBNull bShow throws InvalidCastException.
            objFormOrganItem.PKID = Convert.ToString(dr[cPKID_Field]);
            objFormOrganItem.FormCode = Convert.ToString(dr[cFormCode_Field]);
            objFormOrganItem.OrganCode = Convert.ToString(dr[cOrganCode_Field]);
            objFormOrganItem.ItemCode = Convert.ToString(dr[cItemCode_Field]);
            objFormOrganItem.BShow = Convert.ToBoolean(dr[bShow_Field]);
            return objFormOrganItem;
        }
    }
}
