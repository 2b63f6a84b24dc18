using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// Data access for list-style budget forms. Budget rows live in BG_FormBGDatas (numbers) and
    /// BG_FormBGTextDatas (text), and each has per-period list rows in BG_FormListBGDatas.
    /// Execution rows live in BG_FormFactDatas and BG_FormFactTextDatas, with list rows in
    /// BG_FormFactListBGDatas. An execution row reuses the budget row's id, so a cFBDId value is
    /// also used as a cFFDId in the execution tables.
    /// </summary>
    public class MakingListAccess : AccessBase
    {
        public MakingListAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        { }

        /// <summary>
        /// Returns the period type stored for the form's budget rows, or -1 when the form has no
        /// rows or the query fails. On failure the error text is left in ShareString. The union
        /// removes duplicates and only the first row is read, so if a form's rows disagree, the
        /// value returned is whichever row the server yields first.
        /// </summary>
        public int GetPeriodType(string formCode)
        {
            int iPeriodType = -1;
            try
            {
                Transaction.Open();
                string strSql = "";
                strSql += "select iPeriodType from bg_formbgdatas where cFormCode =\'" + SqlEscape(formCode) + "\'";
                strSql += " union select iPeriodType from BG_FormBGTextDatas where cFormCode = \'" + SqlEscape(formCode) + "\'";
                SqlCommand sqlCmd = Transaction.NewCommand();
                sqlCmd.CommandText = strSql;
                sqlCmd.CommandType = CommandType.Text;
                SqlDataReader sdr = sqlCmd.ExecuteReader();
                if (sdr.Read())
                {
                    if (sdr[0] != System.DBNull.Value)
                        iPeriodType = Convert.ToInt32(sdr[0]);
                }
                sdr.Close();
            }
            catch (Exception ex)
            {
                ShareString = ex.Message;
            }
            finally
            {
                Transaction.Close();
            }
            return iPeriodType;
        }

        /// <summary>
        /// Collects each distinct combination of item, target and the three caliber key/code pairs
        /// used by the form's budget rows, across both the numeric and text tables. The keys are
        /// joined with "&lt;&gt;", for example
        /// "I01&lt;&gt;T001&lt;&gt;Organ&lt;&gt;0101&lt;&gt;&lt;&gt;&lt;&gt;&lt;&gt;&lt;&gt;&lt;&gt;".
        /// The values are always empty strings, because only the key set is used.
        /// </summary>
        public Hashtable getBudgetDataConstitute(string formCode)
        {
            Hashtable htBudgetDataConstitute = new Hashtable();

            Transaction.Open();
            SqlCommand sqlCmd = Transaction.NewCommand();
            sqlCmd.CommandType = CommandType.Text;
            string strSql = "";
            strSql += "select cItemCode,cTargetCode,cCaliberKey1,cCaliberCode1,";
            strSql += "cCaliberKey2 ,cCaliberCode2 ,cCaliberKey3 ,cCaliberCode3 from BG_FormBGDatas where cformcode='" + SqlEscape(formCode) + "'";
            strSql += " union select  cItemCode,cTargetCode,cCaliberKey1,cCaliberCode1,";
            strSql += "cCaliberKey2 ,cCaliberCode2 ,cCaliberKey3 ,cCaliberCode3 from BG_FormBGTextDatas where cformcode='" + SqlEscape(formCode) + "'";
            sqlCmd.CommandText = strSql;
            SqlDataReader sdr = sqlCmd.ExecuteReader();
            while (sdr.Read())
            {
                string cItemCode = sdr["cItemCode"].ToString();
                string cTargetCode = sdr["cTargetCode"].ToString();
                string cCaliberKey1 = sdr["cCaliberKey1"].ToString();
                string cCaliberCode1 = sdr["cCaliberCode1"].ToString();
                string cCaliberKey2 = sdr["cCaliberKey2"].ToString();
                string cCaliberCode2 = sdr["cCaliberCode2"].ToString();
                string cCaliberKey3 = sdr["cCaliberKey3"].ToString();
                string cCaliberCode3 = sdr["cCaliberCode3"].ToString();
                string strAll = cItemCode + "<>" + cTargetCode + "<>" + cCaliberKey1
                                + "<>" + cCaliberCode1 + "<>" + cCaliberKey2 + "<>"
                                + cCaliberCode2 + "<>" + cCaliberKey3 + "<>" + cCaliberCode3;
                // The union already removes identical rows. ToString() turns a DBNull into "", so
                // a null column and an empty one give the same key and would otherwise collide
                // here.
                if (!htBudgetDataConstitute.ContainsKey(strAll)) htBudgetDataConstitute.Add(strAll, "");
            }
            sdr.Close();
            return htBudgetDataConstitute;
        }

        /// <summary>
        /// Same as getBudgetDataConstitute, but it reads the execution tables. DelAllBudgetDatas
        /// uses the result to find the execution rows it must remove.
        /// </summary>
        public Hashtable getExecBudgetDataConstitute(string formCode)
        {
            Hashtable htBudgetDataConstitute = new Hashtable();

            Transaction.Open();
            SqlCommand sqlCmd = Transaction.NewCommand();
            sqlCmd.CommandType = CommandType.Text;
            string strSql = "";
            strSql += "select  cItemCode,cTargetCode,cCaliberKey1,cCaliberCode1,";
            strSql += "cCaliberKey2 ,cCaliberCode2 ,cCaliberKey3 ,cCaliberCode3  from BG_FormFactDatas where cformcode='" + SqlEscape(formCode) + "'";
            strSql += " union select  cItemCode,cTargetCode,cCaliberKey1,cCaliberCode1,";
            strSql += "cCaliberKey2 ,cCaliberCode2 ,cCaliberKey3 ,cCaliberCode3 from BG_FormFactTextDatas where cformcode='" + SqlEscape(formCode) + "'";
            sqlCmd.CommandText = strSql;
            SqlDataReader sdr = sqlCmd.ExecuteReader();
            while (sdr.Read())
            {
                string cItemCode = sdr["cItemCode"].ToString();
                string cTargetCode = sdr["cTargetCode"].ToString();
                string cCaliberKey1 = sdr["cCaliberKey1"].ToString();
                string cCaliberCode1 = sdr["cCaliberCode1"].ToString();
                string cCaliberKey2 = sdr["cCaliberKey2"].ToString();
                string cCaliberCode2 = sdr["cCaliberCode2"].ToString();
                string cCaliberKey3 = sdr["cCaliberKey3"].ToString();
                string cCaliberCode3 = sdr["cCaliberCode3"].ToString();
                string strAll = cItemCode + "<>" + cTargetCode + "<>" + cCaliberKey1
                                + "<>" + cCaliberCode1 + "<>" + cCaliberKey2 + "<>"
                                + cCaliberCode2 + "<>" + cCaliberKey3 + "<>" + cCaliberCode3;
                if (!htBudgetDataConstitute.ContainsKey(strAll)) htBudgetDataConstitute.Add(strAll, "");
            }
            sdr.Close();
            return htBudgetDataConstitute;
        }

        /// <summary>
        /// Checks that the stored budget rows still match the form definition: the same period
        /// type, the same caliber keys in the same positions, and the same item/target pairs. On
        /// any mismatch it deletes all of the form's budget and execution data and returns the
        /// result of that delete. It returns true when everything matches.
        /// </summary>
        public bool AdjustBudgetData(string formCode)
        {
            Hashtable htKeyBudgetData = new Hashtable();
            Hashtable htContentBudgetData = new Hashtable();
            int intBudgetDataPeriodType = 0;

            FormAccess fomAccess = new FormAccess(GetLoginData(), Transaction);
            FormContent BFormContent = fomAccess.GetFormContent(formCode);
            int i = 1;
            // The form's caliber keys are numbered 1, 2, 3… in the order they are declared,
            // skipping repeats. This matches the cCaliberKeyN column positions that the stored
            // rows are compared against further down.
            foreach (String each in BFormContent.BgForm.CaliberKeys)
            {
                if (!htKeyBudgetData.ContainsValue(each))
                {
                    htKeyBudgetData.Add(i, each);
                    i++;
                }
            }
            foreach (ItemTarget each in BFormContent.ItemTargets)
            {
                if (!htContentBudgetData.ContainsKey(each.ItemCode + "<>" + each.TargetCode))
                {
                    htContentBudgetData.Add(each.ItemCode + "<>" + each.TargetCode, "");
                    // Only the period type of the last new item/target pair is kept, so the form
                    // is assumed to use one period type for all of its items.
                    intBudgetDataPeriodType = System.Convert.ToInt32(each.PeriodType);
                }            	
            }
            Hashtable htExistKeyBudgetData = new Hashtable();
            Hashtable htExistContentBudgetData = new Hashtable();
            ShareString = "";
            int intMustBudgetDataPeriodType = GetPeriodType(formCode);
            // A failed query also yields -1, with its error text left in ShareString.
            if (intMustBudgetDataPeriodType == -1 && !string.IsNullOrEmpty(ShareString)) return false;
            // A changed period type makes every stored period column meaningless, so the data is
            // wiped instead of converted.
            if (intMustBudgetDataPeriodType != intBudgetDataPeriodType)
            {
                return DelAllBudgetDatas(formCode);
            }
            Hashtable htAllBudgetDataConstitute = new Hashtable();
            htAllBudgetDataConstitute = getBudgetDataConstitute(formCode);
            foreach (string strAll in htAllBudgetDataConstitute.Keys)
            {
                // Split with a char array splits on '<' and on '>' separately. The two-character
                // separator therefore leaves an empty entry between fields. "I<>T<>K1" becomes
                // ["I","","T","","K1"], so the fields sit at even indexes: 0 item, 2 target,
                // 4/6/8/10/12/14 key1, code1, key2, code2, key3, code3.
                string[] strArray = strAll.Split("<>".ToCharArray());
                // The existing pair key is built from item and target so it lines up with the
                // "ItemCode<>TargetCode" keys taken from the form content.
                if (!htExistContentBudgetData.ContainsKey(strArray[0] + "<>" + strArray[2]))
                    htExistContentBudgetData.Add(strArray[0] + "<>" + strArray[2], "");
                // Key names are stored under their column position (1, 2, 3). This is what the
                // position-by-position comparison below expects. An empty key means that position
                // is unused and is not counted.
                if (strArray[4] != "" && htExistKeyBudgetData.ContainsKey(1) && htExistKeyBudgetData[1].ToString() != strArray[4]) return DelAllBudgetDatas(formCode);
                if (!htExistKeyBudgetData.ContainsValue(strArray[4]) && strArray[4] != "") htExistKeyBudgetData.Add(1, strArray[4]);
                if (strArray[8] != "" && htExistKeyBudgetData.ContainsKey(2) && htExistKeyBudgetData[2].ToString() != strArray[8]) return DelAllBudgetDatas(formCode);
                if (!htExistKeyBudgetData.ContainsValue(strArray[8]) && strArray[8] != "") htExistKeyBudgetData.Add(2, strArray[8]);
                if (strArray[12] != "" && htExistKeyBudgetData.ContainsKey(3) && htExistKeyBudgetData[3].ToString() != strArray[12]) return DelAllBudgetDatas(formCode);
                if (!htExistKeyBudgetData.ContainsValue(strArray[12]) && strArray[12] != "") htExistKeyBudgetData.Add(3, strArray[12]);

            }
            // A different number of caliber keys means the stored rows were built for another
            // caliber layout.
            if (htKeyBudgetData.Count != htExistKeyBudgetData.Count)
            {
                return DelAllBudgetDatas(formCode);
            }
            else
            {
                // Positions are compared one by one, so the same keys in a different order also
                // count as a mismatch and trigger the wipe.
                for (int j = 1; j <= htKeyBudgetData.Count; j++)
                {
                    if (htKeyBudgetData[j].ToString() != htExistKeyBudgetData[j].ToString())
                        return DelAllBudgetDatas(formCode);
                }
            }
            // The pair sets are compared by size and then by membership in one direction. Because
            // duplicates were removed on both sides, equal sizes plus full membership means the
            // sets are equal.
            if (htContentBudgetData.Count != htExistContentBudgetData.Count)
            {
                return DelAllBudgetDatas(formCode);
            }
            else
            {
                foreach (string each in htContentBudgetData.Keys)
                {
                    if (!htExistContentBudgetData.ContainsKey(each)) return DelAllBudgetDatas(formCode);
                }
            }
            return true;

        }

        /// <summary>
        /// Deletes all budget and execution data of the form in one transaction, and returns false
        /// with the error in ShareString if any step fails. Both key sets are read before the
        /// transaction starts, because the row deletes below are driven by them.
        /// </summary>
        public bool DelAllBudgetDatas(string formCode)
        {
            Hashtable htBudgetDataConstitute = getBudgetDataConstitute(formCode);
            Hashtable htExecBudgetDataConstitute = getExecBudgetDataConstitute(formCode);
            try
            {
                Transaction.Open();
                // All deletes share this transaction. A failure rolls back everything, so budget
                // and execution data are never left half removed.
                Transaction.Begin(IsolationLevel.ReadCommitted);

                SqlCommand sqlCmd = Transaction.NewCommand();
                sqlCmd.CommandType = CommandType.Text;


                string strSql = "";
                // List rows go first. Their subquery finds the ids through the data tables, so
                // deleting the data rows first would leave these list rows unreachable.
                strSql = "delete from BG_FormFactListBGDatas where cFFDId in (select cFFDId from";
                strSql += " BG_FormFactDatas where cFormCode =\'" + SqlEscape(formCode) + "\' union select cFFDId ";
                strSql += " from BG_FormFactTextDatas where cFormCode=\'" + SqlEscape(formCode) + "\')";
                sqlCmd.CommandText = strSql;
                sqlCmd.ExecuteNonQuery();
                // Execution rows are removed per item/target/caliber combination instead of by
                // form code. This also catches execution rows whose form code differs but which
                // describe the same line.
                foreach (string strAll in htExecBudgetDataConstitute.Keys)
                {
                    string[] strArray = strAll.Split("<>".ToCharArray());
                    string cItemCode = strArray[0];
                    string cTargetCode = strArray[2];
                    string cCaliberKey1 = strArray[4];
                    string cCaliberCode1 = strArray[6];
                    string cCaliberKey2 = strArray[8];
                    string cCaliberCode2 = strArray[10];
                    string cCaliberKey3 = strArray[12];
                    string cCaliberCode3 = strArray[14];

                    string bg_FormFactDatas = "";
                    // The fourth character of the target code selects the text table when it is
                    // '7'. The code must be at least four characters long, or Substring throws and
                    // the whole delete rolls back.
                    if (cTargetCode.Substring(3, 1) == "7")
                        bg_FormFactDatas = "BG_FormFactTextDatas";
                    else
                        bg_FormFactDatas = "BG_FormFactDatas";

                    // Only the last three characters of the target code are compared. Budget and
                    // execution codes that differ in the leading characters still match.
                    strSql = "DELETE FROM " + bg_FormFactDatas + " WHERE cItemCode = \'" + SqlEscape(cItemCode) + "\' AND RIGHT(cTargetCode,3) = RIGHT(\'" + SqlEscape(cTargetCode) + "\',3)";
                    // A caliber condition is added only for a non-empty key. Rows are matched on
                    // the calibers the combination actually uses, and the other positions are not
                    // checked.
                    if (cCaliberKey1 != "")
                        strSql += " AND cCaliberKey1 = \'" + SqlEscape(cCaliberKey1) + "\' AND cCaliberCode1 = \'" + cCaliberCode1.Replace("\'", "\'\'") + "\'";
                    if (cCaliberKey2 != "")
                        strSql += " AND cCaliberKey2 = \'" + SqlEscape(cCaliberKey2) + "\' AND cCaliberCode2 = \'" + cCaliberCode2.Replace("\'", "\'\'") + "\'";
                    if (cCaliberKey3 != "")
                        strSql += " AND cCaliberKey3 = \'" + SqlEscape(cCaliberKey3) + "\' AND cCaliberCode3 = \'" + cCaliberCode3.Replace("\'", "\'\'") + "\'";
                    sqlCmd.CommandText = strSql;
                    sqlCmd.ExecuteNonQuery();
                }
                // Budget list rows are cleared before budget data rows, for the same reason as the
                // execution list rows above.
                strSql = "delete from BG_FormListBGDatas where cFBDId in (select cFBDId from";
                strSql += " BG_FormBGDatas where cFormCode =\'" + SqlEscape(formCode) + "\' union select cFBDId ";
                strSql += " from BG_FormBGTextDatas where cFormCode=\'" + SqlEscape(formCode) + "\')";
                sqlCmd.CommandText = strSql;
                sqlCmd.ExecuteNonQuery();
                // Unlike execution rows, budget rows are removed from this form only.
                sqlCmd.Parameters.AddWithValue("@formCode", formCode);
                foreach (string strAll in htBudgetDataConstitute.Keys)
                {
                    string[] strArray = strAll.Split("<>".ToCharArray());
                    string cItemCode = strArray[0];
                    string cTargetCode = strArray[2];
                    string cCaliberKey1 = strArray[4];
                    string cCaliberCode1 = strArray[6];
                    string cCaliberKey2 = strArray[8];
                    string cCaliberCode2 = strArray[10];
                    string cCaliberKey3 = strArray[12];
                    string cCaliberCode3 = strArray[14];

                    string strTableName = "";
                    if (cTargetCode.Substring(3, 1) == "7")
                        strTableName = "BG_FormBGTextDatas";
                    else
                        strTableName = "BG_FormBGDatas";

                    strSql = "DELETE FROM " + strTableName + " WHERE cFormCode = @formCode AND cItemCode = \'" + SqlEscape(cItemCode) + "\' AND RIGHT(cTargetCode,3) = RIGHT(\'" + SqlEscape(cTargetCode) + "\',3)";
                    if (cCaliberKey1 != "")
                        strSql += " AND cCaliberKey1 = \'" + SqlEscape(cCaliberKey1) + "\' AND cCaliberCode1 = \'" + cCaliberCode1.Replace("\'", "\'\'") + "\'";
                    if (cCaliberKey2 != "")
                        strSql += " AND cCaliberKey2 = \'" + SqlEscape(cCaliberKey2) + "\' AND cCaliberCode2 = \'" + cCaliberCode2.Replace("\'", "\'\'") + "\'";
                    if (cCaliberKey3 != "")
                        strSql += " AND cCaliberKey3 = \'" + SqlEscape(cCaliberKey3) + "\' AND cCaliberCode3 = \'" + cCaliberCode3.Replace("\'", "\'\'") + "\'";
                    sqlCmd.CommandText = strSql;
                    sqlCmd.ExecuteNonQuery();
                }
                // Commit happens only after every delete has succeeded.
                Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                ShareString = ex.Message;
                return false;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Fills a BudgetDataListCell from the BG_MK_BudgetListQuery procedure. caliberKeys maps
        /// the positions 1–3 to an ArrayList of [key, code]; other positions are ignored and
        /// missing positions are sent as "". Callers pass -9999 for period1, period2 and state when
        /// they don't want those filters. Errors leave the table empty and the message in
        /// ShareString.
        /// </summary>
        public BudgetDataListCell QueryBudgetDataList(string formCode, string versionCode,
            string organCode, Hashtable caliberKeys, string organizer, string submitter, string auditing, int period1, int period2, bool isEndGrade, int state)
        {
            string caliber1 = "", calibercode1 = "", caliber2 = "", calibercode2 = "", caliber3 = "", calibercode3 = "";
            if (caliberKeys != null && caliberKeys.Count != 0)
            {
                foreach (int key in caliberKeys.Keys)
                {
                    ArrayList values = (ArrayList)caliberKeys[key];
                    if (key == 1)
                    {
                        caliber1 = values[0].ToString();
                        calibercode1 = values[1].ToString();
                    }
                    else if (key == 2)
                    {
                        caliber2 = values[0].ToString();
                        calibercode2 = values[1].ToString();
                    }
                    else if (key == 3)
                    {
                        caliber3 = values[0].ToString();
                        calibercode3 = values[1].ToString();
                    }
                }
            }
            // For end-grade queries on a form where the making organ is the duty organ, an unset
            // first caliber is filled with the Organ caliber for organCode. This limits the list
            // to that organ's rows.
            if (isEndGrade)
            {
                if (caliber1 == "" && calibercode1 == "")
                {
                    FormAccess formAccess = new FormAccess(GetLoginData(), Transaction);
                    if (formAccess.GetForm(formCode).IsMakingDutyOrganSame)
                    {
                        caliber1 = "Organ";
                        calibercode1 = organCode;
                    }
                }
            }
            BudgetDataListCell result = new BudgetDataListCell();
            SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
            try
            {
                Transaction.Open();
                SqlCommand sqlCmd = Transaction.NewCommand();
                //编制预算表列表
                sqlCmd.CommandText = "[BG_MK_BudgetListQuery]";
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Add("@formCode", formCode);
                sqlCmd.Parameters.Add("@versionCode", versionCode);
                sqlCmd.Parameters.Add("@organCode", organCode);

                sqlCmd.Parameters.Add("@caliberkey1", caliber1);
                sqlCmd.Parameters.Add("@calibercode1", calibercode1);
                sqlCmd.Parameters.Add("@caliberkey2", caliber2);
                sqlCmd.Parameters.Add("@calibercode2", calibercode2);
                sqlCmd.Parameters.Add("@caliberkey3", caliber3);
                sqlCmd.Parameters.Add("@calibercode3", calibercode3);

                sqlCmd.Parameters.Add("@organizer", organizer);
                sqlCmd.Parameters.Add("@submitter", submitter);
                sqlCmd.Parameters.Add("@auditing", auditing);
                sqlCmd.Parameters.Add("@period1", period1);
                sqlCmd.Parameters.Add("@period2", period2);
                sqlCmd.Parameters.Add("@isEndGrade", isEndGrade);
                sqlCmd.Parameters.Add("@state", state);

                // The timeout is in seconds, so the procedure may run for up to one hour.
                sqlCmd.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                sqlDataAdapter.SelectCommand = sqlCmd;
                sqlDataAdapter.Fill(result.Tables[0]);
            }
            catch (Exception ex)
            {
                ShareString = ex.Message;
            }
            finally
            {
                Transaction.Close();
            }
            return result;
        }

        /// <summary>
        /// Execution-side counterpart of QueryBudgetDataList. It uses the same caliber handling and
        /// the same Organ default, and it has no version, person or state filters.
        /// </summary>
        public ExecBudgetDataListCell QueryExecBudgetDataList(string formCode,
            string organCode, Hashtable caliberKeys, int period1, int period2, bool isEndGrade)
        {
            string caliber1 = "", calibercode1 = "", caliber2 = "", calibercode2 = "", caliber3 = "", calibercode3 = "";
            if (caliberKeys != null && caliberKeys.Count != 0)
            {
                foreach (int key in caliberKeys.Keys)
                {
                    ArrayList values = (ArrayList)caliberKeys[key];
                    if (key == 1)
                    {
                        caliber1 = values[0].ToString();
                        calibercode1 = values[1].ToString();
                    }
                    else if (key == 2)
                    {
                        caliber2 = values[0].ToString();
                        calibercode2 = values[1].ToString();
                    }
                    else if (key == 3)
                    {
                        caliber3 = values[0].ToString();
                        calibercode3 = values[1].ToString();
                    }
                }
            }
            if (isEndGrade)
            {
                if (caliber1 == "" && calibercode1 == "")
                {
                    FormAccess formAccess = new FormAccess(GetLoginData(), Transaction);
                    if (formAccess.GetForm(formCode).IsMakingDutyOrganSame)
                    {
                        caliber1 = "Organ";
                        calibercode1 = organCode;
                    }
                }
            }
            ExecBudgetDataListCell result = new ExecBudgetDataListCell();
            SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
            try
            {
                Transaction.Open();
                SqlCommand sqlCmd = Transaction.NewCommand();
                //编制预算表列表
                sqlCmd.CommandText = "[BG_MK_ExecBudgetListQuery]";
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Add("@formCode", formCode);
                sqlCmd.Parameters.Add("@organCode", organCode);

                sqlCmd.Parameters.Add("@caliberkey1", caliber1);
                sqlCmd.Parameters.Add("@calibercode1", calibercode1);
                sqlCmd.Parameters.Add("@caliberkey2", caliber2);
                sqlCmd.Parameters.Add("@calibercode2", calibercode2);
                sqlCmd.Parameters.Add("@caliberkey3", caliber3);
                sqlCmd.Parameters.Add("@calibercode3", calibercode3);
                sqlCmd.Parameters.Add("@isEndGrade", isEndGrade);
                sqlCmd.Parameters.Add("@period1", period1);
                sqlCmd.Parameters.Add("@period2", period2);
                sqlCmd.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                sqlDataAdapter.SelectCommand = sqlCmd;
                sqlDataAdapter.Fill(result.Tables[0]);
            }
            catch (Exception ex)
            {
                ShareString = ex.Message;
            }
            finally
            {
                Transaction.Close();
            }
            return result;
        }
        /// <summary>
        /// Returns the largest iOrder among the matching list rows, not a row count. It returns 0
        /// when nothing matches or the query fails. caliberKeys must not be null here. Its keys
        /// become the column number, so key 2 filters cCaliberKey2 and cCaliberCode2.
        /// </summary>
        public int GetBudgetListRow(string formCode, string versionCode, string organCode, Hashtable caliberKeys,
            string organizer, string submitter, string auditing, int period1, int period2, int state)
        {
            int iMaxOrder = 0;
            string strCondiction = "";
            string strCondictionOrderby = "";
            if (caliberKeys.Count != 0)
            {
                foreach (int key in caliberKeys.Keys)
                {
                    ArrayList values = (ArrayList)caliberKeys[key];
                    strCondiction += " and cCaliberKey" + key + "=\'" + SqlEscape(values[0].ToString()) + "\' "
                                + "and cCaliberCode" + key + "=\'" + values[1].ToString().Replace("\'", "\'\'") + "\'";
                }
            }
            // These conditions are appended after the closing parenthesis of the IN list. They
            // therefore filter columns of BG_FormListBGDatas itself, not of the data tables.
            if (organizer != "") strCondictionOrderby += " and cOrganizer=\'" + SqlEscape(organizer) + "\'";
            if (submitter != "") strCondictionOrderby += " and cSubmitter=\'" + SqlEscape(submitter) + "\'";
            if (auditing != "") strCondictionOrderby += " and cAuditor=\'" + SqlEscape(auditing) + "\'";
            // -9999 means no period filter. When both bounds are equal, a single equality is used
            // instead of a range.
            if (period1 != -9999)
            {
                if (period1 == period2)
                    strCondictionOrderby += " and iPeriod=" + period1;
                else
                {
                    strCondictionOrderby += " and iPeriod>=" + period1;
                    strCondictionOrderby += " and iPeriod<=" + period2;
                }
            }
            // -9999 means every state.
            if (state != -9999)
                strCondictionOrderby += " and iState=" + state;
            try
            {
                Transaction.Open();

                string strsql = "";
                strsql += "select max(iOrder) num from bg_formlistbgdatas with(nolock) where cFBDId in (\n";
                strsql += "select cFBDId from bg_formbgdatas with(nolock) where cformcode = \'" + SqlEscape(formCode)
                      + "\' and cversioncode = \'" + SqlEscape(versionCode) + "\'" + strCondiction;
                strsql += "\n union \nselect cFBDId from bg_formbgtextdatas with(nolock) where cformcode = \'" + SqlEscape(formCode)
                      + "\' and cversioncode = \'" + SqlEscape(versionCode) + "\'" + strCondiction + ")" + strCondictionOrderby;
                SqlCommand sqlCmd = Transaction.NewCommand();
                sqlCmd.CommandText = strsql;
                sqlCmd.CommandType = CommandType.Text;
                SqlDataReader sdr = sqlCmd.ExecuteReader();
                if (sdr.Read())
                {
                    if (sdr[0] != System.DBNull.Value)
                        iMaxOrder = Convert.ToInt32(sdr[0]);
                }
                sdr.Close();
            }
            catch (Exception ex)
            {
                ShareString = ex.Message;
            }
            finally
            {

                Transaction.Close();
            }
            return iMaxOrder;
        }

        /// <summary>
        /// Returns the largest iOrder of the form version's list rows, or 0 when there are none.
        /// When the making organ is the duty organ, only rows whose first caliber is Organ =
        /// organCode are considered.
        /// </summary>
        public int GetBudgetListRow(string formCode, string versionCode, string organCode)
        {
            int iMaxOrder = 0;
            try
            {
                FormAccess formAccess = new FormAccess(GetLoginData(), Transaction);
                string strCondiction = "";
                if (formAccess.GetForm(formCode).IsMakingDutyOrganSame)
                {
                    strCondiction = "and cCaliberKey1=\'Organ\' and cCaliberCode1=\'" + SqlEscape(organCode) + "\'";
                }
                Transaction.Open();
                string strsql = "";
                strsql += "select max(iOrder) num from bg_formlistbgdatas with(nolock) where cFBDId in (\n";
                strsql += "select cFBDId from bg_formbgdatas with(nolock) where cformcode = \'" + SqlEscape(formCode)
                      + "\' and cversioncode = \'" + SqlEscape(versionCode) + "\'" + strCondiction;
                strsql += "\n union \nselect cFBDId from bg_formbgtextdatas with(nolock) where cformcode = \'" + SqlEscape(formCode)
                      + "\' and cversioncode = \'" + SqlEscape(versionCode) + "\'" + strCondiction + ")";
                SqlCommand sqlCmd = Transaction.NewCommand();
                sqlCmd.CommandText = strsql;
                sqlCmd.CommandType = CommandType.Text;
                SqlDataReader sdr = sqlCmd.ExecuteReader();
                if (sdr.Read())
                {
                    if (sdr[0] != System.DBNull.Value)
                        iMaxOrder = Convert.ToInt32(sdr[0]);
                }
                sdr.Close();
            }
            catch (Exception ex)
            {
                ShareString = ex.Message;
            }
            finally
            {
                Transaction.Close();
            }
            return iMaxOrder;
        }

        /// <summary>
        /// Returns the largest iOrder of the form's execution list rows, or 0 when there are none.
        /// The Organ restriction applies in the same way as in GetBudgetListRow.
        /// </summary>
        public int GetExecBudgetListRow(string formCode, string organCode)
        {
            int iMaxOrder = 0;
            try
            {
                FormAccess formAccess = new FormAccess(GetLoginData(), Transaction);
                string strCondiction = "";
                if (formAccess.GetForm(formCode).IsMakingDutyOrganSame)
                {
                    strCondiction = "and cCaliberKey1=\'Organ\' and cCaliberCode1=\'" + SqlEscape(organCode) + "\'";
                }
                Transaction.Open();
                string strsql = "";
                strsql += "select max(iOrder) num  from BG_FormFactListBGDatas where cFFDId in(";
                strsql += "select cFFDId from BG_FormFactDatas where cformcode = \'" + SqlEscape(formCode) + "\'" + strCondiction;
                strsql += "union select cFFDId from BG_FormFactTextDatas where cformcode = \'" + SqlEscape(formCode) + "\'" + strCondiction + ")";
                SqlCommand sqlCmd = Transaction.NewCommand();
                sqlCmd.CommandText = strsql;
                sqlCmd.CommandType = CommandType.Text;
                SqlDataReader sdr = sqlCmd.ExecuteReader();
                if (sdr.Read())
                {
                    if (sdr[0] != System.DBNull.Value)
                        iMaxOrder = Convert.ToInt32(sdr[0]);
                }
                sdr.Close();
            }
            catch (Exception ex)
            {
                ShareString = ex.Message;
            }
            finally
            {
                Transaction.Close();
            }
            return iMaxOrder;
        }

        /// <summary>
        /// Builds a lookup key from item, target and the set calibers, separated by a single quote.
        /// For example, item I01, target T001 and Organ/0101 give "I01'T001'Organ'0101". A caliber
        /// position adds a segment only when its code is not null.
        /// </summary>
        public string GetBudgetKey(BudgetDataAntetype.BG_FormBGDatasRow dr)
        {
            string strKey = dr.cItemCode + "\'" + dr.cTargetCode;
            if (!dr.IscCaliberCode1Null())
            {
                if (!dr.IscCaliberKey1Null())
                    strKey += "\'" + dr.cCaliberKey1 + "\'" + dr.cCaliberCode1;
                else
                    strKey += "\'" + dr.cCaliberKey1;
            }
            if (!dr.IscCaliberCode2Null())
            {
                if (!dr.IscCaliberKey2Null())
                    strKey += "\'" + dr.cCaliberKey2 + "\'" + dr.cCaliberCode2;
                else
                    strKey += "\'" + dr.cCaliberKey2;
            }
            if (!dr.IscCaliberCode3Null())
            {
                if (!dr.IscCaliberKey3Null())
                    strKey += "\'" + dr.cCaliberKey3 + "\'" + dr.cCaliberCode3;
                else
                    strKey += "\'" + dr.cCaliberKey3;
            }
            return strKey;
        }
        //删掉不存在的指标
        public BudgetData  removeNotExistTarget(BudgetData bgData)
        {

            TargetAccess targetAccess = new TargetAccess(GetLoginData(), Transaction);
            TargetCollection targetCollection = targetAccess.GetTargets();

            ArrayList arrListRows = new ArrayList();
            for (int x = 0; x < bgData.BG_FormBGDatas.Rows.Count; x++)
            {
                string targetCode = bgData.BG_FormBGDatas.Rows[x]["cTargetCode"].ToString();
                // Execution targets differ from budget targets only in the second character. For
                // example, "A1001" is looked up as "A2001". The code must be at least two
                // characters long.
                targetCode = targetCode.Substring(0, 1) + "2" + targetCode.Substring(2);
                if (!targetCollection.Contains(targetCode))
                    arrListRows.Add(bgData.BG_FormBGDatas.Rows[x]);
                else
                {
                   for (int i = 1; i <= 12;i++)
                   {
                       bgData.BG_FormBGDatas.Rows[x]["fPeriod" + i] = 0;                   
                   }
                }              
            }
            // The rows are removed after the scan. Removing them inside the loop would shift the
            // indexes the loop is walking through.
            for (int x = 0; x < arrListRows.Count; x++)
            {
                bgData.BG_FormBGDatas.Rows.Remove((DataRow)arrListRows[x]);
            }
           
            return bgData;
         }
        //删掉不存在的指标
        public BudgetDataText removeNotExistTarget(BudgetDataText bgDataText)
        {
            TargetAccess targetAccess = new TargetAccess(GetLoginData(), Transaction);
            TargetCollection targetCollection = targetAccess.GetTargets();

            ArrayList arrListRows = new ArrayList();
            for (int x = 0; x < bgDataText.BG_FormBGDatas.Rows.Count; x++)
            {
                string targetCode = bgDataText.BG_FormBGDatas.Rows[x]["cTargetCode"].ToString();
                targetCode = targetCode.Substring(0, 1) + "2" + targetCode.Substring(2);
                if (!targetCollection.Contains(targetCode))
                    arrListRows.Add(bgDataText.BG_FormBGDatas.Rows[x]);
                else
                {
                    for (int i = 1; i <= 12; i++)
                    {
                        bgDataText.BG_FormBGDatas.Rows[x]["fPeriod" + i] = "";
                    }
                }
            }
            for (int x = 0; x < arrListRows.Count; x++)
            {
                bgDataText.BG_FormBGDatas.Rows.Remove((DataRow)arrListRows[x]);
            }

            return bgDataText;
        }

        /// <summary>
        /// Saves the budget rows, the execution rows (when the version has a control version) and
        /// the list rows, then applies the row order from xml. All of this runs in one transaction.
        /// It returns "true" or "false"; on "false" the error text is in ShareString and nothing is
        /// kept.
        /// </summary>
        public string SaveBudgetDataList(BudgetData bgData, BudgetDataText bgDataText,
            BudgetDataList bgDataList, BudgetDataListText bgDataListText,
            string xml, string versionCode, string formCode, string organCode, string organizer)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin(IsolationLevel.ReadCommitted);

                //处理主体数据

                MakingAccess makeingAccess = new MakingAccess(GetLoginData(), Transaction);
                // Budget rows are saved first in the drafting state. The list and execution steps
                // look up the cFBDId of these rows, so they must exist by then.
                if (!makeingAccess.SaveBudgetData(bgData, bgDataText, versionCode, formCode, organCode, (int)BGEnum.BudgetDataState.编制中, organizer))
                    throw new AppException(makeingAccess.ShareString, 0);

                // 是否存在控制方案，决定是否记录执行数据

                CtrlVersionAccess objCtrlAccess = new CtrlVersionAccess(GetLoginData(), Transaction);
                bool isCtrlVersion = false;

                if (objCtrlAccess.GetCtrlVersion(versionCode) != null)
                    isCtrlVersion = true;

                // Execution data is kept only for versions under a control version. Without one,
                // no execution rows or execution list rows are written.
                if (isCtrlVersion)
                {
                    // The row sets are replaced by filtered copies with zeroed or blank periods.
                    // Only the execution steps use these copies, because the budget rows were
                    // already saved above.
                    bgData = removeNotExistTarget(bgData);
                    bgDataText = removeNotExistTarget(bgDataText);

                    // 1、预算表的执行数
                    saveExeNumBudgetData(bgData, formCode);
                    // 2、预算表的执行字符
                    saveExeTextBudgetData(bgDataText, formCode);
                }
                // 3、数值预算表的列表数
                saveNumBudgetDataList(bgDataList, organizer, isCtrlVersion);
                // 4、字符预算表的列表字符
                saveTextBudgetDataList(bgDataListText, organizer, isCtrlVersion);
                // Ordering runs last, because it updates list rows that the steps above may have
                // just inserted.
                UpdateOrder(xml, Transaction);
                Transaction.Commit();

                return "true";
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                ShareString = ex.Message;
                return "false";
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Applies iOrder values from xml whose root children each carry cFBDId, iPeriodType,
        /// iPeriod and iOrder attributes. The same order is written to the execution list row with
        /// the same id, because execution rows reuse the budget id. An empty string means there is
        /// nothing to reorder.
        /// </summary>
        public void UpdateOrder(string xml, TransactionWrapper transaction)
        {
            try
            {
                if (xml == "") return;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, the document cannot pull in external entities or DTDs.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                System.Xml.XmlElement root = doc.DocumentElement;
                SqlCommand sqlCommand = transaction.NewCommand();
                string strSql = "";
                foreach (System.Xml.XmlNode xmlNode in root.ChildNodes)
                {
                    string cFBDId = xmlNode.Attributes.GetNamedItem("cFBDId").Value;
                    // The numeric attributes go through Convert.ToInt32, so only integers reach
                    // the SQL text. A non-numeric value throws FormatException.
                    string iPeriodType = Convert.ToInt32(xmlNode.Attributes.GetNamedItem("iPeriodType").Value).ToString();
                    string iPeriod = Convert.ToInt32(xmlNode.Attributes.GetNamedItem("iPeriod").Value).ToString();
                    string iOrder = Convert.ToInt32(xmlNode.Attributes.GetNamedItem("iOrder").Value).ToString();
                    strSql = "update BG_FormListBGDatas set iOrder = " + iOrder;
                    strSql += " where cFBDId =\'" + SqlEscape(cFBDId) + "\' and iPeriodType =";
                    strSql += iPeriodType + " and iPeriod = " + iPeriod;
                    sqlCommand.CommandText = strSql;
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.ExecuteNonQuery();
                    //更新口径列表对应的行顺序也更新
                    strSql = "update BG_FormFactListBGDatas set iOrder = " + iOrder;
                    strSql += " where cFFDId =\'" + SqlEscape(cFBDId) + "\' and iPeriodType =";
                    strSql += iPeriodType + " and iPeriod = " + iPeriod;
                    sqlCommand.CommandText = strSql;
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.ExecuteNonQuery();
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Groups the form's numeric (isText false) or text (isText true) list rows by iOrder. It
        /// returns one DelBudgetListOrders per order, in the order 1, 2, 3…. The orders are
        /// expected to run from 1 without gaps: with orders 1, 2 and 4 the loop asks for 1, 2 and
        /// 3, and order 3 has no list.
        /// </summary>
        public ArrayList GetAllBudgetListByForm(string formCode, string versionCode, string organCode, bool isText)
        {
            BudgetDataListCell bd = QueryBudgetDataList(formCode, versionCode, organCode, null, "", "", "", -9999, -9999, true, -9999);
            Hashtable hts = new Hashtable();
            foreach (DataRow dr in bd.Tables[0].Rows)
            {
                if (Convert.ToBoolean(dr["bIsText"]) == isText)
                {
                    int iOrder = Convert.ToInt32(dr["iOrder"]);
                    string GUID = dr["cFBDId"].ToString();
                    int iPeriodType = Convert.ToInt32(dr["iPeriodType"]);
                    int iPeriod = Convert.ToInt32(dr["iPeriod"]);
                    DelBudgetList dbl = new DelBudgetList(GUID, iPeriodType, iPeriod);
                    if (hts.ContainsKey(iOrder))
                    {
                        ArrayList arr = (ArrayList)hts[iOrder];
                        arr.Add(dbl);
                    }
                    else
                    {
                        ArrayList arr = new ArrayList();
                        arr.Add(dbl);
                        hts.Add(iOrder, arr);
                    }
                }
            }
            ArrayList arrs = new ArrayList();
            for (int i = 0; i < hts.Count; i++)
            {
                ArrayList arr = (ArrayList)hts[i + 1];
                DelBudgetListOrders dbls = new DelBudgetListOrders(i + 1, arr);
                arrs.Add(dbls);
            }
            return arrs;
        }
        /// <summary>
        /// Deletes the given numeric and text list rows, including orphaned data rows and order
        /// gaps, and then rebuilds the execution data through BG_GetFactDatasForListForm. It all
        /// runs in one transaction and returns false with ShareString set on failure.
        /// </summary>
        public bool DelBudgetDataList(BudgetDataList bgDataList, BudgetDataListText bgDataListText, string versionCode, string formCode, string organCode)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin(IsolationLevel.ReadCommitted);
                //删除数值预算表的列表数
                delNumBudgetDataList(bgDataList, Transaction, formCode, versionCode, organCode);
                //删除字符预算表的列表字符
                delTextBudgetDataList(bgDataListText, Transaction, formCode, versionCode, organCode);
                // This runs after both deletes, so it sees the data with the removed rows already
                // gone.
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "[BG_GetFactDatasForListForm]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@formCode", formCode);
                cmd.Parameters.Add("@organCode", organCode);
                cmd.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                cmd.ExecuteNonQuery();
                Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                ShareString = ex.Message;
                return false;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Finds the id of the budget row matching dr. An execution table name is first mapped to
        /// its budget table, because execution rows take the budget row's id. It returns "" when no
        /// row matches. A caliber condition is added only for keys that are not null.
        /// </summary>
        public string GetGuidFromBugetData(string tableName, BudgetDataAntetype.BG_FormBGDatasRow dr, string formCode)
        {
            string guid = "";

            //版值型转化成数值型
            string strTableName = "";
            if (tableName.ToLower() == "BG_FormFactDatas".ToLower())
                strTableName = "BG_FormBGDatas";
            else if (tableName.ToLower() == "BG_FormFactTextDatas".ToLower())
                strTableName = "BG_FormBGTextDatas";
            else
                strTableName = tableName;

            string strSql = "";
            SqlCommand command = Transaction.NewCommand();
            strSql = "select cFBDId from " + strTableName + " where cItemCode = \'" + SqlEscape(dr.cItemCode)
                    + "\' and cTargetCode=\'" + SqlEscape(dr.cTargetCode) + "\'";
            if (!dr.IscCaliberKey1Null())
                strSql += " and cCaliberKey1=\'" + SqlEscape(dr.cCaliberKey1) + "\' and cCaliberCode1=\'" + dr.cCaliberCode1.Replace("\'", "\'\'") + "\'";
            if (!dr.IscCaliberKey2Null())
                strSql += " and cCaliberKey2=\'" + SqlEscape(dr.cCaliberKey2) + "\' and cCaliberCode2=\'" + dr.cCaliberCode2.Replace("\'", "\'\'") + "\'";
            if (!dr.IscCaliberKey3Null())
                strSql += " and cCaliberKey3=\'" + SqlEscape(dr.cCaliberKey3) + "\' and cCaliberCode3=\'" + dr.cCaliberCode3.Replace("\'", "\'\'") + "\'";
            strSql += " and cVersionCode=\'" + SqlEscape(dr.cVersionCode) + "\' and cFormCode=\'" + SqlEscape(formCode) + "\'";
            command.CommandText = strSql;
            command.CommandType = CommandType.Text;
            SqlDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                guid = reader["cFBDId"].ToString();
            }
            reader.Close();
            return guid;
        }
        /// <summary>
        /// Builds the INSERT that copies dr into an execution table. The target gets '2' as its
        /// second character. It returns "" when no budget row matches, because the row id is taken
        /// from that budget row.
        /// </summary>
        public string GetInsertExecDataSql(string tableName, BudgetDataAntetype.BG_FormBGDatasRow dr, string formCode)
        {
            string strSql = "";
            string cPeriodValue = "";
            string targetCode = dr.cTargetCode;//指标
            targetCode = targetCode.Substring(0, 1) + "2" + targetCode.Substring(2);
            //求出周期值
            if (tableName.ToLower() == "BG_FormFactDatas".ToLower())
            {//数值型
                // Null numeric periods are written as 0 so that all twelve period columns always
                // receive a value.
                for (int j = 1; j <= 12; j++)
                {
                    if (dr["fPeriod" + j] == System.DBNull.Value)
                        cPeriodValue += ",0";
                    else
                        cPeriodValue += "," + dr["fPeriod" + j].ToString();
                }
            }
            else
            {//字符型
                // Null text periods are written as empty strings, for the same reason.
                for (int j = 1; j <= 12; j++)
                {
                    if (dr["fPeriod" + j] == System.DBNull.Value)
                        cPeriodValue += ",\'\'";
                    else
                        cPeriodValue += ",\'" + SqlEscape(dr["fPeriod" + j].ToString()) + "\'";
                }
            }
            //依据主体表求线索表的cFFDId
            string cFFDId = GetGuidFromBugetData(tableName, dr, formCode);
            if (cFFDId == "")
                return "";
            // There is no column list. The values must follow the table's column order: id, form,
            // item, target, key1, code1, key2, code2, key3, code3, then periods 1–12.
            strSql += "INSERT " + tableName + " VALUES (\'" + SqlEscape(cFFDId) + "\',\'" + SqlEscape(formCode)
                      + "\',\'" + SqlEscape(dr.cItemCode) + "\',\'" + SqlEscape(targetCode);
            strSql += "\',\'" + SqlEscape(dr.cCaliberKey1) + "\',\'" + dr.cCaliberCode1.Replace("\'", "\'\'")
                      + "\',\'" + SqlEscape(dr.cCaliberKey2) + "\',\'" + dr.cCaliberCode2.Replace("\'", "\'\'") + "\',\'"
                      + SqlEscape(dr.cCaliberKey3) + "\',\'" + dr.cCaliberCode3.Replace("\'", "\'\'") + "\'" + cPeriodValue + ")";

            return strSql;
        }

        /// <summary>
        /// Inserts an execution row for each budget row that has none yet. A row is seen as
        /// existing when item, the rewritten target and the set calibers match. Existing execution
        /// rows are left unchanged.
        /// </summary>
        public void saveExeNumBudgetData(BudgetData bgData, string formCode)
        {
            Transaction.Open();
            string strSql;
            SqlCommand sqlCmd = Transaction.NewCommand();
            SqlDataReader sqlReader = null;
            try
            {
                foreach (BudgetDataAntetype.BG_FormBGDatasRow dr in bgData.BG_FormBGDatas.Rows)
                {
                    string targetCode = dr.cTargetCode;//指标
                    targetCode = targetCode.Substring(0, 1) + "2" + targetCode.Substring(2);

                    strSql = "select cFFDId from bg_formFactDatas where cItemCode = \'" + SqlEscape(dr.cItemCode) + "\' and cTargetCode=\'" + SqlEscape(targetCode) + "\'";
                    if (!dr.IscCaliberKey1Null())
                        strSql += " and cCaliberKey1=\'" + SqlEscape(dr.cCaliberKey1) + "\' and cCaliberCode1=\'" + dr.cCaliberCode1.Replace("\'", "\'\'") + "\'";
                    if (!dr.IscCaliberKey2Null())
                        strSql += " and cCaliberKey2=\'" + SqlEscape(dr.cCaliberKey2) + "\' and cCaliberCode2=\'" + dr.cCaliberCode2.Replace("\'", "\'\'") + "\'";
                    if (!dr.IscCaliberKey3Null())
                        strSql += " and cCaliberKey3=\'" + SqlEscape(dr.cCaliberKey3) + "\' and cCaliberCode3=\'" + dr.cCaliberCode3.Replace("\'", "\'\'") + "\'";

                    sqlCmd.CommandText = strSql;
                    sqlCmd.CommandType = CommandType.Text;
                    sqlReader = sqlCmd.ExecuteReader();
                    // The reader must be closed before the command is reused for the insert. A
                    // connection allows only one open reader.
                    if (sqlReader.Read())
                    {
                        sqlReader.Close();
                        continue;
                    }
                    else
                        sqlReader.Close();
                    strSql = GetInsertExecDataSql("BG_FormFactDatas", dr, formCode);
                    sqlCmd.CommandText = strSql;
                    sqlCmd.CommandType = CommandType.Text;
                    sqlCmd.ExecuteNonQuery();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Creates the missing per-period list rows for the numeric budget rows in bgDataList. When
        /// isCtrlVersion is true, it also creates the matching execution list rows. If an existing
        /// list row is no longer in the drafting state, it throws and rolls back.
        /// </summary>
        public void saveNumBudgetDataList(BudgetDataList bgDataList, string organizer, bool isCtrlVersion)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin(IsolationLevel.ReadCommitted);
                string strSql, strInsert;
                SqlCommand sqlCmd = Transaction.NewCommand();
                SqlDataReader sqlReader = null;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // The dataset is read through its XML form. Each BG_FormBGDatas element carries
                // nested BG_FormListBGDatas period elements.
                doc.LoadXml(bgDataList.GetXml());
                System.Xml.XmlElement root = doc.DocumentElement;
                System.Xml.XmlNodeList nodes = root.SelectNodes("BG_FormBGDatas");
                foreach (System.Xml.XmlNode bgDataNode in nodes)
                {
                    string cFormCode = bgDataNode.SelectSingleNode("cFormCode").InnerText;
                    string cItemCode = bgDataNode.SelectSingleNode("cItemCode").InnerText;
                    string cTargetCode = bgDataNode.SelectSingleNode("cTargetCode").InnerText;
                    string strTargetCode = cTargetCode.Substring(0, 1) + "2" + cTargetCode.Substring(2);
                    string cVersionCode = bgDataNode.SelectSingleNode("cVersionCode").InnerText;
                    string cCaliberKey1 = bgDataNode.SelectSingleNode("cCaliberKey1").InnerText;
                    string cCaliberCode1 = bgDataNode.SelectSingleNode("cCaliberCode1").InnerText;
                    string cCaliberKey2 = bgDataNode.SelectSingleNode("cCaliberKey2").InnerText;
                    string cCaliberCode2 = bgDataNode.SelectSingleNode("cCaliberCode2").InnerText;
                    string cCaliberKey3 = bgDataNode.SelectSingleNode("cCaliberKey3").InnerText;
                    string cCaliberCode3 = bgDataNode.SelectSingleNode("cCaliberCode3").InnerText;
                    string cPeriodType = Convert.ToInt32(bgDataNode.SelectSingleNode("iPeriodType").InnerText).ToString();
                    string cFBDId = "";

                    // All three caliber pairs are compared, including empty ones. The row is found
                    // only when its stored values equal the XML text exactly.
                    strSql = "select cFBDId from BG_FormBGDatas where cItemCode = \'" + SqlEscape(cItemCode) + "\' and cTargetCode=\'" + SqlEscape(cTargetCode)
                                  + "\' and cCaliberKey1=\'" + SqlEscape(cCaliberKey1) + "\' and cCaliberCode1=\'" + cCaliberCode1.Replace("\'", "\'\'")
                                  + "\' and cCaliberKey2=\'" + SqlEscape(cCaliberKey2) + "\' and cCaliberCode2=\'" + cCaliberCode2.Replace("\'", "\'\'")
                                  + "\' and cCaliberKey3=\'" + SqlEscape(cCaliberKey3) + "\' and cCaliberCode3=\'" + cCaliberCode3.Replace("\'", "\'\'")
                                  + "\' and cVersionCode=\'" + SqlEscape(cVersionCode) + "\' and cFormCode=\'" + SqlEscape(cFormCode) + "\'";
                    sqlCmd.CommandText = strSql;
                    sqlCmd.CommandType = CommandType.Text;
                    sqlReader = sqlCmd.ExecuteReader();

                    // When no budget row matches, cFBDId stays "". The list rows below are then
                    // inserted with an empty id.
                    if (sqlReader.Read())
                    {
                        cFBDId = sqlReader["cFBDId"].ToString();
                    }
                    sqlReader.Close();
                    string cFFId = "";
                    if (isCtrlVersion)
                    {
                        // The execution row is matched on the target with '2' as its second
                        // character, and without a version.
                        strSql = "select cFFDId from BG_FormFactDatas where cItemCode = \'" + SqlEscape(cItemCode) + "\' and cTargetCode=\'" + SqlEscape(strTargetCode)
                            + "\' and cCaliberKey1=\'" + SqlEscape(cCaliberKey1) + "\' and cCaliberCode1=\'" + cCaliberCode1.Replace("\'", "\'\'")
                            + "\' and cCaliberKey2=\'" + SqlEscape(cCaliberKey2) + "\' and cCaliberCode2=\'" + cCaliberCode2.Replace("\'", "\'\'")
                            + "\' and cCaliberKey3=\'" + SqlEscape(cCaliberKey3) + "\' and cCaliberCode3=\'" + cCaliberCode3.Replace("\'", "\'\'")
                            + "\' and cFormCode=\'" + SqlEscape(cFormCode) + "\'";
                        sqlCmd.CommandText = strSql;
                        sqlCmd.CommandType = CommandType.Text;
                        sqlReader = sqlCmd.ExecuteReader();
                        if (sqlReader.Read())
                        {
                            cFFId = sqlReader["cFFDId"].ToString();
                        }
                        sqlReader.Close();
                    }
                    System.Xml.XmlNodeList periods = bgDataNode.SelectNodes("BG_FormListBGDatas");
                    foreach (System.Xml.XmlNode perNode in periods)
                    {
                        string cPeriod = Convert.ToInt32(perNode.SelectSingleNode("iPeriod").InnerText).ToString();
                        string cOrder = Convert.ToInt32(perNode.SelectSingleNode("iOrder").InnerText).ToString();

                        strSql = "select cFBDId, iState  from BG_FormListBGDatas where ";
                        strSql += "cFBDId=\'" + SqlEscape(cFBDId) + "\' and iPeriodType";
                        strSql += " = " + cPeriodType + " and iPeriod = " + cPeriod;
                        sqlCmd.CommandText = strSql;
                        sqlCmd.CommandType = CommandType.Text;
                        sqlReader = sqlCmd.ExecuteReader();
                        // A new list row starts in state 0 (drafting) with bIsText 0 and the order
                        // the client sent. An existing row keeps its stored order.
                        if (!sqlReader.Read())
                        {
                            sqlReader.Close();

                            strInsert = "insert into BG_FormListBGDatas (cFBDId,iPeriodType,iPeriod,cOrganizer,iState,bIsText,iOrder) values(\'";
                            strInsert += SqlEscape(cFBDId) + "\'," + cPeriodType + "," + cPeriod + ",\'" + SqlEscape(organizer) + "\'" + ",0 ,0," + cOrder + ")";
                            sqlCmd.CommandText = strInsert;
                            sqlCmd.CommandType = CommandType.Text;
                            sqlCmd.ExecuteNonQuery();
                        }
                        else
                        {
                            int iState = Convert.ToInt16(sqlReader["iState"]);
                            sqlReader.Close();
                            // Any state above 0 means submitted or audited. Saving over it is
                            // refused, and the whole save rolls back.
                            if (iState > 0)
                            {
                                throw new Exception("要保存的预算行数据不是编制状态，请重新刷新数据！");
                            }  
                        }
                        if (!sqlReader.IsClosed) sqlReader.Close();

                        // An execution list row is added only when an execution data row was found
                        // above. Otherwise this period is skipped.
                        if (isCtrlVersion)
                        {
                            //执行预算表
                            if (cFFId == "") continue;

                            strSql = "select cFFDId from BG_FormFactListBGDatas where cFFDId=\'" + SqlEscape(cFFId) + "\' and iPeriodType="
                                    + cPeriodType + " and iPeriod=" + cPeriod;
                            sqlCmd.CommandText = strSql;
                            sqlCmd.CommandType = CommandType.Text;
                            sqlReader = sqlCmd.ExecuteReader();
                            if (!sqlReader.Read())
                            {
                                sqlReader.Close();
                                strInsert = "insert into BG_FormFactListBGDatas (cFFDId,iPeriodType,iPeriod,bIsText,iOrder) values(\'" + SqlEscape(cFFId)
                                             + "\'," + cPeriodType + "," + cPeriod + ",0," + cOrder + ")";
                                sqlCmd.CommandText = strInsert;
                                sqlCmd.CommandType = CommandType.Text;
                                sqlCmd.ExecuteNonQuery();
                            }
                            if (!sqlReader.IsClosed) sqlReader.Close();
                        }
                    }
                }
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Deletes the given numeric list rows in the caller's transaction, and removes a budget
        /// row once it has no list rows left. Execution rows follow when there is a control
        /// version. Afterwards it renumbers the remaining orders so they run from 1 without gaps.
        /// </summary>
        public void delNumBudgetDataList(BudgetDataList bgDataList, TransactionWrapper transaction, string formCode, string versionCode, string organCode)
        {
            CtrlVersionAccess objCtrlAccess = new CtrlVersionAccess(GetLoginData(), Transaction);
            bool isCtrlVersion = false;
            if (objCtrlAccess.GetCtrlVersion(versionCode) != null)
                isCtrlVersion = true;
            //GUID->BudgetList
            Hashtable htDataList = new Hashtable();
                        //GUID->ArrayList
            Hashtable htListList = new Hashtable();
            // Each data row is paired with its list rows by cFBDId. A data row with no list rows
            // gets a null list, and enumerating that list throws.
            foreach (DataRow dr in bgDataList.DSBudgetDataLists.Rows)
            {
                if (!htListList.ContainsKey(dr["cFBDId"].ToString()))
                {
                    ArrayList arr = new ArrayList();
                    arr.Add(dr);
                    htListList.Add(dr["cFBDId"].ToString(), arr);
                }
                else
                {
                    ArrayList arr = (ArrayList)htListList[dr["cFBDId"].ToString()];
                    arr.Add(dr);
                }
            }
            foreach (BudgetDataAntetype.BG_FormBGDatasRow dr in bgDataList.BG_FormBGDatas.Rows)
            {
                if (!htDataList.ContainsKey(dr["cFBDId"]))
                {
                    ArrayList arrs = (ArrayList)htListList[dr["cFBDId"].ToString()];
                    BudgetList bl = new BudgetList(dr, arrs);
                    htDataList.Add(dr["cFBDId"], bl);
                }
            }
            SqlDataReader sdr = null;

            SortedList arrayIndexs = new SortedList();

            // The current orders must be read before anything is deleted, because the renumbering
            // below works on this snapshot.
            ArrayList arrList = GetAllBudgetListByForm(formCode, versionCode, organCode, false);
            // orderWidth is the number of digits in the row count. For 12 rows it is 2, so order "3" is
            // padded to "03" and the string keys of the SortedList sort in numeric order.
            int orderWidth = arrList.Count.ToString().Length;

            try
            {
                SqlCommand command = transaction.NewCommand();
               
                //取得各级列表的位置
                foreach (BudgetList blKey in htDataList.Values)
                {
                    BudgetDataAntetype.BG_FormBGDatasRow key = blKey.dr;
                    foreach (DataRow listRow in blKey.BudgetDataListRows)
                    {
                        //删除BG_FormListBgDatas
                        string sql = "delete from BG_FormListBGDatas where " + "cFBDId=\'" + SqlEscape(key.cFBDId)
                            + "\' and iPeriodType" + " = " + key.iPeriodType + " and iPeriod = " + listRow["iPeriod"].ToString();
                        command.CommandText = sql;
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                        //删除预算主体表线索表，根据预算类型按周期删除
                        string strPeriod = "";
                        // For quarterly data (type 1), quarter q is stored in month column 3q−2.
                        // Quarter 2 clears fPeriod4.
                        if (key.iPeriodType == 1)
                        {
                            int iPeriod = Convert.ToInt32(listRow["iPeriod"].ToString()) * 3 - 2;
                            strPeriod = "fPeriod" + iPeriod.ToString();
                        }
                        else
                            strPeriod = "fPeriod" + listRow["iPeriod"].ToString();

                        string strDelData = "update BG_FormBGDatas set " + strPeriod + " = 0 where cFBDId=\'" + SqlEscape(key.cFBDId) + "\'";
                        command.CommandText = strDelData;
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();

                        // On execution data the whole span of the deleted period is cleared: one
                        // column for types 0 and 3, the three months of a quarter for type 1, and
                        // all twelve columns for type 2.
                        if (isCtrlVersion)
                        {
                            sql = "delete from BG_FormFactListBGDatas where cFFDId" + " =\'" + SqlEscape(key.cFBDId)
                                + "\' and iPeriodType" + " = " + key.iPeriodType + " and iPeriod = " + listRow["iPeriod"].ToString();
                            command.CommandText = sql;
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();


                            //删除预算主体表线索表，根据预算类型按周期删除
                            if (key.iPeriodType == 0 || key.iPeriodType == 3)
                            {
                                string period = "fPeriod" + listRow["iPeriod"].ToString();

                                strDelData = "update BG_FormFactDatas set " + strPeriod + " = 0 where cFFDId =\'" + SqlEscape(key.cFBDId) + "\'";
                                command.CommandText = strDelData;
                                command.CommandType = CommandType.Text;
                                command.ExecuteNonQuery();
                            }
                            // Quarter 3 gives month 7, and fPeriod7, fPeriod8 and fPeriod9 are
                            // zeroed.
                            if (key.iPeriodType == 1)
                            {
                                int iPeriod = Convert.ToInt32(listRow["iPeriod"]) * 3 - 2;

                                for (int i = 0; i < 3; i++)
                                {
                                    int ip = iPeriod + i;
                                    strDelData = "update BG_FormFactDatas set fPeriod" + ip + " = 0 where cFFDId =\'" + SqlEscape(key.cFBDId) + "\'";
                                    command.CommandText = strDelData;
                                    command.CommandType = CommandType.Text;
                                    command.ExecuteNonQuery();
                                }
                            }
                            if (key.iPeriodType == 2)
                            {
                                for (int i = 1; i <= 12; i++)
                                {

                                    strDelData = "update BG_FormFactDatas set fPeriod" + i + " = 0 where cFFDId =\'" + SqlEscape(key.cFBDId) + "\'";
                                    command.CommandText = strDelData;
                                    command.CommandType = CommandType.Text;
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                        string strIndex = "";
                        if (listRow["iOrder"].ToString().Length < orderWidth)
                        {
                            for (int i = 0; i < orderWidth - listRow["iOrder"].ToString().Length; i++)
                            {
                                strIndex += "0";
                            }
                        }
                        if (!arrayIndexs.ContainsKey(strIndex + listRow["iOrder"].ToString()))
                        {
                            arrayIndexs.Add(strIndex + listRow["iOrder"].ToString(), "");
                        }
                    }
                    //判断列表中还有没有同cFBDId的记录，如果没有删除预算行表
                    string strSqlBudgetList = "select cFBDId from BG_FormListBGDatas where " + "cFBDId=\'" + SqlEscape(key.cFBDId) + "\'";
                    command.CommandText = strSqlBudgetList;
                    command.CommandType = CommandType.Text;
                    sdr = command.ExecuteReader();
                    if (!sdr.Read())
                    {
                        sdr.Close();
                        // Rows are matched on the last three characters of the target, and null
                        // calibers are treated as empty. This way a row stored with NULL calibers
                        // matches a key whose calibers are empty.
                        string sqlTable = "DELETE FROM BG_FormBgDatas WHERE cItemCode = \'" + SqlEscape(key.cItemCode)
                                        + "\' AND RIGHT(cTargetCode,3) = RIGHT(\'" + SqlEscape(key.cTargetCode) + "\',3) AND"
                                          + " isnull(cCaliberKey1, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey1) + "\', N\'\') AND isnull(cCaliberCode1, N\'\') = isnull(\'" + key.cCaliberCode1.Replace("\'", "\'\'") + "\', N\'\') AND "
                                          + " isnull(cCaliberKey2, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey2) + "\', N\'\') AND isnull(cCaliberCode2, N\'\') = isnull(\'" + key.cCaliberCode2.Replace("\'", "\'\'") + "\', N\'\') AND "
                                          + " isnull(cCaliberKey3, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey3) + "\', N\'\') AND isnull(cCaliberCode3, N\'\') = isnull(\'" + key.cCaliberCode3.Replace("\'", "\'\'") + "\', N\'\') AND ";
                        sqlTable += " cVersionCode = \'" + SqlEscape(key.cVersionCode) + "\'";
                        command.CommandText = sqlTable;
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                        if (isCtrlVersion)
                        {
                            sqlTable = "DELETE FROM BG_FormFactDatas WHERE cItemCode = \'" + SqlEscape(key.cItemCode)
                                        + "\' AND RIGHT(cTargetCode,3) = RIGHT(\'" + SqlEscape(key.cTargetCode) + "\',3) AND"
                                          + " isnull(cCaliberKey1, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey1) + "\', N\'\') AND isnull(cCaliberCode1, N\'\') = isnull(\'" + key.cCaliberCode1.Replace("\'", "\'\'") + "\', N\'\') AND "
                                          + " isnull(cCaliberKey2, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey2) + "\', N\'\') AND isnull(cCaliberCode2, N\'\') = isnull(\'" + key.cCaliberCode2.Replace("\'", "\'\'") + "\', N\'\') AND "
                                          + " isnull(cCaliberKey3, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey3) + "\', N\'\') AND isnull(cCaliberCode3, N\'\') = isnull(\'" + key.cCaliberCode3.Replace("\'", "\'\'") + "\', N\'\') ";
                            command.CommandText = sqlTable;
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();
                        }
                    }
                    else
                        sdr.Close();
                }
                if (arrayIndexs.Count > 0)
                {
                    int iOrderIndexNum = 0;
                    // The deleted orders are removed from the highest down, so each RemoveAt(order
                    // − 1) still points at the right entry. With orders 1–5 and 2 and 4 deleted,
                    // index 3 is removed first and then index 1.
                    for (int i = arrayIndexs.Count - 1; i >= 0; i--)
                    {
                        iOrderIndexNum = Convert.ToInt32(arrayIndexs.GetKey(i));

                        if (arrList.Count > 0)
                        {
                            arrList.RemoveAt(iOrderIndexNum - 1);
                        }

                    }
                    // After the loop, iOrderIndexNum holds the smallest deleted order. Renumbering
                    // starts there, because earlier rows keep their numbers. In the example above,
                    // the list [1, 3, 5] becomes 1, 2, 3.
                    iOrderIndexNum = iOrderIndexNum - 1;
                    for (int i = iOrderIndexNum; i < arrList.Count; i++)
                    {
                        DelBudgetListOrders dblo = (DelBudgetListOrders)arrList[i];

                        ArrayList arrs = dblo.arrs;
                        int j = i + 1;
                        foreach (DelBudgetList key in arrs)
                        {
                            string sql = "update BG_FormListBGDatas set iOrder = " + j;
                            sql += " where cFBDId =\'" + SqlEscape(key.GUID) + "\' and iPeriodType =" + key.periodType
                                                  + " and iPeriod = " + key.period;
                            command.CommandText = sql;
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();

                            if (isCtrlVersion)
                            {
                                sql = "update BG_FormFactListBGDatas set iOrder = " + j;
                                sql += " where cFFDId =\'" + SqlEscape(key.GUID) + "\' and iPeriodType =" + key.periodType
                                                      + " and iPeriod = " + key.period;
                                command.CommandText = sql;
                                command.CommandType = CommandType.Text;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Text version of saveExeNumBudgetData. It runs on the caller's open connection and
        /// transaction, and never opens or closes one itself.
        /// </summary>
        public void saveExeTextBudgetData(BudgetDataText bgDataText, string formCode)
        {
            string strSql;
            SqlCommand sqlCmd = Transaction.NewCommand();
            SqlDataReader sqlReader = null;
            try
            {
                foreach (BudgetDataAntetype.BG_FormBGDatasRow dr in bgDataText.BG_FormBGDatas.Rows)
                {
                    string targetCode = dr.cTargetCode;//指标
                    targetCode = targetCode.Substring(0, 1) + "2" + targetCode.Substring(2);

                    strSql = "select cFFDId from bg_formFactTextDatas where cItemCode = \'" + SqlEscape(dr.cItemCode) + "\' and cTargetCode=\'" + SqlEscape(targetCode) + "\'";
                    if (!dr.IscCaliberKey1Null())
                        strSql += " and cCaliberKey1=\'" + SqlEscape(dr.cCaliberKey1) + "\' and cCaliberCode1=\'" + dr.cCaliberCode1.Replace("\'", "\'\'") + "\'";
                    if (!dr.IscCaliberKey2Null())
                        strSql += " and cCaliberKey2=\'" + SqlEscape(dr.cCaliberKey2) + "\' and cCaliberCode2=\'" + dr.cCaliberCode2.Replace("\'", "\'\'") + "\'";
                    if (!dr.IscCaliberKey3Null())
                        strSql += " and cCaliberKey3=\'" + SqlEscape(dr.cCaliberKey3) + "\' and cCaliberCode3=\'" + dr.cCaliberCode3.Replace("\'", "\'\'") + "\'";

                    sqlCmd.CommandText = strSql;
                    sqlCmd.CommandType = CommandType.Text;
                    sqlReader = sqlCmd.ExecuteReader();
                    if (sqlReader.Read())
                    {
                        sqlReader.Close();
                        continue;
                    }
                    else
                        sqlReader.Close();
                    strSql = GetInsertExecDataSql("BG_FormFactTextDatas", dr, formCode);
                    sqlCmd.CommandText = strSql;
                    sqlCmd.CommandType = CommandType.Text;
                    sqlCmd.ExecuteNonQuery();
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Text version of saveNumBudgetDataList. New list rows get bIsText 1, and the state rules
        /// are the same.
        /// </summary>
        public void saveTextBudgetDataList(BudgetDataListText bgDataListText, string organizer, bool isCtrlVersion)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin(IsolationLevel.ReadCommitted);
                string strSql, strInsert;
                SqlCommand cmd = Transaction.NewCommand();
                SqlDataReader sqlReader = null;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(bgDataListText.GetXml());
                System.Xml.XmlElement root = doc.DocumentElement;
                System.Xml.XmlNodeList nodes = root.SelectNodes("BG_FormBGTextDatas");
                foreach (System.Xml.XmlNode bgDataListTextNode in nodes)
                {
                    string cFormCode = bgDataListTextNode.SelectSingleNode("cFormCode").InnerText;
                    string cItemCode = bgDataListTextNode.SelectSingleNode("cItemCode").InnerText;
                    string cTargetCode = bgDataListTextNode.SelectSingleNode("cTargetCode").InnerText;
                    string strTargetCode = cTargetCode.Substring(0, 1) + "2" + cTargetCode.Substring(2);
                    string cVersionCode = bgDataListTextNode.SelectSingleNode("cVersionCode").InnerText;
                    string cCaliberKey1 = bgDataListTextNode.SelectSingleNode("cCaliberKey1").InnerText;
                    string cCaliberCode1 = bgDataListTextNode.SelectSingleNode("cCaliberCode1").InnerText;
                    string cCaliberKey2 = bgDataListTextNode.SelectSingleNode("cCaliberKey2").InnerText;
                    string cCaliberCode2 = bgDataListTextNode.SelectSingleNode("cCaliberCode2").InnerText;
                    string cCaliberKey3 = bgDataListTextNode.SelectSingleNode("cCaliberKey3").InnerText;
                    string cCaliberCode3 = bgDataListTextNode.SelectSingleNode("cCaliberCode3").InnerText;
                    string cPeriodType = Convert.ToInt32(bgDataListTextNode.SelectSingleNode("iPeriodType").InnerText).ToString();
                    string cFBDId = "";

                    strSql = "select cFBDId from BG_FormBGTextDatas where cItemCode = \'" + SqlEscape(cItemCode) + "\' and cTargetCode=\'" + SqlEscape(cTargetCode)
                                  + "\' and cCaliberKey1=\'" + SqlEscape(cCaliberKey1) + "\' and cCaliberCode1=\'" + cCaliberCode1.Replace("\'", "\'\'")
                                  + "\' and cCaliberKey2=\'" + SqlEscape(cCaliberKey2) + "\' and cCaliberCode2=\'" + cCaliberCode2.Replace("\'", "\'\'")
                                  + "\' and cCaliberKey3=\'" + SqlEscape(cCaliberKey3) + "\' and cCaliberCode3=\'" + cCaliberCode3.Replace("\'", "\'\'")
                                  + "\' and cVersionCode=\'" + SqlEscape(cVersionCode) + "\' and cFormCode=\'" + SqlEscape(cFormCode) + "\'";

                    cmd.CommandText = strSql;
                    cmd.CommandType = CommandType.Text;
                    sqlReader = cmd.ExecuteReader();
                    if (sqlReader.Read())
                    {
                        cFBDId = sqlReader["cFBDId"].ToString();
                    }
                    sqlReader.Close();
                    string cFFId = "";
                    if (isCtrlVersion)
                    {
                        strSql = "select cFFDId from BG_FormFactTextDatas where cItemCode = \'" + SqlEscape(cItemCode) + "\' and cTargetCode=\'" + SqlEscape(strTargetCode)
                            + "\' and cCaliberKey1=\'" + SqlEscape(cCaliberKey1) + "\' and cCaliberCode1=\'" + cCaliberCode1.Replace("\'", "\'\'")
                            + "\' and cCaliberKey2=\'" + SqlEscape(cCaliberKey2) + "\' and cCaliberCode2=\'" + cCaliberCode2.Replace("\'", "\'\'")
                            + "\' and cCaliberKey3=\'" + SqlEscape(cCaliberKey3) + "\' and cCaliberCode3=\'" + cCaliberCode3.Replace("\'", "\'\'")
                            + "\' and cFormCode=\'" + SqlEscape(cFormCode) + "\'";
                        cmd.CommandText = strSql;
                        cmd.CommandType = CommandType.Text;
                        sqlReader = cmd.ExecuteReader();
                        if (sqlReader.Read())
                        {
                            cFFId = sqlReader["cFFDId"].ToString();
                        }
                        sqlReader.Close();
                    }
                    System.Xml.XmlNodeList periods = bgDataListTextNode.SelectNodes("BG_FormListBGDatas");
                    foreach (System.Xml.XmlNode perNode in periods)
                    {
                        string cPeriod = Convert.ToInt32(perNode.SelectSingleNode("iPeriod").InnerText).ToString();
                        string cOrder = Convert.ToInt32(perNode.SelectSingleNode("iOrder").InnerText).ToString();

                        strSql = "select cFBDId, iState from BG_FormListBGDatas where ";
                        strSql += "cFBDId=\'" + SqlEscape(cFBDId) + "\' and iPeriodType";
                        strSql += " = " + cPeriodType + " and iPeriod = " + cPeriod;
                        cmd.CommandText = strSql;
                        cmd.CommandType = CommandType.Text;
                        sqlReader = cmd.ExecuteReader();
                        if (!sqlReader.Read())
                        {
                            sqlReader.Close();

                            strInsert = "insert into BG_FormListBGDatas (cFBDId,iPeriodType,iPeriod,cOrganizer,iState,bIsText,iOrder) values(\'";
                            strInsert += SqlEscape(cFBDId) + "\'," + cPeriodType + "," + cPeriod + ",\'" + SqlEscape(organizer) + "\'" + ",0 ,1," + cOrder + ")";
                            cmd.CommandText = strInsert;
                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            int iState = Convert.ToInt16(sqlReader["iState"]);
                            sqlReader.Close();
                            if (iState > 0)
                            {
                                throw new Exception("要保存的预算行数据不是编制状态，请重新刷新数据！");
                            }  
                        }
                        if (!sqlReader.IsClosed) sqlReader.Close();
                        if (isCtrlVersion)
                        {
                            if (cFFId == "") continue;

                            strSql = "select cFFDId from BG_FormFactListBGDatas where cFFDId=\'" + SqlEscape(cFFId) + "\' and iPeriodType="
                                    + cPeriodType + " and iPeriod=" + cPeriod;
                            cmd.CommandText = strSql;
                            cmd.CommandType = CommandType.Text;
                            sqlReader = cmd.ExecuteReader();
                            if (!sqlReader.Read())
                            {
                                sqlReader.Close();
                                strInsert = "insert into BG_FormFactListBGDatas (cFFDId,iPeriodType,iPeriod,bIsText,iOrder) values(\'" + SqlEscape(cFFId)
                                             + "\'," + cPeriodType + "," + cPeriod + ",1," + cOrder + ")";
                                cmd.CommandText = strInsert;
                                cmd.CommandType = CommandType.Text;
                                cmd.ExecuteNonQuery();
                            }
                            if (!sqlReader.IsClosed) sqlReader.Close();
                        }
                    }
                }
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Text version of delNumBudgetDataList. It deletes list rows and renumbers them in the
        /// same way. Unlike the numeric version, it does not zero period columns of the remaining
        /// data rows.
        /// </summary>
        public void delTextBudgetDataList(BudgetDataListText bgDataListText, TransactionWrapper transaction, string formCode, string versionCode, string organCode)
        {
            CtrlVersionAccess objCtrlAccess = new CtrlVersionAccess(GetLoginData(), Transaction);
            bool isCtrlVersion = false;
            if (objCtrlAccess.GetCtrlVersion(versionCode) != null)
                isCtrlVersion = true;
            Hashtable htDataList = new Hashtable();
            Hashtable htListList = new Hashtable();
            foreach (DataRow dr in bgDataListText.DSBudgetDataLists.Rows)
            {
                if (!htListList.ContainsKey(dr["cFBDId"].ToString()))
                {
                    ArrayList arr = new ArrayList();
                    arr.Add(dr);
                    htListList.Add(dr["cFBDId"].ToString(), arr);
                }
                else
                {
                    ArrayList arr = (ArrayList)htListList[dr["cFBDId"].ToString()];
                    arr.Add(dr);
                }
            }
            foreach (BudgetDataAntetype.BG_FormBGDatasRow dr in bgDataListText.BG_FormBGDatas.Rows)
            {
                if (!htDataList.ContainsKey(dr["cFBDId"]))
                {
                    ArrayList arrs = (ArrayList)htListList[dr["cFBDId"].ToString()];
                    BudgetListText bl = new BudgetListText(dr, arrs);
                    htDataList.Add(dr["cFBDId"], bl);
                }
            }
            SqlDataReader sdr = null;

            SortedList arrayIndexs = new SortedList();

            ArrayList arrList = GetAllBudgetListByForm(formCode, versionCode, organCode, true);
            int orderWidth = arrList.Count.ToString().Length;

            try
            {
                SqlCommand command = transaction.NewCommand();

                //取得各级列表的位置
                foreach (BudgetListText blKey in htDataList.Values)
                {
                    BudgetDataAntetype.BG_FormBGDatasRow key = blKey.dr;
                    foreach (DataRow listRow in blKey.BudgetDataListTextRows)
                    {
                        //删除BG_FormListBgDatas
                        string sql = "delete from BG_FormListBGDatas where " + "cFBDId=\'" + SqlEscape(key.cFBDId)
                            + "\' and iPeriodType" + " = " + key.iPeriodType + " and iPeriod = " + listRow["iPeriod"].ToString();
                        command.CommandText = sql;
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();

                        if (isCtrlVersion)
                        {
                            sql = "delete from BG_FormFactListBGDatas where cFFDId" + " =\'" + SqlEscape(key.cFBDId)
                                + "\' and iPeriodType" + " = " + key.iPeriodType + " and iPeriod = " + listRow["iPeriod"].ToString();
                            command.CommandText = sql;
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();
                        }

                        string strIndex = "";
                        if (listRow["iOrder"].ToString().Length < orderWidth)
                        {
                            for (int i = 0; i < orderWidth - listRow["iOrder"].ToString().Length; i++)
                            {
                                strIndex += "0";
                            }
                        }
                        if (!arrayIndexs.ContainsKey(strIndex + listRow["iOrder"].ToString()))
                        {
                            arrayIndexs.Add(strIndex + listRow["iOrder"].ToString(), "");
                        }
                    }
                    //判断列表中还有没有同cFBDId的记录，如果没有删除预算行表
                    string strSqlBudgetList = "select cFBDId from BG_FormListBGDatas where " + "cFBDId=\'" + SqlEscape(key.cFBDId) + "\'";
                    command.CommandText = strSqlBudgetList;
                    command.CommandType = CommandType.Text;
                    sdr = command.ExecuteReader();
                    if (!sdr.Read())
                    {
                        sdr.Close();
                        string sqlTable = "DELETE FROM BG_FormBGTextDatas WHERE cItemCode = \'" + SqlEscape(key.cItemCode)
                                        + "\' AND RIGHT(cTargetCode,3) = RIGHT(\'" + SqlEscape(key.cTargetCode) + "\',3) AND"
                                          + " isnull(cCaliberKey1, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey1) + "\', N\'\') AND isnull(cCaliberCode1, N\'\') = isnull(\'" + key.cCaliberCode1.Replace("\'", "\'\'") + "\', N\'\') AND "
                                          + " isnull(cCaliberKey2, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey2) + "\', N\'\') AND isnull(cCaliberCode2, N\'\') = isnull(\'" + key.cCaliberCode2.Replace("\'", "\'\'") + "\', N\'\') AND "
                                          + " isnull(cCaliberKey3, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey3) + "\', N\'\') AND isnull(cCaliberCode3, N\'\') = isnull(\'" + key.cCaliberCode3.Replace("\'", "\'\'") + "\', N\'\') AND ";
                        sqlTable += " cVersionCode = \'" + SqlEscape(key.cVersionCode) + "\'";

                        command.CommandText = sqlTable;
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                        if (isCtrlVersion)
                        {
                            sqlTable = "DELETE FROM BG_FormFactTextDatas WHERE cItemCode = \'" + SqlEscape(key.cItemCode)
                                            + "\' AND RIGHT(cTargetCode,3) = RIGHT(\'" + SqlEscape(key.cTargetCode) + "\',3) AND"
                                              + " isnull(cCaliberKey1, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey1) + "\', N\'\') AND isnull(cCaliberCode1, N\'\') = isnull(\'" + key.cCaliberCode1.Replace("\'", "\'\'") + "\', N\'\') AND "
                                              + " isnull(cCaliberKey2, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey2) + "\', N\'\') AND isnull(cCaliberCode2, N\'\') = isnull(\'" + key.cCaliberCode2.Replace("\'", "\'\'") + "\', N\'\') AND "
                                              + " isnull(cCaliberKey3, N\'\') = isnull(\'" + SqlEscape(key.cCaliberKey3) + "\', N\'\') AND isnull(cCaliberCode3, N\'\') = isnull(\'" + key.cCaliberCode3.Replace("\'", "\'\'") + "\', N\'\') ";
                            command.CommandText = sqlTable;
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();
                        }
                    }
                    else
                        sdr.Close();
                }
                if (arrayIndexs.Count > 0)
                {
                    int iOrderIndexNum = 0;
                    for (int i = arrayIndexs.Count - 1; i >= 0; i--)
                    {
                        iOrderIndexNum = Convert.ToInt32(arrayIndexs.GetKey(i));

                        if (arrList.Count > 0)
                        {
                            arrList.RemoveAt(iOrderIndexNum - 1);
                        }

                    }
                    iOrderIndexNum = iOrderIndexNum - 1;
                    for (int i = iOrderIndexNum; i < arrList.Count; i++)
                    {
                        DelBudgetListOrders dblo = (DelBudgetListOrders)arrList[i];

                        ArrayList arrs = dblo.arrs;
                        int j = i + 1;
                        foreach (DelBudgetList key in arrs)
                        {
                            string sql = "update BG_FormListBGDatas set iOrder = " + j;
                            sql += " where cFBDId =\'" + SqlEscape(key.GUID) + "\' and iPeriodType =" + key.periodType
                                                  + " and iPeriod = " + key.period;
                            command.CommandText = sql;
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();

                            if (isCtrlVersion)
                            {
                                sql = "update BG_FormFactListBGDatas set iOrder = " + j;
                                sql += " where cFFDId =\'" + SqlEscape(key.GUID) + "\' and iPeriodType =" + key.periodType
                                                      + " and iPeriod = " + key.period;
                                command.CommandText = sql;
                                command.CommandType = CommandType.Text;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Sets iOrder for list rows chosen by their three caliber codes and period. Each key of ht
        /// has the form "code1&lt;&gt;code2&lt;&gt;code3&lt;&gt;period", and its value is the new
        /// order. When type is "Budget", the budget list is updated; any other value updates the
        /// execution list. Because of the char-split, the fields are at indexes 0, 2, 4 and 6.
        /// </summary>
        public void doClearRepeat(string type, string formCode, string versionCode, Hashtable ht)
        {
            string strSql = "";

            Transaction.Open();
            SqlCommand cmd = Transaction.NewCommand();
            try
            {
                foreach (string key in ht.Keys)
                {
                    string[] values = key.Split("<>".ToCharArray());
                    string caliberCode1 = SqlEscape(values[0]);
                    string caliberCode2 = SqlEscape(values[2]);
                    string caliberCode3 = SqlEscape(values[4]);
                    // period and order go through Convert.ToInt32, so only integers reach the SQL
                    // text.
                    string period = Convert.ToInt32(values[6]).ToString();
                    string order = Convert.ToInt32(ht[key]).ToString();
                    if (type == "Budget")
                    {
                        strSql = "update BG_FormListBGDatas set iOrder=" + order + " where cFBDId in ";
                        strSql += "( select cFBDId from BG_FormBgDatas where cFormCode=\'" + SqlEscape(formCode) + "\'" + "and cVersionCode=\'" + SqlEscape(versionCode) + "\'";
                        strSql += "and cCaliberCode1=\'" + caliberCode1 + "\'" + " and cCaliberCode2=\'" + caliberCode2 + "\'" + " and cCaliberCode3=\'" + caliberCode3 + "\'";
                        strSql += "union select cFBDId from bg_formbgtextdatas where cFormCode=\'" + SqlEscape(formCode) + "\'" + "and cVersionCode=\'" + SqlEscape(versionCode) + "\'";
                        strSql += "and cCaliberCode1=\'" + caliberCode1 + "\'" + " and cCaliberCode2=\'" + caliberCode2 + "\'" + " and cCaliberCode3=\'" + caliberCode3 + "\'";
                        strSql += ") and iPeriod=" + period;
                    }
                    else
                    {
                        strSql = "update BG_FormFactListBGDatas set iOrder=" + order + " where cFFDId in ";
                        strSql += "( select cFFDId from BG_FormFactDatas where cFormCode=\'" + SqlEscape(formCode) + "\'";
                        strSql += "and cCaliberCode1=\'" + caliberCode1 + "\'" + " and cCaliberCode2=\'" + caliberCode2 + "\'" + " and cCaliberCode3=\'" + caliberCode3 + "\'";
                        strSql += "union select cFFDId from BG_FormFactTextDatas where cFormCode=\'" + SqlEscape(formCode) + "\'";
                        strSql += "and cCaliberCode1=\'" + caliberCode1 + "\'" + " and cCaliberCode2=\'" + caliberCode2 + "\'" + " and cCaliberCode3=\'" + caliberCode3 + "\'";
                        strSql += ") and iPeriod=" + period;
                    }                   
                    cmd.CommandText = strSql;
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Runs BG_UpdateListFormRowID in a transaction and returns false with ShareString set on
        /// most failures. An error message that contains "lock" after its first character is raised
        /// instead as the Making.5555 AppException.
        /// </summary>
        public bool clearRepeatRow(string formCode, string versionCode, string organCode)
        {
            Transaction.Open();
            Transaction.Begin();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "[BG_UpdateListFormRowID]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@formCode", formCode);
                cmd.Parameters.Add("@organCode", organCode);
                cmd.Parameters.Add("@versionCode", versionCode);
                cmd.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                cmd.ExecuteNonQuery();
                Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                if (ex.Message.IndexOf("lock") > 0) throw new AppException("Making.5555");

                ShareString = ex.Message;
                return false;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Deletes the execution data of one organ, or of the whole form, through the batch below.
        /// A batch failure starting with "alreadysubmit" is shown as the Making.5029 resource text;
        /// any other error is shown with its own message.
        /// </summary>
        public bool DelOrganDataForFact(string formCode, string organCode)
        {
            try
            {
                Transaction.Open();
                SqlCommand sqlCmd = Transaction.NewCommand();
                Transaction.Begin();
                sqlCmd.CommandText = GetFormOrganDelFactDatasSql();
                sqlCmd.Parameters.AddWithValue("@formCode", formCode);
                sqlCmd.Parameters.AddWithValue("@organCode", organCode);
                sqlCmd.ExecuteNonQuery();
                Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                if (ex.Message.IndexOf("alreadysubmit") == 0)
                    ShareString = BudgetResMgr.GetResString("Making.5029");
                else
                    ShareString = ex.Message;

                return false;
            }
            finally
            {
                Transaction.Close();
            }
        }
        private string GetFormOrganDelFactDatasSql()
        {
            // When the form does not make data per duty organ and other organs are linked to it,
            // the batch does nothing. Otherwise, with no per-organ split, the organ becomes '' and
            // the form's whole execution data is cleared. Data already past state 1 blocks the
            // delete. The last two statements remove list rows left without a data row.
            string result = @"declare @same SMALLINT
set @same = (SELECT bMakingDutyOrganSame FROM BG_Form WHERE cFormCode = @formCode)
if (@same = 0 AND (SELECT COUNT(*) FROM BG_FormOrgan WHERE cFormCode = @formCode AND cOrganCode <> @organCode) > 0) RETURN
if @same = 0
	set @organCode = ''
IF (SELECT COUNT(*) FROM BG_FormData WHERE iState > 1 AND cFormCode = @formCode AND cOrganCode = @organCode) > 0
BEGIN
	RAISERROR ('alreadysubmit', 16, 1)
	RETURN
END
IF (@organCode <> '')
BEGIN
	DELETE FROM BG_FormFactDatas WHERE cFFDId IN (
		SELECT cFFDId FROM BG_FormFactDatas INNER JOIN BG_MKV_Target ON BG_MKV_Target.cItemCode = BG_FormFactDatas.cItemCode AND
			BG_MKV_Target.cTargetGroup = RIGHT(BG_FormFactDatas.cTargetCode,3)
		WHERE BG_MKV_Target.bInput = 1 AND BG_MKV_Target.cFormCode = @formCode AND cCaliberKey1= 'Organ' AND cCaliberCode1 = @organCode
	)
	DELETE FROM BG_FormFactTextDatas WHERE cFFDId IN (
		SELECT cFFDId FROM BG_FormFactTextDatas INNER JOIN BG_MKV_Target ON BG_MKV_Target.cItemCode = BG_FormFactTextDatas.cItemCode AND
		BG_MKV_Target.cTargetGroup = RIGHT(BG_FormFactTextDatas.cTargetCode,3)
		WHERE BG_MKV_Target.bInput = 1 AND BG_MKV_Target.cFormCode = @formCode AND cCaliberKey1= 'Organ' AND cCaliberCode1 = @organCode
	)
	DELETE FROM BG_FormFactDatas WHERE cFormCode = @formCode AND cCaliberKey1= 'Organ' AND cCaliberCode1 = @organCode
	DELETE FROM BG_FormFactTextDatas WHERE cFormCode = @formCode AND cCaliberKey1= 'Organ' AND cCaliberCode1 = @organCode
END
ELSE
BEGIN
	DELETE FROM BG_FormFactDatas WHERE cFFDId IN (
		SELECT cFFDId FROM BG_FormFactDatas INNER JOIN BG_MKV_Target ON BG_MKV_Target.cItemCode = BG_FormFactDatas.cItemCode AND
			BG_MKV_Target.cTargetGroup = RIGHT(BG_FormFactDatas.cTargetCode,3)
		WHERE BG_MKV_Target.bInput = 1 AND BG_MKV_Target.cFormCode = @formCode
	)
	DELETE FROM BG_FormFactTextDatas WHERE cFFDId IN (
		SELECT cFFDId FROM BG_FormFactTextDatas INNER JOIN BG_MKV_Target ON BG_MKV_Target.cItemCode = BG_FormFactTextDatas.cItemCode AND
		BG_MKV_Target.cTargetGroup = RIGHT(BG_FormFactTextDatas.cTargetCode,3)
		WHERE BG_MKV_Target.bInput = 1 AND BG_MKV_Target.cFormCode = @formCode
	)
	DELETE FROM BG_FormFactDatas WHERE cFormCode = @formCode
	DELETE FROM BG_FormFactTextDatas WHERE cFormCode = @formCode
END
   delete from bg_formlistbgdatas where cFBDId not in (select distinct cFBDId from bg_formbgdatas
   union select distinct cFBDId from bg_formbgtextdatas)
   delete from bg_formfactlistbgdatas where cFFDId not in (select distinct cFFDId from bg_formfactdatas
   union select distinct cFFDId from bg_formfacttextdatas)";
            return result;
        }
        /// <summary>
        /// Moves each row listed in xml (as "row" elements with cFBDId, iPeriodType and iPeriod)
        /// from state 0 to 1 and records the submitter. One row in another state aborts the batch
        /// and rolls back every row.
        /// </summary>
        public void SubmitBudgetDataList(string xml, string submitter)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                System.Xml.XmlElement root = doc.DocumentElement;

                System.Xml.XmlNodeList nodes = root.SelectNodes("row");
                SqlCommand sqlCommand = Transaction.NewCommand();

                foreach (System.Xml.XmlNode xmlNode in nodes)
                {
                    System.Xml.XmlAttribute cFBDIdAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("cFBDId");
                    string cFBDId = SqlEscape(cFBDIdAttribute.Value);
                    System.Xml.XmlAttribute iPeriodTypeAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("iPeriodType");
                    string iPeriodType = Convert.ToInt32(iPeriodTypeAttribute.Value).ToString();
                    System.Xml.XmlAttribute iPeriodAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("iPeriod");
                    string iPeriod = Convert.ToInt32(iPeriodAttribute.Value).ToString();

                    string strSql = "select iState from BG_FormListBGDatas";
                    strSql += " where cFBDId =\'" + cFBDId + "\' and iPeriodType =";
                    strSql += iPeriodType + " and iPeriod = " + iPeriod;
                    sqlCommand.CommandText = strSql;
                    sqlCommand.CommandType = CommandType.Text;
                    // ExecuteScalar returns null when no list row matches, and
                    // Convert.ToInt16(null) is 0. A missing row therefore passes this check, and
                    // its update changes nothing.
                    if (Convert.ToInt16(sqlCommand.ExecuteScalar()) == 0)
                    {
                        string strUpdate = "update BG_FormListBGDatas set cSubmitter = \'" + SqlEscape(submitter);
                        strUpdate += "\',iState= 1";
                        strUpdate += " where cFBDId =\'" + cFBDId + "\' and iPeriodType =";
                        strUpdate += iPeriodType + " and iPeriod = " + iPeriod;
                        sqlCommand.CommandText = strUpdate;
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.ExecuteNonQuery();
                    }
                    else
                        throw new Exception("要提交的行数据不是编制状态，请重新刷新数据！");
                }
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Moves the listed rows from state 1 back to 0 and clears the submitter. All rows succeed
        /// or the whole batch rolls back.
        /// </summary>
        public void CancelSubmitBudgetDataList(string xml)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                System.Xml.XmlElement root = doc.DocumentElement;

                System.Xml.XmlNodeList nodes = root.SelectNodes("row");
                SqlCommand sqlCommand = Transaction.NewCommand();

                foreach (System.Xml.XmlNode xmlNode in nodes)
                {
                    System.Xml.XmlAttribute cFBDIdAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("cFBDId");
                    string cFBDId = SqlEscape(cFBDIdAttribute.Value);
                    System.Xml.XmlAttribute iPeriodTypeAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("iPeriodType");
                    string iPeriodType = Convert.ToInt32(iPeriodTypeAttribute.Value).ToString();
                    System.Xml.XmlAttribute iPeriodAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("iPeriod");
                    string iPeriod = Convert.ToInt32(iPeriodAttribute.Value).ToString();
                    string strSql = "select iState from BG_FormListBGDatas";
                    strSql += " where cFBDId =\'" + cFBDId + "\' and iPeriodType =";
                    strSql += iPeriodType + " and iPeriod = " + iPeriod;
                    sqlCommand.CommandText = strSql;
                    sqlCommand.CommandType = CommandType.Text;
                    if (Convert.ToInt16(sqlCommand.ExecuteScalar()) == 1)
                    {
                        string strUpdate = "update BG_FormListBGDatas set cSubmitter = \'\',";
                        strUpdate += "iState= 0";
                        strUpdate += " where cFBDId =\'" + cFBDId + "\' and iPeriodType =";
                        strUpdate += iPeriodType + " and iPeriod = " + iPeriod;
                        sqlCommand.CommandText = strUpdate;
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.ExecuteNonQuery();
                    }
                    else
                        throw new Exception("要取消提交的行数据不是提交状态，请重新刷新数据！");
                }
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Moves the listed rows from state 1 to 2 and records the auditor. All rows succeed or the
        /// whole batch rolls back.
        /// </summary>
        public void AuditingBudgetDataList(string xml,string auditing)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                System.Xml.XmlElement root = doc.DocumentElement;

                System.Xml.XmlNodeList nodes = root.SelectNodes("row");
                SqlCommand sqlCommand = Transaction.NewCommand();

                foreach (System.Xml.XmlNode xmlNode in nodes)
                {
                    System.Xml.XmlAttribute cFBDIdAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("cFBDId");
                    string cFBDId = SqlEscape(cFBDIdAttribute.Value);
                    System.Xml.XmlAttribute iPeriodTypeAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("iPeriodType");
                    string iPeriodType = Convert.ToInt32(iPeriodTypeAttribute.Value).ToString();
                    System.Xml.XmlAttribute iPeriodAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("iPeriod");
                    string iPeriod = Convert.ToInt32(iPeriodAttribute.Value).ToString();

                    string strSql = "select iState from BG_FormListBGDatas";
                    strSql += " where cFBDId =\'" + cFBDId + "\' and iPeriodType =";
                    strSql += iPeriodType + " and iPeriod = " + iPeriod;
                    sqlCommand.CommandText = strSql;
                    sqlCommand.CommandType = CommandType.Text;
                    if (Convert.ToInt16(sqlCommand.ExecuteScalar()) == 1)
                    {
                        string strUpdate = "update BG_FormListBGDatas set cAuditor = \'" + SqlEscape(auditing);
                        strUpdate += "\',iState= 2";
                        strUpdate += " where cFBDId =\'" + cFBDId + "\' and iPeriodType =";
                        strUpdate += iPeriodType + " and iPeriod = " + iPeriod;
                        sqlCommand.CommandText = strUpdate;
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.ExecuteNonQuery();
                    }
                    else
                        throw new Exception("要审核的行数据不是提交状态，请重新刷新数据！");
                }
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Moves the listed rows from state 2 back to 1 and clears the auditor. All rows succeed or
        /// the whole batch rolls back.
        /// </summary>
        public void CancelAuditingBudgetDataList(string xml)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                System.Xml.XmlElement root = doc.DocumentElement;

                System.Xml.XmlNodeList nodes = root.SelectNodes("row");
                Transaction.Open();
                SqlCommand sqlCommand = Transaction.NewCommand();

                foreach (System.Xml.XmlNode xmlNode in nodes)
                {
                    System.Xml.XmlAttribute cFBDIdAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("cFBDId");
                    string cFBDId = SqlEscape(cFBDIdAttribute.Value);
                    System.Xml.XmlAttribute iPeriodTypeAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("iPeriodType");
                    string iPeriodType = Convert.ToInt32(iPeriodTypeAttribute.Value).ToString();
                    System.Xml.XmlAttribute iPeriodAttribute = (System.Xml.XmlAttribute)xmlNode.Attributes.GetNamedItem("iPeriod");
                    string iPeriod = Convert.ToInt32(iPeriodAttribute.Value).ToString();
                    string strSql = "select iState from BG_FormListBGDatas";
                    strSql += " where cFBDId =\'" + cFBDId + "\' and iPeriodType =";
                    strSql += iPeriodType + " and iPeriod = " + iPeriod;
                    sqlCommand.CommandText = strSql;
                    sqlCommand.CommandType = CommandType.Text;
                    if (Convert.ToInt16(sqlCommand.ExecuteScalar()) == 2)
                    {
                        string strUpdate = "update BG_FormListBGDatas set cAuditor = \'\',";
                        strUpdate += "iState= 1";
                        strUpdate += " where cFBDId =\'" + cFBDId + "\' and iPeriodType =";
                        strUpdate += iPeriodType + " and iPeriod = " + iPeriod;
                        sqlCommand.CommandText = strUpdate;
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.ExecuteNonQuery();
                    }
                    else
                        throw new Exception("要取消审核的行数据不是审核状态，请重新刷新数据！");
                }
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Reports whether every list row of the form version has the given state. When the making
        /// organ is the duty organ, only rows with Organ = organCode are checked. It returns true
        /// when there are no rows.
        /// </summary>
        public bool isAllSameState(string formCode,string versionCode, string organCode,int state)
        {
            FormAccess fa = new FormAccess(GetLoginData(), Transaction);
            Form form = fa.GetForm(formCode);
            SqlDataReader sdr = null;
            try
            {
                Transaction.Open();
                string strSql = "";
                if (form.IsMakingDutyOrganSame)
                {
                    strSql += "select iState from BG_FormListBGDatas";
                    strSql += " where cFBDId in( select cFBDId from ";
                    strSql += "BG_FormBGDatas where cFormCode=\'" + SqlEscape(formCode) + "\' and ";
                    strSql += "cVersionCode=\'" + SqlEscape(versionCode) + "\'and cCaliberKey1 = 'Organ' ";
                    strSql += "and cCaliberCode1 = \'" + SqlEscape(organCode) + "\'";
                    strSql += "union select cFBDId";
                    strSql += " from BG_FormBGTextDatas where cFormCode=\'" + SqlEscape(formCode)
                                + "\' and cVersionCode=\'" + SqlEscape(versionCode) + "\'and cCaliberKey1 = 'Organ' "
                                + "and cCaliberCode1 = \'" + SqlEscape(organCode) + "\')";
                }
                else
                {
                    strSql += "select iState from BG_FormListBGDatas";
                    strSql += " where cFBDId in( select cFBDId from ";
                    strSql += "BG_FormBGDatas where cFormCode=\'" + SqlEscape(formCode) + "\' and ";
                    strSql += "cVersionCode=\'" + SqlEscape(versionCode) + "\' union select cFBDId";
                    strSql += " from BG_FormBGTextDatas where cFormCode=\'" + SqlEscape(formCode)
                        + "\' and cVersionCode=\'" + SqlEscape(versionCode) + "\')";
                }
                SqlCommand sqlCmd = Transaction.NewCommand();
                sqlCmd.CommandText = strSql;
                sqlCmd.CommandType = CommandType.Text;
                sdr = sqlCmd.ExecuteReader();
                bool isAllTheSame = true;
                while (sdr.Read())
                {
                    if (Convert.ToInt32(sdr[0]) != state)
                    {
                        isAllTheSame = false;
                        break;
                    }
                }
                return isAllTheSame;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sdr.Close();
                Transaction.Close();
            }
        }

        /// <summary>
        /// Reports whether at least one list row of the form version has the given state, limited
        /// to the organ in the same way. It returns false when there are no rows.
        /// </summary>
        public bool isHaveState(string formCode, string versionCode, string organCode, int state)
        {
            FormAccess fa = new FormAccess(GetLoginData(), Transaction);
            Form form = fa.GetForm(formCode);
            SqlDataReader sdr = null;
            try
            {
                Transaction.Open();
                string strSql = "";
                if (form.IsMakingDutyOrganSame)
                {
                    strSql += "select iState from BG_FormListBGDatas";
                    strSql += " where cFBDId in( select cFBDId from ";
                    strSql += "BG_FormBGDatas where cFormCode=\'" + SqlEscape(formCode) + "\' and ";
                    strSql += "cVersionCode=\'" + SqlEscape(versionCode) + "\'and cCaliberKey1 = 'Organ' ";
                    strSql += "and cCaliberCode1 = \'" + SqlEscape(organCode) + "\'";
                    strSql += "union select cFBDId";
                    strSql += " from BG_FormBGTextDatas where cFormCode=\'" + SqlEscape(formCode)
                                + "\' and cVersionCode=\'" + SqlEscape(versionCode) + "\'and cCaliberKey1 = 'Organ' "
                                + "and cCaliberCode1 = \'" + SqlEscape(organCode) + "\')";
                }
                else
                {
                    strSql += "select iState from BG_FormListBGDatas";
                    strSql += " where cFBDId in( select cFBDId from ";
                    strSql += "BG_FormBGDatas where cFormCode=\'" + SqlEscape(formCode) + "\' and ";
                    strSql += "cVersionCode=\'" + SqlEscape(versionCode) + "\' union select cFBDId";
                    strSql += " from BG_FormBGTextDatas where cFormCode=\'" + SqlEscape(formCode)
                        + "\' and cVersionCode=\'" + SqlEscape(versionCode) + "\')";
                }
                SqlCommand sqlCmd = Transaction.NewCommand();
                sqlCmd.CommandText = strSql;
                sqlCmd.CommandType = CommandType.Text;
                sdr = sqlCmd.ExecuteReader();
                bool isHave = false;
                while (sdr.Read())
                {
                    if (Convert.ToInt32(sdr[0]) == state)
                    {
                        isHave = true;
                        break;
                    }
                }
                return isHave;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sdr.Close();
                Transaction.Close();
            }
        }
        /// <summary>
        /// Returns the distinct line layouts (item, target, period type and caliber list) of the
        /// form version's list. Duplicates are dropped by HashKey.
        /// </summary>
        public FormConstituteCollection getListFormConstitue(string formCode, string versionCode, string organCode)
        {
            FormConstituteCollection fcc=new FormConstituteCollection();
            FormAccess fa=new FormAccess(GetLoginData(),Transaction);
            FormContent formContent = fa.GetFormContent(formCode);
            BudgetDataListCell bdListCell = QueryBudgetDataList(formCode, versionCode, organCode, null, "", "", "", -9999, -9999, true, -9999);
            foreach (System.Data.DataRow dr in bdListCell.Tables[0].Rows)
            {
                FormConstitute fc = new FormConstitute();
                fc.ItemCode = dr["cItemCode"].ToString();
                fc.TargetCode = dr["cTargetCode"].ToString();
                fc.PeriodType = BGEnum.ToPeriodType(dr["iPeriodType"].ToString());
                FormCaliberCollection fcca = new FormCaliberCollection();

                // When organ and duty organ are the same, caliber 1 holds the organ. The form's
                // own calibers then move to columns 2 and up, so form caliber i is read from
                // column i+1.
                if (formContent.BgForm.IsMakingDutyOrganSame)
                {
                    FormCaliber fOrgan = new FormCaliber();
                    fOrgan.CaliberKey = dr["cCaliberKey1"].ToString();
                    fOrgan.CaliberCode = dr["cCaliberCode1"].ToString();
                    fc.Calibers.Add(fOrgan);
                    for (int i = 1; i <= formContent.CaliberContents.Count; i++)
                    {
                        FormCaliber fCaliber = new FormCaliber();
                        fCaliber.CaliberKey = dr["cCaliberKey" + System.Convert.ToString(i + 1)].ToString();
                        fCaliber.CaliberCode = dr["cCaliberCode" + System.Convert.ToString(i + 1)].ToString();
                        fc.Calibers.Add(fCaliber);
                    }
                }
                else
                {
                    for (int i = 1; i <= formContent.CaliberContents.Count; i++)
                    {
                        FormCaliber fCaliber = new FormCaliber();
                        fCaliber.CaliberKey = dr["cCaliberKey" + i.ToString()].ToString();
                        fCaliber.CaliberCode = dr["cCaliberCode" + i.ToString()].ToString();
                        fc.Calibers.Add(fCaliber);
                    }
                }
                if (!fcc.Contain(fc.HashKey))
                    fcc.Add(fc);
            }
            return fcc;
        }
        /// <summary>
        /// Reruns BG_AdjustExecDatasForListForms for the new control version in one transaction. A
        /// failure is rolled back and reported only through ShareString.
        /// </summary>
        public void AdjustExecDatasForLists(string newCtrlVersionCode)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin();
                SqlCommand cmdSql = Transaction.NewCommand();
                cmdSql.CommandType = CommandType.StoredProcedure;
                cmdSql.CommandText = "[BG_AdjustExecDatasForListForms]";
                cmdSql.Parameters.Add("@VersionCode", newCtrlVersionCode);
                cmdSql.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                cmdSql.ExecuteNonQuery();
                Transaction.Commit();
            }
            catch (Exception ex)
            {

                Transaction.RollBack();
                ShareString = ex.Message;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal. null is returned
        /// as null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("\'", "\'\'");
        }
    }
}
