/*
 * Builds the SqlCommand objects that read, write and delete the budget standard form records: the
 * form header row, its item/target groups, item/target lines, caliber codes and columns, deleted
 * caliber combinations, coordinate composition rows and hypothesis rows. Each command is created
 * through the shared TransactionWrapper and names tables taken from the FormAccess instance passed
 * to the constructor. The constants at the top supply the column names and the matching "@"
 * parameter names. Most methods only build and return a command for the caller to execute. The
 * item target, item target group and caliber insert builders instead execute full batches
 * themselves whenever the SQL text grows to about 5000 characters, and return only the last
 * partial batch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// 标准表数据库访问辅助类
    /// </summary>
    internal class FormCommandManager
    {
        #region Sql字段

        // 标准表表、列
        //cFormCode
        public const string cFormCode = "cFormCode";
        public const string cFormCodeVar = "@" + cFormCode;

        //cFormName
        public const string cFormName = "cFormName";
        public const string cFormNameVar = "@" + cFormName;

        //cGenreCode
        public const string cGenreCode = "cGenreCode";
        public const string cGenreCodeVar = "@" + cGenreCode;

        //iFormType
        public const string iFormType = "iFormType";
        public const string iFormTypeVar = "@" + iFormType;

        //iSource
        public const string iSource = "iSource";
        public const string iSourceVar = "@" + iSource;

        //iMoneyUnit
        public const string iMoneyUnit = "iMoneyUnit";
        public const string iMoneyUnitVar = "@" + iMoneyUnit;

        //cStyleOption
        public const string cStyleOption = "cStyleOption";
        public const string cStyleOptionVar = "@" + cStyleOption;

        //dFile
        public const string dFile = "dFile";
        public const string dFileVar = "@" + dFile;

        //cDesigner
        public const string cDesigner = "cDesigner";
        public const string cDesignerVar = "@" + cDesigner;

        //cAuditor
        public const string cAuditor = "cAuditor";
        public const string cAuditorVar = "@" + cAuditor;

        // iRelativeYear
        public const string iRelativeYear = "iRelativeYear";
        public const string iRelativeYearVar = "@" + iRelativeYear;

        //bMakingDutyOrganSame
        public const string bMakingDutyOrganSame = "bMakingDutyOrganSame";
        public const string bMakingDutyOrganSameVar = "@" + bMakingDutyOrganSame;

        //bDynamic
        public const string bDynamic = "bDynamic";
        public const string bDynamicVar = "@" + bDynamic;

        //bListForm
        public const string bListForm = "bListForm";
        public const string bListFormVar = "@" + bListForm;

        //bRowMaking
        public const string bRowMaking = "bRowMaking";
        public const string bRowMakingVar = "@" + bRowMaking;

        //CaliberKeys
        public const string cCaliberKey1Var = "@cCaliberKey1";
        public const string cCaliberKey2Var = "@cCaliberKey2";
        public const string cCaliberKey3Var = "@cCaliberKey3";

        //ItemTargetGroup 表
        public const string cCaliberCode1Var = "@cCaliberCode1";
        public const string cCaliberCode2Var = "@cCaliberCode2";
        public const string cCaliberCode3Var = "@cCaliberCode3";

        public const string cItemCode = "cItemCode";
        public const string cItemCodeVar = "@" + cItemCode;

        public const string cTargetGroup = "cTargetGroup";
        public const string cTargetGroupVar = "@" + cTargetGroup;

        public const string bInput = "bInput";
        public const string bInputVar = "@" + bInput;

        public const string iPeriodType = "iPeriodType";
        public const string iPeriodTypeVar = "@" + iPeriodType;

        //ItemTarget 表
        public const string cItemGroup = "cItemGroup";
        public const string cItemGroupVar = "@" + cItemGroup;

        public const string cTargetCode = "cTargetCode";
        public const string cTargetCodeVar = "@" + cTargetCode;

        public const string cTargetShowName = "cTargetShowName";
        public const string cTargetShowNameVar = "@" + cTargetShowName;

        public const string iOrder = "iOrder";
        public const string iOrderVar = "@" + iOrder;

        //Caliber
        public const string cCaliberKey = "cCaliberKey";
        public const string cCaliberKeyVar = "@" + cCaliberKey;

        public const string cCaliberCode = "cCaliberCode";
        public const string cCaliberCodeVar = "@" + cCaliberCode;

        //CaliberColumn
        public const string cColumnName = "cColumnName";
        public const string cColumnNameVar = "@" + cColumnName;

        #endregion Sql字段

        /// <summary>
        /// Supplies every table name that goes into the SQL text, such as BG_Form,
        /// BG_FormItemTarget and BG_FormCaliber, so the builders use whatever names this object
        /// returns.
        /// </summary>
        private FormAccess formAccess;
        /// <summary>
        /// Each command built in this class is created by this wrapper's NewCommand method.
        /// </summary>
        private TransactionWrapper mTransaction;

        protected TransactionWrapper Transaction
        {
            get { return mTransaction; }
        }

        /// <summary>
        /// Stores both collaborators without checking them, so a null in either one only surfaces
        /// when a builder first calls NewCommand or reads a table name.
        /// </summary>
        public FormCommandManager(TransactionWrapper transaction, FormAccess formAccess)
        {
            mTransaction = transaction;
            this.formAccess = formAccess;
        }

        #region GetCommand

        #region 读数据库

        /// <summary>
        /// 获得得到标准表的所有数据SqlCommand
        /// </summary>
        public SqlCommand GetSelectFormCommand(params SELSARO.U8.Budget.BO.BGEnum.FormType[] formTypes)
        {
            // With no form types the command has no where clause and returns every form. Otherwise
            // each type is cast to its short value and written directly into the SQL text as an
            // or-chain.
            SqlCommand cmd = Transaction.NewCommand();
            // tStamp is turned into text by converting it to money and then to nvarchar with style
            // 2. It comes back under the alias Stamp, so callers receive it as a string.
            cmd.CommandText = "select cFormCode,cFormName,cGenreCode,iFormType,iSource,iMoneyUnit,cDesigner,cAuditor,iRelativeYear,bMakingDutyOrganSame,bDynamic,bListForm,bRowMaking,cCaliberKey1,cCaliberKey2,cCaliberKey3,CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS Stamp from " + formAccess.BG_Form + " ";

            if (formTypes.Length > 0)
            {
                cmd.CommandText += "where ";

                foreach (SELSARO.U8.Budget.BO.BGEnum.FormType formType in formTypes)
                {
                    short t = Convert.ToInt16(formType);
                    // Trace: for two types whose values are 1 and 3, the loop yields "where
                    // iFormType=1 or iFormType=3 or". The Remove below then cuts the final "or",
                    // leaving a trailing space before " order by cFormCode".
                    cmd.CommandText += " " + iFormType + "=" + t.ToString() + " or";
                }
                // Drops exactly two characters, the final "or". This relies on every loop pass
                // ending with "or", and it only runs when at least one type was given.
                cmd.CommandText = cmd.CommandText.Remove(cmd.CommandText.Length - 2, 2);
            }
            cmd.CommandText += " order by cFormCode";

            return cmd;
        }

        /// <summary>
        /// 获得得到标准表的所有数据SqlCommand
        /// </summary>
        public SqlCommand GetSelectFormCommand(string formCode)
        {
            // Same column list as the type-filtered overload, but matched on one form code bound
            // as an NVarChar(10) parameter.
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "select cFormCode,cFormName,cGenreCode,iFormType,iSource,iMoneyUnit,cDesigner,cAuditor,iRelativeYear,bMakingDutyOrganSame,bDynamic,bListForm,bRowMaking,cCaliberKey1,cCaliberKey2,cCaliberKey3,CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS Stamp from " + formAccess.BG_Form + " where " + cFormCode + "=" + cFormCodeVar;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            return cmd;
        }

        #endregion 读数据库

        #region 写数据库

        public SqlCommand GetInsertFormCommand(Form form)
        {
            // Writes a new header row. cAuditor, cStyleOption and dFile are not in the column
            // list, so they receive whatever the table gives to omitted columns.
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "insert into " + formAccess.BG_Form + "(cFormCode,cFormName,cGenreCode,iFormType,iSource,iMoneyUnit,cDesigner,iRelativeYear,bMakingDutyOrganSame,bDynamic,bListForm,bRowMaking,cCaliberKey1,cCaliberKey2,cCaliberKey3)" +
            "values(@cFormCode,@cFormName,@cGenreCode,@iFormType,@iSource,@iMoneyUnit,@cDesigner,@iRelativeYear,@bMakingDutyOrganSame,@bDynamic,@bListForm,@bRowMaking,@cCaliberKey1,@cCaliberKey2,@cCaliberKey3)";

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = form.Code;

            parameter = cmd.Parameters.Add(cFormNameVar, SqlDbType.NVarChar, 120);
            parameter.Value = form.Name;

            parameter = cmd.Parameters.Add(cGenreCodeVar, SqlDbType.NVarChar, 12);
            parameter.Value = form.GenreCode;

            parameter = cmd.Parameters.Add(iFormTypeVar, SqlDbType.SmallInt, 2);
            // The Type, Source and MoneyUnit values are stored as SmallInt numbers via
            // Convert.ToInt16. A value outside the short range makes this conversion throw
            // OverflowException before any SQL runs.
            parameter.Value = Convert.ToInt16(form.Type);

            parameter = cmd.Parameters.Add(iSourceVar, SqlDbType.SmallInt, 2);
            parameter.Value = Convert.ToInt16(form.Source);

            parameter = cmd.Parameters.Add(iMoneyUnitVar, SqlDbType.SmallInt, 2);
            parameter.Value = Convert.ToInt16(form.MoneyUnit);

            parameter = cmd.Parameters.Add(cDesignerVar, SqlDbType.NVarChar, 20);
            parameter.Value = form.Designer;

            parameter = cmd.Parameters.Add(iRelativeYearVar, SqlDbType.SmallInt, 2);
            parameter.Value = form.RelativeYear;

            parameter = cmd.Parameters.Add(bMakingDutyOrganSameVar, SqlDbType.Bit, 1);
            parameter.Value = form.IsMakingDutyOrganSame;

            parameter = cmd.Parameters.Add(bDynamicVar, SqlDbType.Bit, 1);
            parameter.Value = form.IsDynamic;

            parameter = cmd.Parameters.Add(bListFormVar, SqlDbType.Bit, 1);
            parameter.Value = form.IsListForm;

            parameter = cmd.Parameters.Add(bRowMakingVar, SqlDbType.Bit, 1);
            parameter.Value = form.IsRowMaking;

            // At most three caliber keys are stored. Slots beyond CaliberKeys.Count get "": keys
            // ["Organ"] give "Organ", "", "". Any key past the third is not written.
            parameter = cmd.Parameters.Add(cCaliberKey1Var, SqlDbType.NVarChar, 20);
            if (form.CaliberKeys.Count > 0)
                parameter.Value = form.CaliberKeys[0];
            else
                parameter.Value = "";

            parameter = cmd.Parameters.Add(cCaliberKey2Var, SqlDbType.NVarChar, 20);
            if (form.CaliberKeys.Count > 1)
                parameter.Value = form.CaliberKeys[1];
            else
                parameter.Value = "";

            parameter = cmd.Parameters.Add(cCaliberKey3Var, SqlDbType.NVarChar, 20);
            if (form.CaliberKeys.Count > 2)
                parameter.Value = form.CaliberKeys[2];
            else
                parameter.Value = "";
            return cmd;
        }

        public SqlCommand GetUpdateFormCommand(Form form)
        {
            // Rewrites every column that the insert sets, except the key, matching rows on
            // cFormCode. cAuditor, cStyleOption and dFile are left untouched. An unknown code
            // updates zero rows without raising an error.
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "update " + formAccess.BG_Form + " set cFormName=@cFormName,cGenreCode=@cGenreCode,iFormType=@iFormType,iSource=@iSource,iMoneyUnit=@iMoneyUnit,cDesigner=@cDesigner,iRelativeYear=@iRelativeYear,bMakingDutyOrganSame=@bMakingDutyOrganSame,bDynamic=@bDynamic,bListForm=@bListForm,bRowMaking=@bRowMaking,cCaliberKey1=@cCaliberKey1,cCaliberKey2=@cCaliberKey2,cCaliberKey3=@cCaliberKey3 where cFormCode=@cFormCode";

            // SqlClient binds parameters by name, so the order in which they are added does not
            // need to follow their order in the SQL text.
            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = form.Code;

            parameter = cmd.Parameters.Add(cFormNameVar, SqlDbType.NVarChar, 120);
            parameter.Value = form.Name;

            parameter = cmd.Parameters.Add(cGenreCodeVar, SqlDbType.NVarChar, 12);
            parameter.Value = form.GenreCode;

            parameter = cmd.Parameters.Add(iFormTypeVar, SqlDbType.SmallInt, 2);
            parameter.Value = Convert.ToInt16(form.Type);

            parameter = cmd.Parameters.Add(iSourceVar, SqlDbType.SmallInt, 2);
            parameter.Value = Convert.ToInt16(form.Source);

            parameter = cmd.Parameters.Add(iMoneyUnitVar, SqlDbType.SmallInt, 2);
            parameter.Value = Convert.ToInt16(form.MoneyUnit);

            parameter = cmd.Parameters.Add(cDesignerVar, SqlDbType.NVarChar, 20);
            parameter.Value = form.Designer;

            parameter = cmd.Parameters.Add(iRelativeYearVar, SqlDbType.SmallInt, 2);
            parameter.Value = form.RelativeYear;

            parameter = cmd.Parameters.Add(bMakingDutyOrganSameVar, SqlDbType.Bit, 1);
            parameter.Value = form.IsMakingDutyOrganSame;

            parameter = cmd.Parameters.Add(bDynamicVar, SqlDbType.Bit, 1);
            parameter.Value = form.IsDynamic;

            parameter = cmd.Parameters.Add(bListFormVar, SqlDbType.Bit, 1);
            parameter.Value = form.IsListForm;

            parameter = cmd.Parameters.Add(bRowMakingVar, SqlDbType.Bit, 1);
            parameter.Value = form.IsRowMaking;

            // Uses the same padding rule as the insert: slots past CaliberKeys.Count are written
            // as "". A form that loses keys therefore gets its trailing caliber columns blanked
            // rather than keeping the old values.
            parameter = cmd.Parameters.Add(cCaliberKey1Var, SqlDbType.NVarChar, 20);
            if (form.CaliberKeys.Count > 0)
                parameter.Value = form.CaliberKeys[0];
            else
                parameter.Value = "";

            parameter = cmd.Parameters.Add(cCaliberKey2Var, SqlDbType.NVarChar, 20);
            if (form.CaliberKeys.Count > 1)
                parameter.Value = form.CaliberKeys[1];
            else
                parameter.Value = "";

            parameter = cmd.Parameters.Add(cCaliberKey3Var, SqlDbType.NVarChar, 20);
            if (form.CaliberKeys.Count > 2)
                parameter.Value = form.CaliberKeys[2];
            else
                parameter.Value = "";

            return cmd;
        }

        public SqlCommand GetContainCommand()
        {
            // The parameter is declared but given no value. The caller must set
            // cmd.Parameters["@cFormCode"].Value before each execution, which also lets one
            // command be reused to test many codes.
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "select cFormCode from " + formAccess.BG_Form + " where cFormCode=@cFormCode";
            cmd.Parameters.Add("@cFormCode", SqlDbType.NVarChar, 10);
            return cmd;
        }

        public SqlCommand GetInsertItemTargetGroupCommand(string formCode, ItemTargetCollection itemTargets)
        {
            SqlCommand cmd = Transaction.NewCommand();
            StringBuilder sqlStr = new StringBuilder();
            int j = 0;
            SqlParameter parameter = null;

            foreach (ItemTargetGroup itemTargetGroup in itemTargets.ItemTargetGroups)
            {
                // j keeps counting across flushes. Because the parameters are cleared at each
                // flush, the larger suffixes in later batches only keep names unique and carry no
                // other meaning.
                j++;
                string varIndex = j.ToString();
                sqlStr.Append(" Insert into " + formAccess.BG_FormItemTargetGroup + "(cFormCode,cItemCode,cTargetGroup,bInput,iPeriodType)values(");

                sqlStr.Append(cFormCodeVar).Append(",");
                sqlStr.Append(cItemCodeVar).Append(varIndex).Append(",");
                sqlStr.Append(cTargetGroupVar).Append(varIndex).Append(",");
                sqlStr.Append(bInputVar).Append(varIndex).Append(",");
                sqlStr.Append(iPeriodTypeVar).Append(varIndex).Append(")");

                parameter = cmd.Parameters.Add(cItemCodeVar + varIndex, SqlDbType.NVarChar, 50);
                parameter.Value = itemTargetGroup.ItemCode;

                parameter = cmd.Parameters.Add(cTargetGroupVar + varIndex, SqlDbType.NVarChar, 10);
                parameter.Value = itemTargetGroup.TargetGroup;

                parameter = cmd.Parameters.Add(bInputVar + varIndex, SqlDbType.Bit, 1);
                parameter.Value = itemTargetGroup.IsInput;

                parameter = cmd.Parameters.Add(iPeriodTypeVar + varIndex, SqlDbType.SmallInt, 2);
                parameter.Value = Convert.ToInt16(itemTargetGroup.PeriodType);

                // The shared @cFormCode is added only right before execution, once per batch,
                // because the Parameters.Clear call below removes it together with the row
                // parameters.
                if (sqlStr.Length >= 5000)
                {
                    parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
                    parameter.Value = formCode;
                    cmd.CommandText = sqlStr.ToString();

                    // Runs the batch immediately inside the builder. By the time the method
                    // returns, earlier rows may already be written in the database.
                    cmd.ExecuteNonQuery();
                    sqlStr = new StringBuilder();
                    cmd.Parameters.Clear();
                }
            }

            #region 处理剩余语句
            // With no groups, or when the last group triggered a flush, CommandText ends up empty
            // and the command carries only @cFormCode.
            parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;
            cmd.CommandText = sqlStr.ToString();

            return cmd;
            #endregion 处理剩余语句
        }

        /// <summary>
        /// Uses the same batching scheme as the group insert, but for BG_FormItemTarget rows taken
        /// by enumerating the collection itself.
        /// </summary>
        public SqlCommand GetInsertItemTargetCommand(string formCode, ItemTargetCollection itemTargets)
        {
            SqlCommand cmd = Transaction.NewCommand();
            StringBuilder sqlStr = new StringBuilder();
            int j = 0;
            SqlParameter parameter = null;

            foreach (ItemTarget itemTarget in itemTargets)
            {
                j++;
                string varIndex = j.ToString();

                sqlStr.Append(" Insert into " + formAccess.BG_FormItemTarget + "(cFormCode,cItemCode,cItemGroup,cTargetCode,cTargetShowName,iOrder)values(");

                sqlStr.Append(cFormCodeVar).Append(",");
                sqlStr.Append(cItemCodeVar).Append(varIndex).Append(",");
                sqlStr.Append(cItemGroupVar).Append(varIndex).Append(",");
                sqlStr.Append(cTargetCodeVar).Append(varIndex).Append(",");
                sqlStr.Append(cTargetShowNameVar).Append(varIndex).Append(",");
                sqlStr.Append(iOrderVar).Append(varIndex).Append(")");

                parameter = cmd.Parameters.Add(cItemCodeVar + varIndex, SqlDbType.NVarChar, 50);
                parameter.Value = itemTarget.ItemCode;

                parameter = cmd.Parameters.Add(cItemGroupVar + varIndex, SqlDbType.NVarChar, 50);
                parameter.Value = itemTarget.ItemGroup;

                parameter = cmd.Parameters.Add(cTargetCodeVar + varIndex, SqlDbType.NVarChar, 10);
                parameter.Value = itemTarget.TargetCode;

                parameter = cmd.Parameters.Add(cTargetShowNameVar + varIndex, SqlDbType.NVarChar, 50);
                parameter.Value = itemTarget.TargetShowName;

                parameter = cmd.Parameters.Add(iOrderVar + varIndex, SqlDbType.SmallInt, 2);
                // iOrder is the running position j within the whole collection. It starts at 1 and
                // is not reset at a flush, so GetSelectItemTargetCommand reads the lines back in
                // enumeration order.
                parameter.Value = j;

                if (sqlStr.Length >= 5000)
                {
                    parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
                    parameter.Value = formCode;
                    cmd.CommandText = sqlStr.ToString();

                    cmd.ExecuteNonQuery();
                    sqlStr = new StringBuilder();
                    cmd.Parameters.Clear();
                }
            }

            #region 处理剩余语句
            parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;
            cmd.CommandText = sqlStr.ToString();

            return cmd;
            #endregion 处理剩余语句
        }

        public SqlCommand GetInsertCaliberCommand(string formCode, ArchiveContentCollection caliberContents)
        {
            SqlCommand cmd = Transaction.NewCommand();
            StringBuilder sqlStr = new StringBuilder();
            int i = 0;

            SqlParameter parameter = null;

            int j = 0;

            // Unlike the two inserts above, @cFormCode is added up front here, and it is re-added
            // after each flush.
            parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            foreach (ArchiveContent archiveContent in caliberContents)
            {
                i++;
                int order = 0;

                parameter = cmd.Parameters.Add(cCaliberKeyVar + i.ToString(), SqlDbType.NVarChar, 20);
                parameter.Value = archiveContent.Archive.Key;

                // ColumnData must hold a DataTable for this cast to succeed. Only the first column
                // of each row is read, converted with ToString.
                foreach (DataRow row in ((DataTable)archiveContent.ColumnData).Rows)
                {

                    j++;
                    order++;
                    string varIndex = j.ToString();
                    string cCaliberCode = row[0].ToString();

                    sqlStr.Append(" insert into " + formAccess.BG_FormCaliber + "(cFormCode,cCaliberKey,cCaliberCode,iOrder)values(");

                    sqlStr.Append(cFormCodeVar).Append(",");
                    sqlStr.Append(cCaliberKeyVar + i.ToString()).Append(",");
                    sqlStr.Append(cCaliberCodeVar + varIndex).Append(",");
                    sqlStr.Append(iOrderVar + varIndex).Append(")");

                    parameter = cmd.Parameters.Add(cCaliberCodeVar + varIndex, SqlDbType.NVarChar, 90);
                    parameter.Value = cCaliberCode;

                    parameter = cmd.Parameters.Add(iOrderVar + varIndex, SqlDbType.SmallInt, 2);
                    parameter.Value = order;

                    // The flush test here is "greater than 5000", while the two item builders use
                    // "at least 5000".
                    if (sqlStr.Length > 5000)
                    {

                        cmd.CommandText = sqlStr.ToString();
                        cmd.ExecuteNonQuery();
                        sqlStr = new StringBuilder();

                        // After a flush, j restarts at 0, so code and order parameter names are
                        // reused from 1. Only the current content's key parameter is re-added,
                        // because the statements that follow refer to it and to contents not yet
                        // reached.
                        j = 0;

                        cmd.Parameters.Clear();
                        parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
                        parameter.Value = formCode;

                        parameter = cmd.Parameters.Add(cCaliberKeyVar + i.ToString(), SqlDbType.NVarChar, 20);
                        parameter.Value = archiveContent.Archive.Key;
                    }
                }

            }

            #region 处理剩余语句
            // The remainder is returned without being executed. @cFormCode and the current key are
            // already in Parameters, so the caller only needs to execute it.
            cmd.CommandText = sqlStr.ToString();

            return cmd;
            #endregion 处理剩余语句
        }

        /// <summary>
        /// Writes the column names of each content's Archive into BG_FormCaliberColumn in one
        /// batch, with no size-based flush. iOrder restarts at 1 for each content, while the
        /// parameter suffix j keeps running across all contents. Two contents with two columns each
        /// give orders 1, 2, 1, 2 on suffixes 1 to 4.
        /// </summary>
        public SqlCommand GetInsertCaliberColumnCommand(string formCode, ArchiveContentCollection caliberContents)
        {
            SqlCommand cmd = Transaction.NewCommand();
            StringBuilder sqlStr = new StringBuilder();

            SqlParameter parameter = null;

            int i = 0;
            int j = 0;
            foreach (ArchiveContent archiveContent in caliberContents)
            {
                i++;
                int repeatIndex = 0;
                foreach (ArchiveColumn archiveColumn in archiveContent.Archive.Columns)
                {

                    j++; repeatIndex++;
                    string varIndex = j.ToString();
                    // "insert" without "into" is valid because INTO is optional in T-SQL.
                    sqlStr.Append(" insert " + formAccess.BG_FormCaliberColumn + "(cFormCode,cCaliberKey,cColumnName,iOrder)values(");

                    sqlStr.Append(cFormCodeVar).Append(",");
                    sqlStr.Append(cCaliberKeyVar + i.ToString()).Append(",");
                    sqlStr.Append(cColumnNameVar + varIndex).Append(",");
                    sqlStr.Append(iOrderVar + varIndex).Append(")");

                    parameter = cmd.Parameters.Add(cColumnNameVar + varIndex, SqlDbType.NVarChar, 100);
                    parameter.Value = archiveColumn.ColumnName;

                    parameter = cmd.Parameters.Add(iOrderVar + varIndex, SqlDbType.SmallInt, 2);
                    parameter.Value = repeatIndex;
                }
                // The key parameter for content i is added after its columns, which is fine
                // because binding is by name. It is added even when the archive has no columns.
                parameter = cmd.Parameters.Add(cCaliberKeyVar + i.ToString(), SqlDbType.NVarChar, 20);
                parameter.Value = archiveContent.Archive.Key;
            }

            parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            cmd.CommandText = sqlStr.ToString();

            return cmd;
        }

        /// <summary>
        /// Records deleted caliber combinations in BG_DelFormCaliberCombination, one statement per
        /// row of delCalibers, with no flush. Column 0 always fills cCaliberCode1. Columns 1 and 2
        /// fill the other slots only when the table has that many columns, otherwise "" is written.
        /// For example, a two-column table stores (row[0], row[1], "").
        /// </summary>
        public SqlCommand GetInsertDelCaliberCommand(string formCode, DataTable delCalibers)
        {
            SqlCommand cmd = Transaction.NewCommand();
            StringBuilder sqlStr = new StringBuilder();
            int i = 0;
            SqlParameter parameter = null;

            foreach (DataRow row in delCalibers.Rows)
            {
                i++;
                string varIndex = i.ToString();

                sqlStr.Append(" insert into ").Append(formAccess.BG_DelFormCaliberCombination).Append("(cFormCode,cCaliberCode1,cCaliberCode2,cCaliberCode3)values(");

                sqlStr.Append(cFormCodeVar).Append(",");
                sqlStr.Append(cCaliberCode1Var + varIndex).Append(",");
                sqlStr.Append(cCaliberCode2Var + varIndex).Append(",");
                sqlStr.Append(cCaliberCode3Var + varIndex).Append(")");

                parameter = cmd.Parameters.Add(cCaliberCode1Var + varIndex, SqlDbType.NVarChar, 90);
                parameter.Value = row[0].ToString();

                parameter = cmd.Parameters.Add(cCaliberCode2Var + varIndex, SqlDbType.NVarChar, 90);
                if (delCalibers.Columns.Count > 1)
                {
                    parameter.Value = row[1].ToString();
                }
                else
                {
                    parameter.Value = "";
                }

                parameter = cmd.Parameters.Add(cCaliberCode3Var + varIndex, SqlDbType.NVarChar, 90);
                if (delCalibers.Columns.Count > 2)
                {
                    parameter.Value = row[2].ToString();
                }
                else
                {
                    parameter.Value = "";
                }
            }

            #region 处理剩余语句
            parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            cmd.CommandText = sqlStr.ToString();
            return cmd;
            #endregion 处理剩余语句
        }
        #endregion 写数据库

        /// <summary>
        /// Returns one form's group rows with their input flag and period type, with no ordering.
        /// </summary>
        public SqlCommand GetSelectItemTargetGroupCommand(string formCode)
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "select " + cItemCode + "," + cTargetGroup + "," + bInput + "," + iPeriodType + " from " + formAccess.BG_FormItemTargetGroup + " where " + cFormCode + "=" + cFormCodeVar;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            return cmd;
        }

        /// <summary>
        /// Finds, across all forms, the input-enabled group rows that match any of the given (item
        /// code, target group) pairs.
        /// </summary>
        public SqlCommand GetSelectInputItemTargetGroupsCmd(ItemTargetGroupCollection itemTargetGroups)
        {
            // Guard against an empty collection. Without it, the trimming below would turn " where
            // bInput=1 and (" into " where bInput=1 and)", which is not valid SQL.
            if (itemTargetGroups.Count == 0)
            {
                throw new AppException("GetSelectInputItemTargetGroupsCmd require object of ItemTargetGroupCollection has 1 element at least!");
            }

            SqlCommand cmd = Transaction.NewCommand();
            StringBuilder sqlStr = new StringBuilder();

            sqlStr.Append(" select " + cItemCode + "," + cTargetGroup + "," + bInput + "," + iPeriodType);
            sqlStr.Append(" from " + formAccess.BG_FormItemTargetGroup + " where " + bInput + "=1 and (");

            int i = 0;
            SqlParameter parameter = null;
            foreach (ItemTargetGroup itemTargetGroup in itemTargetGroups)
            {
                i++;
                // Trace for two groups: "(cItemCode=@cItemCode1 and cTargetGroup=@cTargetGroup1)
                // or (cItemCode=@cItemCode2 and cTargetGroup=@cTargetGroup2) or". The Remove after
                // the loop drops the trailing "or" before the closing parenthesis.
                sqlStr.Append(" (" + cItemCode + "=").Append(cItemCodeVar + i.ToString());
                sqlStr.Append(" and " + cTargetGroup + "=").Append(cTargetGroupVar + i.ToString()).Append(") or");
                parameter = cmd.Parameters.Add(cItemCodeVar + i.ToString(), SqlDbType.NVarChar, 20);
                parameter.Value = itemTargetGroup.ItemCode;

                // The target group is bound as NChar(3), a fixed three-character value. The
                // constitute query for a whole form matches groups against the last three
                // characters of a target code.
                parameter = cmd.Parameters.Add(cTargetGroupVar + i.ToString(), SqlDbType.NChar, 3);
                parameter.Value = itemTargetGroup.TargetGroup;
            }

            sqlStr.Remove(sqlStr.Length - 2, 2);
            sqlStr.Append(")");
            cmd.CommandText = sqlStr.ToString();
            return cmd;
        }

        /// <summary>
        /// Lines come back sorted by iOrder, which GetInsertItemTargetCommand wrote as each line's
        /// 1-based position.
        /// </summary>
        public SqlCommand GetSelectItemTargetCommand(string formCode)
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "select " + cItemCode + "," + cItemGroup + "," + cTargetCode + "," + cTargetShowName + " " + " from " + formAccess.BG_FormItemTarget + " where " + cFormCode + "=" + cFormCodeVar + " order by " + iOrder;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            return cmd;
        }

        public SqlCommand GetSelectCaliberColumnCommand(string formCode, string cCaliberKey)
        {
            SqlCommand cmd = Transaction.NewCommand();
            // Returns one form's column names for one caliber key, in the stored iOrder sequence.
            cmd.CommandText = "select " + cColumnName + " from " + formAccess.BG_FormCaliberColumn + "  where " + cFormCode + "=" + cFormCodeVar + " and cCaliberKey=" + cCaliberKeyVar + " order by " + iOrder;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            parameter = cmd.Parameters.Add(cCaliberKeyVar, SqlDbType.NVarChar, 20);
            parameter.Value = cCaliberKey;

            return cmd;
        }

        public SqlCommand GetSelectCaliberCommand(string formCode, string cCaliberKey)
        {
            SqlCommand cmd = Transaction.NewCommand();
            // Returns one form's caliber codes for one key, in the order GetInsertCaliberCommand
            // numbered them.
            cmd.CommandText = "select " + cCaliberCode + " from " + formAccess.BG_FormCaliber + "  where " + cFormCode + "=" + cFormCodeVar + " and cCaliberKey=" + cCaliberKeyVar + " order by " + iOrder;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            parameter = cmd.Parameters.Add(cCaliberKeyVar, SqlDbType.NVarChar, 20);
            parameter.Value = cCaliberKey;

            return cmd;
        }

        public SqlCommand GetSelectCaliberCommand(string cCaliberKey)
        {
            SqlCommand cmd = Transaction.NewCommand();
            // This overload ignores the form and returns each code stored under the key in any
            // form, once per distinct value.
            cmd.CommandText = "select distinct " + cCaliberCode + " from " + formAccess.BG_FormCaliber + "  where cCaliberKey=" + cCaliberKeyVar;

            SqlParameter parameter = cmd.Parameters.Add(cCaliberKeyVar, SqlDbType.NVarChar, 20);
            parameter.Value = cCaliberKey;

            return cmd;
        }

        public SqlCommand GetSelectDelCaliberCommand(string formCode)
        {
            SqlCommand cmd = Transaction.NewCommand();
            // Returns the up to three code slots of each deleted combination recorded for one
            // form.
            cmd.CommandText = @"select cCaliberCode1,cCaliberCode2,cCaliberCode3 from " + formAccess.BG_DelFormCaliberCombination + "  where " + cFormCode + "=" + cFormCodeVar;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            return cmd;
        }

        public SqlCommand GetDelContentCmd(string formCode)
        {
            SqlCommand cmd = Transaction.NewCommand();

            // Clears everything attached to one form in a single batch of five deletes that share
            // one @cFormCode: deleted combinations, caliber codes, caliber columns, item targets
            // and item target groups. The BG_Form row, the coordinate composition rows and the
            // hypothesis rows are not touched by this command.
            cmd.CommandText = " delete from " + formAccess.BG_DelFormCaliberCombination + " where " + cFormCode + "=" + cFormCodeVar + " delete from " + formAccess.BG_FormCaliber + " where " + cFormCode + "=" + cFormCodeVar + " delete from " + formAccess.BG_FormCaliberColumn + " where " + cFormCode + "=" + cFormCodeVar + " delete from " + formAccess.BG_FormItemTarget + " where " + cFormCode + "=" + cFormCodeVar + " delete from " + formAccess.BG_FormItemTargetGroup + " where " + cFormCode + "=" + cFormCodeVar;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;
            return cmd;
        }

        public SqlCommand GetDelFormCmd(string formCode)
        {
            SqlCommand cmd = Transaction.NewCommand();

            // Removes only the header row. Rows in the attached tables are left for
            // GetDelContentCmd and GetDelCoordinateConstituteCmd.
            cmd.CommandText = "delete from " + formAccess.BG_Form + " where " + cFormCode + "=" + cFormCodeVar;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;
            return cmd;
        }

        public SqlCommand GetSelectGroupNameCmd(string formCode)
        {
            SqlCommand cmd = Transaction.NewCommand();
            // Returns each item group used by the form's item targets, once per distinct value.
            cmd.CommandText = "select distinct " + cItemGroup + " from " + formAccess.BG_FormItemTarget + " where " + cFormCode + "=" + cFormCodeVar;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;
            return cmd;
        }

        public SqlCommand GetDelCoordinateConstituteCmd(string formCode)
        {
            SqlCommand cmd = Transaction.NewCommand();
            // Removes all of one form's coordinate composition rows, which
            // GetInsertCoordinateConstituteCmd inserts one at a time.
            cmd.CommandText = "delete from " + formAccess.BG_FormCoordinateConstitute + " where " + cFormCode + "=" + cFormCodeVar;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;
            return cmd;
        }

        public SqlCommand GetInsertCoordinateConstituteCmd(SqlCommand cmd, string formCode, DataRow dr)
        {
            cmd.Parameters.Clear();
            StringBuilder sqlStr = new StringBuilder();
            int j = 0;
            SqlParameter parameter = null;

            j++;
            string varIndex = j.ToString();
            sqlStr.Append("insert into " + formAccess.BG_FormCoordinateConstitute + " (" + cFormCode + ",");
            sqlStr.Append("iDirection,iPosition," + cItemGroup + "," + cItemCode + "," + cTargetCode + ",cColumnCode,");
            sqlStr.Append(iPeriodType + ",iPeriod,cCaliberCode1,cCaliberCode2,cCaliberCode3)values(");

            sqlStr.Append(cFormCodeVar).Append(",");
            string iDirection = "@iDirection" + varIndex;
            sqlStr.Append(iDirection).Append(",");
            string iPosition = "@iPosition" + varIndex;
            sqlStr.Append(iPosition).Append(",");
            string cItemGroup1 = cItemGroupVar + varIndex;
            sqlStr.Append(cItemGroup1).Append(",");
            string cItemCode1 = cItemCodeVar + varIndex;
            sqlStr.Append(cItemCode1).Append(",");
            string cTargetCode1 = cTargetCodeVar + varIndex;
            sqlStr.Append(cTargetCode1).Append(",");
            string cColumnCode = "@cColumnCode" + varIndex;
            sqlStr.Append(cColumnCode).Append(",");
            string iPeriodType1 = iPeriodTypeVar + varIndex;
            sqlStr.Append(iPeriodType1).Append(",");
            string iPeriod = "@iPeriod" + varIndex;
            sqlStr.Append(iPeriod).Append(",");
            string cCaliberCode1 = cCaliberCode1Var + varIndex;
            sqlStr.Append(cCaliberCode1).Append(",");
            string cCaliberCode2 = cCaliberCode2Var + varIndex;
            sqlStr.Append(cCaliberCode2).Append(",");
            string cCaliberCode3 = cCaliberCode3Var + varIndex;
            sqlStr.Append(cCaliberCode3).Append(") ");

            parameter = cmd.Parameters.Add(iDirection, SqlDbType.SmallInt, 2);
            // dr must have columns with exactly these names, or the indexer throws. iDirection,
            // iPosition, cItemGroup, iPeriodType and iPeriod are passed as raw values, so DBNull
            // stays a SQL NULL. The code columns go through ToString, which turns DBNull into "".
            parameter.Value = dr["iDirection"];

            parameter = cmd.Parameters.Add(iPosition, SqlDbType.Int, 4);
            parameter.Value = dr["iPosition"];

            parameter = cmd.Parameters.Add(cItemGroup1, SqlDbType.NVarChar, 20);
            parameter.Value = dr[cItemGroup];

            parameter = cmd.Parameters.Add(cItemCode1, SqlDbType.NVarChar, 20);
            parameter.Value = dr[cItemCode].ToString();

            parameter = cmd.Parameters.Add(cTargetCode1, SqlDbType.NVarChar, 20);
            parameter.Value = dr[cTargetCode].ToString();

            parameter = cmd.Parameters.Add(cColumnCode, SqlDbType.NVarChar, 20);
            parameter.Value = dr["cColumnCode"].ToString();

            parameter = cmd.Parameters.Add(iPeriodType1, SqlDbType.SmallInt, 2);
            parameter.Value = dr[iPeriodType];

            parameter = cmd.Parameters.Add(iPeriod, SqlDbType.SmallInt, 2);
            parameter.Value = dr["iPeriod"];

            parameter = cmd.Parameters.Add(cCaliberCode1, SqlDbType.NVarChar, 90);
            parameter.Value = dr["cCaliberCode1"].ToString();

            parameter = cmd.Parameters.Add(cCaliberCode2, SqlDbType.NVarChar, 90);
            parameter.Value = dr["cCaliberCode2"].ToString();

            parameter = cmd.Parameters.Add(cCaliberCode3, SqlDbType.NVarChar, 90);
            parameter.Value = dr["cCaliberCode3"].ToString();

            #region 处理剩余语句
            cmd.CommandText = sqlStr.ToString();
            // @cFormCode is added last, after the text is set. Because binding is by name, this
            // order has no effect on the statement.
            parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            return cmd;
            #endregion 处理剩余语句
        }

        /// <summary>
        /// Returns the form code, item code, target group, period type and input flag of every
        /// input-enabled group row that matches any given pair, so the caller can see which forms
        /// accept input for them. It builds the same or-chain with the same trimming as
        /// GetSelectInputItemTargetGroupsCmd, and guards the empty case for the same reason.
        /// </summary>
        public SqlCommand GetSelectedInputFormCodesCmd(ItemTargetGroupCollection itemTargetGroups)
        {
            if (itemTargetGroups.Count == 0)
            {
                throw new AppException("itemTargetGroups.Count must be greater than 0 when GetInputFormCodesCmd is invoked!");
            }

            SqlCommand cmd = Transaction.NewCommand();
            StringBuilder sqlStr = new StringBuilder();

            sqlStr.Append("select " + cFormCode + "," + cItemCode + "," + cTargetGroup + "," + iPeriodType + "," + bInput + " ");
            sqlStr.Append("from " + formAccess.BG_FormItemTargetGroup + " where " + bInput + "=1 and (");

            int i = 0;
            SqlParameter parameter = null;

            foreach (ItemTargetGroup itemTargetGroup in itemTargetGroups)
            {
                i++;

                sqlStr.Append("(" + cItemCode + "=").Append(cItemCodeVar + i.ToString());
                sqlStr.Append(" and ");
                sqlStr.Append(cTargetGroup + "=").Append(cTargetGroupVar + i.ToString());
                sqlStr.Append(") or");

                parameter = cmd.Parameters.Add(cItemCodeVar + i.ToString(), SqlDbType.NVarChar, 20);
                parameter.Value = itemTargetGroup.ItemCode;

                parameter = cmd.Parameters.Add(cTargetGroupVar + i.ToString(), SqlDbType.NChar, 3);
                parameter.Value = itemTargetGroup.TargetGroup;
            }

            sqlStr = sqlStr.Remove(sqlStr.Length - 2, 2);
            sqlStr.Append(")");
            cmd.CommandText = sqlStr.ToString();

            return cmd;
        }

        public SqlCommand GetSelectFormConstituteCmd(SELSARO.U8.Budget.BO.Form form, string itemCode, string targetCode, string organCode)
        {
            string targetGroup = BudgetTarget.GetTargetGroupCode(targetCode);

            SqlCommand cmd = Transaction.NewCommand();
            StringBuilder sqlStr = new System.Text.StringBuilder();

            SqlParameter parameter = cmd.Parameters.Add(cItemCodeVar, SqlDbType.NVarChar, 50);
            parameter.Value = itemCode ?? "";

            parameter = cmd.Parameters.Add(cTargetCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = targetCode ?? "";

            parameter = cmd.Parameters.Add(cTargetGroupVar, SqlDbType.NVarChar, 10);
            parameter.Value = targetGroup ?? "";

            sqlStr.Append("select " + cItemCodeVar + " " + cItemCode + "," + cTargetCodeVar + " " + cTargetCode + "," + iPeriodType);

            // Here BG_FormOrgan's cOrganCode is returned as [Archive.Organ] in place of the first
            // key. The loop starts at j=1, so keys [K0, "Dept", "Proj"] give cCaliberCode2 as
            // [Archive.Dept] and cCaliberCode3 as [Archive.Proj], and K0's name is never used.
            if (form.IsMakingDutyOrganSame)
            {
                sqlStr.Append("," + formAccess.BG_FormOrgan + ".cOrganCode as [Archive.Organ]");

                for (int j = 1; j < form.CaliberKeys.Count; j++)
                {
                    int index = j + 1;

                    string caliberKey = form.CaliberKeys[j].ToString();
                    string temName = "[Archive." + caliberKey + "]";
                    sqlStr.Append(",cCaliberCode" + index.ToString() + " as " + temName);
                }

                sqlStr.Append(" from " + formAccess.BG_FormItemTargetGroup);

                // BG_FormInputCaliber is joined only when there is a key beyond the first. With a
                // single key, only BG_FormOrgan supplies a caliber column.
                if (form.CaliberKeys.Count > 1)
                {
                    sqlStr.Append(" inner join " + formAccess.BG_FormInputCaliber + " on " + formAccess.BG_FormItemTargetGroup + ".cFormCode=" + formAccess.BG_FormInputCaliber + ".cFormCode");
                }

                sqlStr.Append(" inner join " + formAccess.BG_FormOrgan + " on " + formAccess.BG_FormItemTargetGroup + ".cFormCode=" + formAccess.BG_FormOrgan + ".cFormCode");

                sqlStr.Append(" where " + formAccess.BG_FormItemTargetGroup + ".cItemCode=" + cItemCodeVar + " and " + formAccess.BG_FormItemTargetGroup + ".cTargetGroup=" + cTargetGroupVar + " and " + formAccess.BG_FormItemTargetGroup + ".bInput=1");

                if (form.CaliberKeys.Count > 1)
                    sqlStr.Append(" and  " + formAccess.BG_FormInputCaliber + ".bInput=1");

                // In this branch the organ filter is applied to cOrganCode directly. An empty
                // organCode skips the filter.
                if (organCode != "")
                {
                    sqlStr.Append(" and cOrganCode=@cOrganCode");
                    parameter = cmd.Parameters.Add("@cOrganCode", SqlDbType.NVarChar, 90);
                    parameter.Value = organCode ?? "";
                }
            }
            else
            {
                // Without the organ rule, key j maps to cCaliberCode{j+1}. For example, keys
                // ["Dept","Organ"] give cCaliberCode1 as [Archive.Dept] and cCaliberCode2 as
                // [Archive.Organ].
                for (int j = 0; j < form.CaliberKeys.Count; j++)
                {
                    int index = j + 1;

                    string caliberKey = form.CaliberKeys[j].ToString();
                    string temName = "[Archive." + caliberKey + "]";
                    sqlStr.Append(",cCaliberCode" + index.ToString() + " as " + temName);
                }

                sqlStr.Append(" from " + formAccess.BG_FormItemTargetGroup);

                //(////注意！当标准表无口径时，应无条件通过。)
                if (form.CaliberKeys.Count > 0)
                {
                    sqlStr.Append(" inner join " + formAccess.BG_FormInputCaliber + " on " + formAccess.BG_FormItemTargetGroup + ".cFormCode=" + formAccess.BG_FormInputCaliber + ".cFormCode");
                }

                sqlStr.Append(" where " + formAccess.BG_FormItemTargetGroup + ".cItemCode=" + cItemCodeVar + " and " + formAccess.BG_FormItemTargetGroup + ".cTargetGroup=" + cTargetGroupVar + " and " + formAccess.BG_FormItemTargetGroup + ".bInput=1");

                if (form.CaliberKeys.Count > 0)
                {
                    sqlStr.Append(" and  " + formAccess.BG_FormInputCaliber + ".bInput=1");
                }

                //(////处理特殊的情况：Organ口径，此时组织代码应和Key相等）
                if (organCode != "")
                {
                    // The organ filter needs a key named exactly "Organ", and that key's 1-based
                    // position picks the caliber column. For keys ["Dept","Organ"] the clause
                    // becomes "cCaliberCode2=@cOrganCode". Without such a key an AppException is
                    // thrown while building, before any SQL runs.
                    int iOrganIndex = -1;
                    for (int i = 0; i < form.CaliberKeys.Count; i++)
                    {
                        if (form.CaliberKeys[i].ToString() == "Organ")
                        {
                            iOrganIndex = i + 1;
                            break;
                        }
                    }
                    if (iOrganIndex == -1)
                    {
                        throw new AppException("error in GetSelectFormConstituteCmd: No Organ Caliber!");
                    }

                    sqlStr.Append(" and cCaliberCode" + iOrganIndex.ToString() + "=@cOrganCode");
                    parameter = cmd.Parameters.Add("@cOrganCode", SqlDbType.NVarChar, 90);
                    parameter.Value = organCode ?? "";
                }
            }

            cmd.CommandText = sqlStr.ToString();
            return cmd;
        }

        /// <summary>
        /// Produces the same column layout as the item/target overload, but covers every item
        /// target of one form. Each BG_FormItemTarget row is joined to its group row by item code,
        /// where the last three characters of cTargetCode must equal cTargetGroup. Results are
        /// limited to form.Code and to input-enabled groups.
        /// </summary>
        public SqlCommand GetSelectFormConstituteCmd(SELSARO.U8.Budget.BO.Form form, string organCode)
        {
            SqlCommand cmd = Transaction.NewCommand();
            StringBuilder sqlStr = new StringBuilder();
            SqlParameter parameter = null;

            // cItemCode is qualified with BG_FormItemTarget because the joined group table has a
            // column of the same name and SQL Server would reject an ambiguous reference.
            sqlStr.Append("select " + formAccess.BG_FormItemTarget + ".cItemCode," + cTargetCode + "," + iPeriodType);

            if (form.IsMakingDutyOrganSame)
            {
                sqlStr.Append("," + formAccess.BG_FormOrgan + ".cOrganCode as [Archive.Organ]");

                for (int j = 1; j < form.CaliberKeys.Count; j++)
                {
                    int index = j + 1;

                    string caliberKey = form.CaliberKeys[j].ToString();
                    string temName = "[Archive." + caliberKey + "]";
                    sqlStr.Append(",cCaliberCode" + index.ToString() + " as " + temName);
                }

                sqlStr.Append(" from " + formAccess.BG_FormItemTarget);
                // The join treats the last three characters of a target code as that target's
                // group code.
                sqlStr.Append(" inner join " + formAccess.BG_FormItemTargetGroup + " on " + formAccess.BG_FormItemTarget + ".cItemCode=" + formAccess.BG_FormItemTargetGroup + ".cItemCode" + " and " +
                    "right(" + formAccess.BG_FormItemTarget + ".cTargetCode,3)=" + formAccess.BG_FormItemTargetGroup + ".cTargetGroup");

                sqlStr.Append(" inner join " + formAccess.BG_FormOrgan + " on " + formAccess.BG_FormItemTarget + ".cFormCode=" + formAccess.BG_FormOrgan + ".cFormCode");

                if (form.CaliberKeys.Count > 1)
                {
                    sqlStr.Append(" inner join " + formAccess.BG_FormInputCaliber + " on " + formAccess.BG_FormItemTarget + ".cFormCode=" + formAccess.BG_FormInputCaliber + ".cFormCode");
                }

                sqlStr.Append(" where " + formAccess.BG_FormItemTarget + ".cFormCode=" + cFormCodeVar + " and " + formAccess.BG_FormItemTargetGroup + ".bInput=1");
                // A null form.Code is bound as "", so the query then returns no rows instead of
                // failing.
                parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
                parameter.Value = form.Code ?? "";

                if (form.CaliberKeys.Count > 1)
                    sqlStr.Append(" and  " + formAccess.BG_FormInputCaliber + ".bInput=1");
                if (organCode != "")
                {
                    sqlStr.Append(" and cOrganCode=@cOrganCode");
                    parameter = cmd.Parameters.Add("@cOrganCode", SqlDbType.NVarChar, 90);
                    parameter.Value = organCode ?? "";
                }
            }
            else
            {
                // Uses the same mapping as the other overload's else branch: key j becomes column
                // cCaliberCode{j+1} under the alias [Archive.<key>].
                for (int j = 0; j < form.CaliberKeys.Count; j++)
                {
                    int index = j + 1;

                    string caliberKey = form.CaliberKeys[j].ToString();
                    string temName = "[Archive." + caliberKey + "]";
                    sqlStr.Append(",cCaliberCode" + index.ToString() + " as " + temName);
                }

                sqlStr.Append(" from " + formAccess.BG_FormItemTarget);
                sqlStr.Append(" inner join " + formAccess.BG_FormItemTargetGroup + " on " + formAccess.BG_FormItemTarget + ".cItemCode=" + formAccess.BG_FormItemTargetGroup + ".cItemCode" + " and " +
                    "right(" + formAccess.BG_FormItemTarget + ".cTargetCode,3)=" + formAccess.BG_FormItemTargetGroup + ".cTargetGroup");

                if (form.CaliberKeys.Count > 0)
                {
                    sqlStr.Append(" inner join " + formAccess.BG_FormInputCaliber + " on " + formAccess.BG_FormItemTarget + ".cFormCode=" + formAccess.BG_FormInputCaliber + ".cFormCode");
                }
                // Only rows of this form with input enabled are returned. The organisation filter
                // below narrows the result further.
                sqlStr.Append(" where " + formAccess.BG_FormItemTarget + ".cFormCode=" + cFormCodeVar + " and " + formAccess.BG_FormItemTargetGroup + ".bInput=1");
                parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
                parameter.Value = form.Code ?? "";

                if (form.CaliberKeys.Count > 0)
                {
                    sqlStr.Append("and  " + formAccess.BG_FormInputCaliber + ".bInput=1");
                }
                if (organCode != "")
                {
                    //(//处理特殊的情况：Organ口径，此时组织代码应和Key相等）
                    int iOrganIndex = -1;
                    // Performs the same "Organ" key lookup as the other overload, and throws the
                    // same AppException when no such key exists.
                    for (int i = 0; i < form.CaliberKeys.Count; i++)
                    {
                        if (form.CaliberKeys[i].ToString() == "Organ")
                        {
                            iOrganIndex = i + 1;
                            break;
                        }
                    }
                    if (iOrganIndex == -1)
                    {
                        throw new AppException("error in GetSelectFormConstituteCmd: No Organ Caliber!");
                    }
                    sqlStr.Append(" and cCaliberCode" + iOrganIndex.ToString() + "=@cOrganCode");
                    parameter = cmd.Parameters.Add("@cOrganCode", SqlDbType.NVarChar, 90);
                    parameter.Value = organCode ?? "";
                }
            }
            cmd.CommandText = sqlStr.ToString();
            return cmd;
        }

        public SqlCommand GetSelectStyleOptionCmd(string formCode)
        {
            SqlCommand cmd = Transaction.NewCommand();
            // Returns the header columns plus cStyleOption and bStyleDirty. Unlike
            // GetSelectFormCommand it omits bListForm and bRowMaking, so code reading this result
            // must not ask for those columns.
            cmd.CommandText = "select cFormCode,cFormName,cGenreCode,iFormType,iSource,iMoneyUnit,cDesigner,cAuditor,iRelativeYear,bMakingDutyOrganSame,bDynamic,cCaliberKey1,cCaliberKey2,cCaliberKey3,CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS Stamp,cStyleOption,bStyleDirty from " + formAccess.BG_Form + " where " + cFormCode + "=" + cFormCodeVar;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            return cmd;
        }

        public SqlCommand GetSelectStyleDataCmd(string formCode)
        {
            SqlCommand cmd = Transaction.NewCommand();
            // This is the widest header read: it adds bListForm, bRowMaking, dFile and
            // iDynamicRefRow to the style columns.
            cmd.CommandText = "select cFormCode,cFormName,cGenreCode,iFormType,iSource,iMoneyUnit,cDesigner,cAuditor,iRelativeYear,bMakingDutyOrganSame,bListForm,bRowMaking,bDynamic,cCaliberKey1,cCaliberKey2,cCaliberKey3,CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS Stamp,cStyleOption,dFile,iDynamicRefRow,bStyleDirty from " + formAccess.BG_Form + " where " + cFormCode + "=" + cFormCodeVar;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;

            return cmd;
        }

        public SqlCommand GetUsedGenresCmd()
        {
            SqlCommand cmd = Transaction.NewCommand();
            // Returns each genre code used by any form, once per distinct value, and takes no
            // parameters.
            cmd.CommandText = "select distinct " + cGenreCode + " from " + formAccess.BG_Form;
            return cmd;
        }

        public SqlCommand GetFormHypothesisCmd(string formCode)
        {
            SqlCommand cmd = Transaction.NewCommand();
            // Returns the hypothesis rows of one form, each with its iCol, iRow and cHypCode.
            cmd.CommandText = "select " + cFormCode + ",iCol,iRow,cHypCode from " + formAccess.BG_FormHypothesis +
                              " where " + cFormCode + "=" + cFormCodeVar;

            SqlParameter parameter = cmd.Parameters.Add(cFormCodeVar, SqlDbType.NVarChar, 10);
            parameter.Value = formCode;
            return cmd;
        }
        #endregion
    }
}
