/*
 * Collects the distinct dynamic constitutes of one form version. Each public method loads the
 * form's content through FormAccess and builds one SQL query that unions the numeric table
 * BG_FormBGDatas with the text table BG_FormBGTextDatas. Each returned row becomes a
 * FormConstitute holding an item code, a target code, a period type and an ordered list of
 * calibers. The form's IsMakingDutyOrganSame flag decides whether rows are narrowed by organ code
 * and which caliber columns are read. Both methods open the shared transaction wrapper on entry
 * and close it in finally, and they differ only in where the first caliber's code comes from.
 */
using System;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// DynamicConstitueAccess 的摘要说明。
    /// </summary>
    public class DynamicConstitueAccess : AccessBase
    {
        public DynamicConstitueAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
        }

        /// <summary>
        /// 检测表样上时间口径预算数据经辅助核算控制，取出所有动态构成组合
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="versionCode"></param>
        /// <param name="organCode"></param>
        /// <returns></returns>
        public FormConstituteCollection GetAllDynamicFormConstitue(string formCode,string versionCode ,string organCode)
        {
            // Results are deduplicated by HashKey, so the collection can hold fewer entries than
            // the rows read; when no rows match it is returned empty, not null.
            FormConstituteCollection myConstitutes = new FormConstituteCollection();
            Transaction.Open();
            try
            {
                // The form content is read inside the same opened transaction, before the query is
                // built, because its IsMakingDutyOrganSame flag and caliber count shape both the
                // SQL text and how each row is mapped.
                FormAccess objFormAccess = new FormAccess(GetLoginData(), Transaction);
                FormContent objFormContent = objFormAccess.GetFormContent(formCode);

                // The SQL is built from two halves joined by UNION with the same column list, so
                // both tables must expose every listed column; UNION also removes rows that are
                // identical across the two halves.
                SqlCommand LoadContitueCmd = Transaction.NewCommand();
                //数值预算数据
                LoadContitueCmd.CommandText = "select distinct cFbdid,cFormCode,cItemCode,ctargetCode, "+
                                            "cCaliberKey1,cCaliberCode1, cCaliberKey2,cCaliberCode2, "+
                                            "cCaliberKey3,cCaliberCode3, iPeriodType,iRowID,bDynamic,cVersionCode  from BG_FormBGDatas where cFormCode = @formCode ";
                // The version filter is appended to each half separately, because a WHERE clause
                // on one side of a UNION does not apply to the other side.
                LoadContitueCmd.CommandText += "and cVersionCode = @versionCode ";
                //如果结构相同，财务科目单位带了编制单位，则只取该编制对应的数值预算组合
                if (organCode != "")
                    if (objFormContent.BgForm.IsMakingDutyOrganSame)
                        LoadContitueCmd.CommandText += "and cCaliberCode1 like @organCode ";
                //文本预算数据
                LoadContitueCmd.CommandText += "union select distinct cFbdid,cFormCode,cItemCode,ctargetCode, "+
                                            "cCaliberKey1,cCaliberCode1, cCaliberKey2,cCaliberCode2, "+
                                            "cCaliberKey3,cCaliberCode3, iPeriodType,iRowID,bDynamic,cVersionCode  from BG_FormBGTextDatas where cformcode = @formCode ";
                LoadContitueCmd.CommandText += "and cVersionCode = @versionCode ";
                //如果结构相同，财务科目单位带了编制单位，则只取该编制对应的文本预算组合
                if (organCode != "")
                    if (objFormContent.BgForm.IsMakingDutyOrganSame)
                        LoadContitueCmd.CommandText += "and cCaliberCode1 like @organCode ";

                // All three parameters are always added, even when no organ filter was appended
                // and @organCode is not referenced; null form and version codes are sent as empty
                // strings.
                LoadContitueCmd.Parameters.AddWithValue("@formCode", formCode ?? "");
                LoadContitueCmd.Parameters.AddWithValue("@versionCode", versionCode ?? "");
                // The trailing % turns the LIKE into a prefix match: organCode "01" gives "01%",
                // which matches cCaliberCode1 values such as "01" and "0103". A null organCode
                // passes the != "" checks above and becomes "%".
                LoadContitueCmd.Parameters.AddWithValue("@organCode", organCode + "%");

                SqlDataReader myReader = LoadContitueCmd.ExecuteReader();
                while (myReader.Read())
                {
                    FormConstitute objFormConstitute = new FormConstitute();

                    //根据表样时间口径的预算控制，动态取时间口径值
                    objFormConstitute.PeriodType= BGEnum.ToPeriodType(myReader["iPeriodType"].ToString());

                    FormCaliberCollection myCalibers = new FormCaliberCollection();

                    // The lookup uses cTargetCode while the query selects ctargetCode;
                    // SqlDataReader falls back to a case-insensitive name match, so both refer to
                    // the same column.
                    objFormConstitute.ItemCode = myReader["cItemCode"].ToString();
                    objFormConstitute.TargetCode = myReader["cTargetCode"].ToString();

                    // 如果表样结构相同，则只要构成里的第二个口径，第一个口径从表头取
                    if (objFormContent.BgForm.IsMakingDutyOrganSame)
                    {
                        // With IsMakingDutyOrganSame set, caliber 1 is read from column 1 and the
                        // loop then reads columns i+1, giving CaliberContents.Count + 1 calibers:
                        // a count of 2 uses columns 1, 2 and 3.
                        FormCaliber objFormCaliber = new FormCaliber();
                        objFormCaliber.CaliberKey = myReader["cCaliberKey1"].ToString();
                        objFormCaliber.CaliberCode = myReader["cCaliberCode1"].ToString();
                        objFormConstitute.Calibers.Add(objFormCaliber);
                        for (int i = 1; i <= objFormContent.CaliberContents.Count; i = i + 1)
                        {
                            FormCaliber objFormCaliber2 = new FormCaliber();

                            objFormCaliber2.CaliberKey = myReader["cCaliberKey" + Convert.ToString(i + 1)].ToString();
                            objFormCaliber2.CaliberCode = myReader["cCaliberCode" + Convert.ToString(i + 1)].ToString();
                            objFormConstitute.Calibers.Add(objFormCaliber2);

                        }

                    }
                    else
                    {

                        // Otherwise calibers map one-to-one onto columns 1 to
                        // CaliberContents.Count; a count of 2 reads only the Key1/Code1 and
                        // Key2/Code2 pairs, and a count of 0 leaves Calibers empty.
                        for (int i = 1; i <= objFormContent.CaliberContents.Count; i = i + 1)
                        {
                            FormCaliber objFormCaliber = new FormCaliber();

                            objFormCaliber.CaliberKey = myReader["cCaliberKey" + i.ToString()].ToString();
                            objFormCaliber.CaliberCode = myReader["cCaliberCode" + i.ToString()].ToString();
                            objFormConstitute.Calibers.Add(objFormCaliber);

                        }
                    }

                    // Rows that differ only in columns not copied here, such as cFbdid, iRowID or
                    // bDynamic, give constitutes with identical fields; the Contain check on
                    // HashKey keeps the first constitute for each key and drops the rest.
                    if (!myConstitutes.Contain(objFormConstitute.HashKey))
                        myConstitutes.Add(objFormConstitute);
                }
                myReader.Close();
                return myConstitutes;

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Close is in finally, so the wrapper is closed both on a normal return and when
                // the exception is rethrown.
                Transaction.Close();
            }
        }

        /// <summary>
        /// 取出组合表样的动态构成组合
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="versionCode"></param>
        /// <param name="organCode"></param>
        /// <returns></returns>
        public FormConstituteCollection GetAllDynamicGroupFormConstitue(string formCode, string versionCode, string organCode)
        {
            // Uses the same query and row mapping as GetAllDynamicFormConstitue. The one
            // difference is that, when IsMakingDutyOrganSame is set, the first caliber's code is
            // the passed organCode instead of the row's cCaliberCode1.
            FormConstituteCollection myConstitutes = new FormConstituteCollection();
            Transaction.Open();
            try
            {
                FormAccess objFormAccess = new FormAccess(GetLoginData(), Transaction);
                FormContent objFormContent = objFormAccess.GetFormContent(formCode);

                SqlCommand LoadContitueCmd = Transaction.NewCommand();
                //数值预算数据
                LoadContitueCmd.CommandText = "select distinct cFbdid,cFormCode,cItemCode,ctargetCode, " +
                                            "cCaliberKey1,cCaliberCode1, cCaliberKey2,cCaliberCode2, " +
                                            "cCaliberKey3,cCaliberCode3, iPeriodType,iRowID,bDynamic,cVersionCode  from BG_FormBGDatas where cFormCode = @formCode ";
                LoadContitueCmd.CommandText += "and cVersionCode = @versionCode ";

                //如果结构相同，财务科目单位带了编制单位，则只取该编制对应的数值预算组合
                if (organCode != "")
                    if (objFormContent.BgForm.IsMakingDutyOrganSame)
                        LoadContitueCmd.CommandText += "and cCaliberCode1 like @organCode ";


                //文本预算数据
                LoadContitueCmd.CommandText += "union select distinct cFbdid,cFormCode,cItemCode,ctargetCode, " +
                                            "cCaliberKey1,cCaliberCode1, cCaliberKey2,cCaliberCode2, " +
                                            "cCaliberKey3,cCaliberCode3, iPeriodType,iRowID,bDynamic,cVersionCode  from BG_FormBGTextDatas where cformcode = @formCode ";
                LoadContitueCmd.CommandText += "and cVersionCode = @versionCode ";
                //如果结构相同，财务科目单位带了编制单位，则只取该编制对应的文本预算组合
                if (organCode != "")
                    if (objFormContent.BgForm.IsMakingDutyOrganSame)
                        LoadContitueCmd.CommandText += "and cCaliberCode1 like @organCode ";

                LoadContitueCmd.Parameters.AddWithValue("@formCode", formCode ?? "");
                LoadContitueCmd.Parameters.AddWithValue("@versionCode", versionCode ?? "");
                LoadContitueCmd.Parameters.AddWithValue("@organCode", organCode + "%");

                SqlDataReader myReader = LoadContitueCmd.ExecuteReader();
                while (myReader.Read())
                {
                    FormConstitute objFormConstitute = new FormConstitute();

                    objFormConstitute.PeriodType = BGEnum.ToPeriodType(myReader["iPeriodType"].ToString());

                    FormCaliberCollection myCalibers = new FormCaliberCollection();

                    objFormConstitute.ItemCode = myReader["cItemCode"].ToString();
                    objFormConstitute.TargetCode = myReader["cTargetCode"].ToString();

                    // 如果表样结构相同，则只要构成里的第二个口径，第一个口径从表头取
                    if (objFormContent.BgForm.IsMakingDutyOrganSame)
                    {
                        FormCaliber objFormCaliber = new FormCaliber();
                        objFormCaliber.CaliberKey = myReader["cCaliberKey1"].ToString();
                        // For example, organCode "01" with a row whose cCaliberCode1 is "0103"
                        // (admitted by the LIKE '01%' filter) gives a first caliber code of "01".
                        // Rows under different sub-codes with the same prefix therefore get
                        // identical first calibers.
                        objFormCaliber.CaliberCode = organCode;    //按传入编制单位决定第一个，对应核算类别启用编制单位的情况
                        objFormConstitute.Calibers.Add(objFormCaliber);
                        for (int i = 1; i <= objFormContent.CaliberContents.Count; i = i + 1)
                        {
                            FormCaliber objFormCaliber2 = new FormCaliber();

                            objFormCaliber2.CaliberKey = myReader["cCaliberKey" + Convert.ToString(i + 1)].ToString();
                            objFormCaliber2.CaliberCode = myReader["cCaliberCode" + Convert.ToString(i + 1)].ToString();
                            objFormConstitute.Calibers.Add(objFormCaliber2);

                        }

                    }
                    else
                    {

                        for (int i = 1; i <= objFormContent.CaliberContents.Count; i = i + 1)
                        {
                            FormCaliber objFormCaliber = new FormCaliber();

                            objFormCaliber.CaliberKey = myReader["cCaliberKey" + i.ToString()].ToString();
                            objFormCaliber.CaliberCode = myReader["cCaliberCode" + i.ToString()].ToString();
                            objFormConstitute.Calibers.Add(objFormCaliber);

                        }
                    }

                    if (!myConstitutes.Contain(objFormConstitute.HashKey))
                        myConstitutes.Add(objFormConstitute);
                }
                myReader.Close();
                return myConstitutes;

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

    }
}
