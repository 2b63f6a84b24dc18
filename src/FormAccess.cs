/*
 * Reads and writes budget form definitions through a shared TransactionWrapper: the BG_Form header
 * row, the item/target layout, caliber selections, style data, hypotheses, coordinate constitutes,
 * input caliber combinations and analysis settings. Most readers call Transaction.Open, run a
 * command from FormCommandManager or inline SQL, read the rows, and call Close in finally, and
 * several of them call one another inside that scope. Most writers demand an existing SQL
 * transaction and throw otherwise, while SaveFormContent begins, commits and rolls back its own.
 * Table names come from virtual properties, and two lazily filled caches of code rules and
 * archives let SetInput and CheckUpData expand caliber codes into ancestor chains.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Resources;
using System.Text;
using System.Xml;
using SELSARO.U8.Budget.BO;
using static SELSARO.U8.Budget.BO.BGEnum;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.SystemFramework.Resources;
using SELSARO.U8.Budget.SystemFramework.Utility;
namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// ShareString is not declared in this class, so it comes from AccessBase or one of its
    /// ancestors. IsArchiveUsed and IsArchiveItemsUsed write the usage message into it, and
    /// GetErrorMessage returns it, so a caller reads the message only after one of those checks has
    /// returned true.
    /// </summary>
    public class FormAccess : AccessBase, ICaliberArchiveUsed, IReference
    {
        /// <summary>
        /// Filled on the first GetCodeList call and kept for the life of this instance. Archive
        /// changes made later through the same instance are not seen by SetInput or CheckUpData.
        /// </summary>
        private ArchiveCollection mArchives = null;
        /// <summary>
        /// Lazily loaded code rules. Same lifetime as mArchives: loaded once by GetCodeList and
        /// never refreshed.
        /// </summary>
        private CodeRuleCollection mCodeRules = null;
        /// <summary>
        /// Every method runs on the one TransactionWrapper passed in here. Other access objects
        /// created below (ItemAccess, TargetAccess, MakingListAccess and others) get the same
        /// wrapper, so their queries run in the same connection and transaction scope.
        /// </summary>
        public FormAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
        {
        }
        /// <summary>
        /// Each SQL string built in this class concatenates these virtual names, so a derived class
        /// can point the same statements at other tables. GetFormConstituteByItem tests BG_Form for
        /// "BG_GroupForm" to pick a group variant. Statements on BG_FormTargetColumn,
        /// BG_FormAnalysisCondition, BG_V_GetSameKeys and the joins in GetTargetGroupRef use
        /// literal names instead.
        /// </summary>
        internal virtual string BG_Form
        {
            get { return "BG_Form"; } }
        internal virtual string BG_FormItemTargetGroup
        {
            get { return "BG_FormItemTargetGroup"; } }
        internal virtual string BG_FormCoordinateConstitute
        {
            get { return "BG_FormCoordinateConstitute"; } }
        internal virtual string BG_FormInputCaliber
        {
            get { return "BG_FormInputCaliber"; } }
        internal virtual string BG_FormHypothesis
        {
            get { return "BG_FormHypothesis"; } }
        internal virtual string BG_FormCaliber
        {
            get { return "BG_FormCaliber"; } }
        internal virtual string BG_DelFormCaliberCombination
        {
            get { return "BG_DelFormCaliberCombination"; } }
        internal virtual string BG_FormCaliberColumn
        {
            get { return "BG_FormCaliberColumn"; } }
        internal virtual string BG_FormItemTarget
        {
            get { return "BG_FormItemTarget"; } }
        internal virtual string BG_FormOrgan
        {
            get { return "BG_FormOrgan"; } }
        /// <summary>
        /// Adds an NVarChar parameter with no explicit size, so SqlClient sizes it from the value.
        /// A null value is stored as an empty string, never as database NULL, so columns written
        /// through this helper get '' for missing text.
        /// </summary>
        private static void AddTextParameter(SqlCommand cmd, string name, string value)
        {
            SqlParameter prm = cmd.Parameters.Add(name, SqlDbType.NVarChar);
            prm.Value = value ?? string.Empty;
        }
        /// <summary>
        /// Loads one form header row. A missing form raises AppException "Form.Deleted" with the
        /// code instead of returning null, and IsAudited, GetFormContent, GetFormCaliberTypes,
        /// GetItemRef and the constitute readers rely on that throw. The reader is closed on both
        /// paths before leaving, and the finally block closes the transaction even when the
        /// exception is raised.
        /// </summary>
        public Form GetForm(string formCode)
        {
            try
            {
                Transaction.Open();
                FormCommandManager fcm = new FormCommandManager(Transaction, this);
                SqlCommand cmd = fcm.GetSelectFormCommand(formCode);
                SqlDataReader dr = cmd.ExecuteReader();
                bool hasRow = dr.Read();
                // Only the first row is used; if the select command ever returned several rows for
                // one code, the rest would be ignored.
                if (hasRow == true)
                {
                    Form frm = BindForm(dr);
                    dr.Close();
                    return frm;
                }
                else
                {
                    dr.Close();
                    throw new AppException("Form.Deleted",formCode); };
            }
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// Maps the current reader row to a Form, so the caller must already have called Read and
        /// the row must carry every BG_Form column named here. GetForm, GetForms and GetStyleData
        /// all share this mapping, so a new header column has to be added here once.
        /// </summary>
        private Form BindForm(SqlDataReader dr)
        {
            Form frm = new Form();
            frm.Auditor = dr["cAuditor"].ToString();
            // Caliber keys 1 to 3 are appended in order and empty ones are skipped, so CaliberKeys
            // holds 0 to 3 entries. For example, stored keys "Organ", "" and "Dept" give the list
            // ["Organ","Dept"], and "Dept" ends up at index 1, not 2.
            for (int i = 1; i <= 3; i++)
            {
                string captKey = dr["cCaliberKey" + i.ToString()].ToString();
                if (captKey != "")
                {
                    frm.CaliberKeys.Add(captKey);
                }
            }
            frm.Code = dr["cFormCode"].ToString();
            frm.Designer = dr["cDesigner"].ToString();
            frm.GenreCode = dr["cGenreCode"].ToString();
            // These direct casts require non-null bit and smallint values. A NULL in any of these
            // columns would make the cast throw InvalidCastException.
            frm.IsDynamic = ((bool)dr["bDynamic"]);
            frm.IsListForm = ((bool)dr["bListForm"]);
            frm.IsRowMaking = ((bool)dr["bRowMaking"]);
            frm.IsMakingDutyOrganSame = ((bool)dr["bMakingDutyOrganSame"]);
            frm.MoneyUnit = BGEnum.ToMoneyUnit((short)dr["iMoneyUnit"]);
            frm.Name = dr["cFormName"].ToString();
            frm.RelativeYear = (short)dr["iRelativeYear"];
            frm.Source = BGEnum.ToSourceEnum((short)dr["iSource"]);
            frm.Type = BGEnum.ToFormType((short)dr["iFormType"]);
            // SaveFormContent treats an empty Stamp as a form that has not been stored yet, so a
            // Form bound here normally carries the stored value and is saved through the update
            // path.
            frm.Stamp = dr["Stamp"].ToString();
            return frm;
        }
        /// <summary>
        /// The params array goes straight to the command manager, which builds the filter on form
        /// types. Each returned row is bound with BindForm into a new collection.
        /// </summary>
        public FormCollection GetForms(params FormType[] formTypes)
        {
            try
            {
                Transaction.Open();
                FormCollection formCol = new FormCollection();
                FormCommandManager fcm = new FormCommandManager(Transaction, this);
                SqlCommand cmd = fcm.GetSelectFormCommand(formTypes);
                SqlDataReader dr = cmd.ExecuteReader();
                // The inner finally closes the reader even if BindForm throws on a bad row, and
                // the outer finally then closes the transaction.
                try
                {
                    while (dr.Read())
                    {
                        Form curForm = BindForm(dr);
                        formCol.Add(curForm);
                    }
                }
                finally
                {
                    dr.Close();
                };
                return formCol;
            }
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// A form counts as audited when cAuditor is non-empty; UpdateAuditStateFlag writes that
        /// column. A missing form throws from GetForm instead of returning false.
        /// </summary>
        public bool IsAudited(string formCode)
        {
            Form frm = GetForm(formCode);
            if (frm.Auditor != "") return true;
            else return false;
        }
        /// <summary>
        /// Assembles a complete form definition. It loads the header, the item/target groups, then
        /// each item/target linked to its group, then the items and targets themselves, then one
        /// archive content per used caliber key, and finally the deleted caliber combinations.
        /// Analysis content also gets its target columns and condition. Every nested call shares
        /// this transaction, and each reader is closed before the next command runs.
        /// </summary>
        public FormContent GetFormContent(string formCode)      
        {
            try
            {
                Transaction.Open();
                Form frm = this.GetForm(formCode);
                FormContent frmContent = null;
                // Analysis forms and audit tables both get AnalysisFormContent, FormStyle gets
                // CustomQueryFormContent, and every other type gets plain FormContent. The later
                // "is AnalysisFormContent" test decides whether target columns and the condition
                // are loaded.
                if (frm.Type == BGEnum.FormType.AnalysisForm
                    || frm.Type == BGEnum.FormType.AuditTable)
                {
                    frmContent = new AnalysisFormContent();
                }
                else if (frm.Type == FormType.FormStyle)
                {
                    frmContent = new CustomQueryFormContent();
                }
                else
                {
                    frmContent = new FormContent();}
                frmContent.BgForm = frm;
                ItemTargetGroupCollection itemTargetGroups = new ItemTargetGroupCollection();
                FormCommandManager fcm = new FormCommandManager(Transaction, this);
                SqlCommand cmd = fcm.GetSelectItemTargetGroupCommand(formCode);
                // Each reader here is closed before the next command runs. Without MARS, SqlClient
                // allows only one open reader per connection, and the following commands share the
                // transaction's connection.
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    ItemTargetGroup itemTargetGroup = new ItemTargetGroup();
                    itemTargetGroup.ItemCode = dr["cItemCode"].ToString();
                    itemTargetGroup.TargetGroup = dr["cTargetGroup"].ToString();
                    itemTargetGroup.IsInput = ((bool)dr["bInput"]);
                    itemTargetGroup.PeriodType = BGEnum.ToPeriodType((short)dr["iPeriodType"]);
                    itemTargetGroups.Add(itemTargetGroup);
                }
                dr.Close();
                ItemTargetCollection itemTargets = new ItemTargetCollection();
                cmd = fcm.GetSelectItemTargetCommand(formCode);
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    ItemTarget itemTarget = new ItemTarget();
                    itemTarget.ItemCode = dr["cItemCode"].ToString();
                    itemTarget.ItemGroup = dr["cItemGroup"].ToString();
                    itemTarget.TargetCode = dr["cTargetCode"].ToString();
                    itemTarget.TargetShowName = dr["cTargetShowName"].ToString();
                    string strTargetCode = itemTarget.TargetCode;
                    // The target group is the last three characters of the target code. For
                    // example, "1001A01" gives "A01". GetItemTargetFormCode and the
                    // right(cTargetCode,3) in GetInputItemTargets use the same rule. A target code
                    // shorter than three characters makes Substring throw
                    // ArgumentOutOfRangeException.
                    string strTargetGroupCode = strTargetCode.Substring(strTargetCode.Length - 3, 3);
                    ItemTargetGroup itemTargetGroup = itemTargetGroups.GetItemTargetGroup(itemTarget.ItemCode, strTargetGroupCode);
                    // Every item/target takes its period type and input flag from its group.
                    // Changing a group's settings therefore changes every target of that item in
                    // the group.
                    itemTarget.PeriodType = itemTargetGroup.PeriodType;
                    itemTarget.IsInputPoint = itemTargetGroup.IsInput;
                    itemTargets.Add(itemTarget);
                }
                frmContent.ItemTargets = itemTargets;
                dr.Close();
                // ItemAccess and TargetAccess receive this instance's transaction, so their
                // lookups run inside the Open started above.
                ItemAccess itemAccess = new ItemAccess(this.GetLoginData(), this.Transaction);
                frmContent.Items = itemAccess.GetItems(frmContent.ItemTargets.ItemCodes);
                TargetAccess targetAccess = new TargetAccess(this.GetLoginData(), this.Transaction);
                // Analysis forms and audit tables resolve targets through GetAnalysisTargets; all
                // other forms use GetTargets. The same two types were matched when the content
                // class was chosen.
                if (frm.Type == BGEnum.FormType.AnalysisForm
                    || frm.Type == BGEnum.FormType.AuditTable)
                {
                    frmContent.Targets = targetAccess.GetAnalysisTargets(frmContent.ItemTargets.TargetCodes);
                }
                else
                {
                    frmContent.Targets = targetAccess.GetTargets(frmContent.ItemTargets.TargetCodes);}
                // When IsMakingDutyOrganSame is set, the first caliber key is not given archive
                // content. With keys [Organ, Dept] and the flag set, only Dept gets an
                // ArchiveContent, so CaliberContents index 0 maps to caliber key 2.
                // InsertInputFormCaliberCombinations and GetDefaultStyleOption apply the same
                // offset.
                int firstCaliberIndex = 0;
                if (frmContent.BgForm.IsMakingDutyOrganSame == true)
                {
                    firstCaliberIndex = 1;}
                ArchiveContentCollection caliberContents = new ArchiveContentCollection();
                frmContent.CaliberContents = caliberContents;
                CaliberArchiveAccessFactory fac = new CaliberArchiveAccessFactory(this.GetLoginData(),Transaction);
                for (int i = firstCaliberIndex; i < frmContent.BgForm.CaliberKeys.Count; i++)
                {
                    ArchiveContent caliberContent = new ArchiveContent();            
                    string cCaliberKey = frmContent.BgForm.CaliberKeys[i].ToString();
                    // The factory returns the archive access that fits each key, so archives of
                    // different kinds are read through one ICaliberArchiveAccess interface.
                    ICaliberArchiveAccess caliberDA = fac.GetCaliberAccessInstance(cCaliberKey);
                    caliberContent.Archive = caliberDA.GetArchive(cCaliberKey);
                    // The archive's columns are cleared and refilled with just the columns this
                    // form uses, in the order GetUsedColumnNames returns them.
                    caliberContent.Archive.Columns.Clear();
                    ArrayList columnNames = GetUsedColumnNames(formCode, cCaliberKey);
                    ArchiveColumnCollection archiveColumns = caliberDA.GetArchiveColumns(cCaliberKey);
                    foreach (string archiveColName in columnNames)
                    {
                        caliberContent.Archive.Columns.Add(archiveColumns.GetColumnByName(archiveColName));}
                    // The name column is added to columnNames only after Archive.Columns has been
                    // filled. The data query therefore always fetches the name as its first
                    // column, while the archive's column list keeps only the columns the form
                    // selected.
                    ArchiveColumn colNameCol = archiveColumns.GetColumnByType(ColumnType.Name);
                    columnNames.Insert(0, colNameCol.ColumnName);
                    // Only the caliber codes stored for this form are fetched, so ColumnData holds
                    // just the archive rows this form uses.
                    CaliberItemCollection caliberItems = GetUsedCaliberItems(formCode, cCaliberKey);
                    caliberContent.ColumnData = caliberDA.GetCaliberArchiveColumnData(cCaliberKey, caliberItems, columnNames);
                    caliberContents.Add(caliberContent);}
                // The deleted-combination table gets one column per caliber key, including a
                // skipped first key. InsertChildContent writes it back only when it has rows.
                frmContent.DelCaliberCombinations = this.GetDelCalibers(formCode,frmContent.BgForm.CaliberKeys);
                // Only AnalysisFormContent (and any subclass of it) gets target columns and the
                // analysis condition. Each of those two readers opens and closes the transaction
                // again inside this scope.
                if (frmContent is AnalysisFormContent)
                {
                    AnalysisFormContent aFrmContent = (AnalysisFormContent)frmContent;
                    aFrmContent.TargetColumns = this.GetTargetColumns(formCode);
                    aFrmContent.Condition = this.GetAnalysisCondition(formCode);
                    return aFrmContent;
                }
                else {return frmContent; }
            }
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// Does not open the transaction itself, so it must be called while a caller, here
        /// GetFormContent, holds it open.
        /// </summary>
        private ArrayList GetUsedColumnNames(string formCode, string cCaliberKey)
        {
            ArrayList columns = new ArrayList();
            FormCommandManager fcm = new FormCommandManager(Transaction, this);
            SqlCommand cmd = fcm.GetSelectCaliberColumnCommand(formCode, cCaliberKey);
            SqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                columns.Add(dr["cColumnName"].ToString());}
            dr.Close();
            return columns;
        }
        /// <summary>
        /// Also needs an already opened transaction. Items carry only the code; names are left
        /// empty because the archive reader fills the column data separately.
        /// </summary>
        private CaliberItemCollection GetUsedCaliberItems(string formCode, string cCaliberKey)
        {
            CaliberItemCollection items = new CaliberItemCollection();
            FormCommandManager fcm = new FormCommandManager(Transaction, this);
            SqlCommand cmd = fcm.GetSelectCaliberCommand(formCode, cCaliberKey);
            SqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                string cCaliberCode = dr["cCaliberCode"].ToString();
                items.Add(new CaliberItem(cCaliberCode, string.Empty));}
            dr.Close();
            return items;
        }
        /// <summary>
        /// Unlike the private overload, the command is built from the caliber key alone, without a
        /// form code. This overload opens and closes its own transaction scope.
        /// </summary>
        public CaliberItemCollection GetUsedCaliberItems(string cCaliberKey)
        {
            try
            {
                Transaction.Open();
                CaliberItemCollection caliberItems = new CaliberItemCollection();
                FormCommandManager fcm = new FormCommandManager(this.Transaction, this);
                SqlCommand cmd = fcm.GetSelectCaliberCommand(cCaliberKey);
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    string cCaliberCode = dr["cCaliberCode"].ToString();
                    caliberItems.Add(new CaliberItem(cCaliberCode, string.Empty));
                }
                dr.Close();
                return caliberItems;
            }
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// Builds an untyped table with one column named after each caliber key and copies the
        /// first caliberKeys.Count reader columns by position. The select therefore has to return
        /// the caliber codes as its leading columns, in key order. Needs an already opened
        /// transaction.
        /// </summary>
        private DataTable GetDelCalibers(string formCode,ArrayList caliberKeys)
        {
            DataTable aDataTable = new DataTable();
            // With no caliber keys the table has no columns. Each reader row still adds an empty
            // row, so Rows.Count matches the number of stored rows.
            foreach (string curKey in caliberKeys)
            {
                aDataTable.Columns.Add(curKey);}
            FormCommandManager fcm = new FormCommandManager(Transaction, this);
            SqlCommand cmd = fcm.GetSelectDelCaliberCommand(formCode);
            SqlDataReader dr = cmd.ExecuteReader();
            while(dr.Read())
            {
                DataRow aRow = aDataTable.NewRow();
                // Copies values by position, not by column name, so the stored order of the
                // combination columns must match the order of the form's caliber keys.
                for (int i = 0; i < caliberKeys.Count; i++)
                {
                    aRow[i] = dr[i];}
                aDataTable.Rows.Add(aRow);}
            dr.Close();
            return aDataTable;
        }
        /// <summary>
        /// Builds the default StyleOption XML for a form whose style is marked dirty. Item groups
        /// become Group elements under RowTitle/Item, each used caliber key becomes an Archive
        /// element with a Key attribute under ColTitle, and analysis forms and audit tables get a
        /// TargetColumn right after RowTitle/Target.
        /// </summary>
        private string GetDefaultStyleOption(Form form)
        {
            // Template with StartX 2 and StartY 1, subtotals off, Item, Target and Period as row
            // titles, and an empty ColTitle that the code below fills.
            const string strDefaultStyleOption = "<StyleOption>\t<StartX>2</StartX>\t<StartY>1</StartY>  <IsSubSumNeeded>false</IsSubSumNeeded>\t<RowTitle>      <Item/>\t\t<Target/>\t\t<Period/>\t</RowTitle>\t<ColTitle/></StyleOption>";
            XmlDocument aXmlDoc = new XmlDocument();
            aXmlDoc.LoadXml(strDefaultStyleOption);
            // InsertAfter on the parent places TargetColumn directly after Target and before
            // Period in the row title order.
            if (form.Type == BGEnum.FormType.AnalysisForm
                || form.Type == BGEnum.FormType.AuditTable)
            {
                XmlElement aXmlElement = aXmlDoc.CreateElement("TargetColumn");
                XmlNode aFatherXmlNode = aXmlDoc.DocumentElement.SelectSingleNode("RowTitle/Target");
                aFatherXmlNode.ParentNode.InsertAfter(aXmlElement, aFatherXmlNode);}
            #region RowTitle
            // GetItemGroups opens and closes the transaction itself; here it runs inside
            // GetStyleData's Open after that reader has been closed.
            ArrayList itemGroups = GetItemGroups(form.Code);
            XmlNode rowTitleNode = aXmlDoc.DocumentElement.SelectSingleNode("RowTitle");
            XmlNode itemNode = rowTitleNode.SelectSingleNode("Item");
            foreach (string itemGroupName in itemGroups)
            {
                XmlElement groupNode = aXmlDoc.CreateElement("Group");
                groupNode.InnerText = itemGroupName;
                itemNode.AppendChild(groupNode);}
            #endregion
            #region ColTitle
            XmlNode colTitleNode = aXmlDoc.DocumentElement.SelectSingleNode("ColTitle");
            ArrayList caliberKeys = form.CaliberKeys;
            int firstCaliberIndex = 0;
            if (form.IsMakingDutyOrganSame == true)
            {
                firstCaliberIndex = 1;}
            // Becomes true once the loop places at least one Archive element, that is, when the
            // form has a caliber key past the skipped one.
            bool hasPeriodCol = false;
            for (int i = firstCaliberIndex; i < form.CaliberKeys.Count; i++)
            {
                hasPeriodCol = true;
                string cCaliberKey = form.CaliberKeys[i].ToString();
                XmlElement archiveNode = aXmlDoc.CreateElement("Archive");
                colTitleNode.AppendChild(archiveNode);
                archiveNode.SetAttribute("Key", cCaliberKey);}
            // With no archive columns, Period moves from the row titles to ColTitle so the column
            // axis is not empty. For example, a form with the single key "Organ" and
            // IsMakingDutyOrganSame set runs the loop zero times, and Period becomes the only
            // column title.
            if (!hasPeriodCol)
            {
                rowTitleNode.RemoveChild(rowTitleNode.SelectSingleNode("Period"));
                XmlElement periodNode = aXmlDoc.CreateElement("Period");
                colTitleNode.AppendChild(periodNode);}
            #endregion
            return aXmlDoc.OuterXml;
        }
        /// <summary>
        /// Loads header and style columns from one row. A dirty style discards the stored option
        /// text: list forms get an empty string and other forms get a freshly generated default. A
        /// missing form throws "Form.Deleted".
        /// </summary>
        public StyleData GetStyleData(string formCode)
        {
            try
            {
                Transaction.Open();
                FormCommandManager fcm = new FormCommandManager(Transaction, this);
                SqlCommand cmd = fcm.GetSelectStyleDataCmd(formCode);
                SqlDataReader dr = cmd.ExecuteReader();
                StyleData aStyleData = null;
                if (dr.Read())
                {
                    aStyleData = new StyleData();
                    Form form = BindForm(dr);
                    aStyleData.Form = form;
                    // A NULL dFile leaves StyleFile null, so callers must handle a form that has
                    // no saved style file.
                    byte[] styleFile = null;
                    if (dr["dFile"] != DBNull.Value)
                    {
                        styleFile = (byte[])dr["dFile"];
                    }
                    aStyleData.StyleFile = styleFile;
                    aStyleData.StyleOption = dr["cStyleOption"].ToString();
                    bool isStyleDirty = (bool)dr["bStyleDirty"];
                    aStyleData.IsStyleDirty = isStyleDirty;
                    aStyleData.DynamicRefRow = System.Convert.ToInt32(dr["iDynamicRefRow"]);
                    // The reader is closed before GetDefaultStyleOption runs, because that method
                    // issues its own query through GetItemGroups on the same connection.
                    dr.Close();
                    // Only the option text is replaced; StyleFile and IsStyleDirty keep the stored
                    // values, so the caller can still see that the style was dirty.
                    if (isStyleDirty == true)
                    {
                        if (form.IsListForm == true)
                            aStyleData.StyleOption = string.Empty;
                        else
                            aStyleData.StyleOption = GetDefaultStyleOption(form);
                    }
                    return aStyleData;
                }
                else
                {
                    dr.Close();
                    throw new AppException("Form.Deleted", formCode);
                }
            }
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// Does not check for a SQL transaction; it relies on SaveStyleData, which does.
        /// </summary>
        private void SaveStyleOption(string formCode,string styleOption)
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = @"update " + BG_Form + " set cStyleOption = @cStyleOption where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cStyleOption", styleOption);
            // The form code parameter is declared as NVarChar(10), matching the size used in
            // SaveStyleFile and SaveAnalysisCondition.
            SqlParameter prm = cmd.Parameters.Add("@cFormCode", SqlDbType.NVarChar, 10);
            prm.Value = formCode;
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Requires an open SQL transaction so that the three updates to option text, style file
        /// and dynamic reference row commit or roll back together. It does not change bStyleDirty;
        /// SetStyleDirty does that separately.
        /// </summary>
        public void SaveStyleData(StyleData styleData)
        {
            if (!Transaction.IsSqlTransactionExist)
            {
                throw new AppException("SaveStyleData must be invoked in sql transaction!");
            }
            SaveStyleOption(styleData.Form.Code, styleData.StyleOption);
            SaveStyleFile(styleData.Form.Code, styleData.StyleFile);
            SaveDynamicRefRow(styleData.Form.Code, styleData.DynamicRefRow);
        }
        /// <summary>
        /// Called only from SaveStyleData, inside its transaction check.
        /// </summary>
        private void SaveDynamicRefRow(string formCode, int dynamicRefRow)
        {
            SqlCommand cmd = Transaction.NewCommand();
            // The integer is written into the SQL text, not passed as a parameter. Int32.ToString
            // gives only digits and an optional minus sign.
            cmd.CommandText = " Update " + BG_Form + " set iDynamicRefRow=" + dynamicRefRow.ToString() + " where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cFormCode", formCode);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Public, with no transaction check of its own. The file goes in as an Image parameter,
        /// which SqlClient sends as a binary value.
        /// </summary>
        public void SaveStyleFile(string formCode, byte[] styleFile)
        {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "update " + BG_Form + " set dFile=@dFile where cFormCode=@cFormCode";
            SqlParameter prm = cmd.Parameters.Add("@dFile", SqlDbType.Image);
            prm.Value = styleFile;
            prm = cmd.Parameters.Add("@cFormCode", SqlDbType.NVarChar, 10);
            prm.Value = formCode;
            cmd.ExecuteNonQuery();
        }
        public void SaveHypConstitute(string formCode, FormHypothesisCollection formHyps)
        {
            try
            {
                if (!this.Transaction.IsSqlTransactionExist)
                {
                    throw new AppException("SaveHypConstitute must be invoked in sql transaction!");
                }
                // The delete and the batch share this command, so @cFormCode is added once and
                // both statements use it.
                SqlCommand cmd = this.Transaction.NewCommand();
                cmd.CommandText = "delete from " + BG_FormHypothesis + " where cFormCode=@cFormCode";
                AddTextParameter(cmd, "@cFormCode", formCode);
                cmd.ExecuteNonQuery();
                if (formHyps.Count > 0)
                {
                    StringBuilder sbSQL = new StringBuilder();
                    int hypIndex = 0;
                    foreach (FormHypothesis aFormHyp in formHyps)
                    {
                        hypIndex++;
                        // Direction, column and row are numbers written into the SQL text; only
                        // the hypothesis code goes in as a parameter.
                        sbSQL.Append(" insert into " + BG_FormHypothesis + "(cFormCode,iDirection,iCol,iRow,cHypCode)values(");
                        sbSQL.Append("@cFormCode,");
                        // The HypothesisDimension value is stored as its numeric form in
                        // iDirection. GetFormHypothesis does not read it back; it derives
                        // Dimension again from which of column and row is -1.
                        short dimension = System.Convert.ToInt16(aFormHyp.Dimension);
                        sbSQL.Append(dimension.ToString()).Append(",");
                        sbSQL.Append(aFormHyp.Col.ToString()).Append(",");
                        sbSQL.Append(aFormHyp.Row.ToString()).Append(",");
                        // Hypotheses are numbered from 1. For example, three hypotheses use
                        // @cHypCode1, @cHypCode2 and @cHypCode3 in one batch.
                        sbSQL.Append("@cHypCode").Append(hypIndex.ToString()).Append(")");
                        AddTextParameter(cmd, "@cHypCode" + hypIndex.ToString(), aFormHyp.HypCode);
                    }
                    cmd.CommandText = sbSQL.ToString();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // Matches on the constraint name inside the server message text, so renaming that
                // foreign key in the database would stop the translation.
                if (e.Message.IndexOf("FK_BG_FormHypothesis_BG_Hypothesis") > -1 )
                    throw new System.Exception("插入的预算假设已经不存在，请重新刷新数据！");
                else
                    throw e;
            }
        }
        /// <summary>
        /// Does not open the transaction, so the caller must have opened it. Only column 0 of each
        /// row is read, and it becomes the genre code.
        /// </summary>
        public GenreCollection GetUsedGenres()
        {
            GenreCollection genreCol = new GenreCollection();
            FormCommandManager formCM = new FormCommandManager(Transaction, this);
            SqlCommand cmd = formCM.GetUsedGenresCmd();
            SqlDataReader dataReader = cmd.ExecuteReader();
            while (dataReader.Read())
            {
                Genre g = new Genre();
                g.GenreCode = dataReader[0].ToString();
                genreCol.Add(g);}
            dataReader.Close();
            return genreCol;
        }
        public bool Contain(string cFormCode)
        {
            try
            {
                Transaction.Open();
                FormCommandManager formCM = new FormCommandManager(Transaction, this);
                SqlCommand cmd = formCM.GetContainCommand();
                // Setting the value by indexer requires that the command manager created a
                // parameter with exactly this name.
                cmd.Parameters["@cFormCode"].Value = cFormCode;
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                else
                {
                    dr.Close();
                    return false;
                }
            }
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// Returns the form codes that FormDataBinder collects for the given item/target groups.
        /// Each requested group must be an input point, or AppException "Form.NotInputPoint" is
        /// thrown. After that check the period type and input flag are copied back into the
        /// caller's group objects, so the argument is changed.
        /// </summary>
        public Hashtable GetInputFormCodes(ItemTargetGroupCollection itemTargetGroups)
        {
            try
            {
                Transaction.Open();
                FormCommandManager formCM = new FormCommandManager(Transaction, this);
                SqlCommand cmd = formCM.GetSelectedInputFormCodesCmd(itemTargetGroups);
                SqlDataReader dr = cmd.ExecuteReader();
                Hashtable htFormCodes = null;
                ItemTargetGroupCollection inputItemTarGroups = null;
                FormDataBinder dataReader = new FormDataBinder(dr);
                // The binder reads the whole result into two outputs: the hashtable of form codes
                // that is returned, and the collection of input groups that is matched below.
                dataReader.BindItemTargetGroup(out htFormCodes, out inputItemTarGroups);
                // Every group is checked before any is changed, so a failure leaves the caller's
                // collection untouched.
                foreach (ItemTargetGroup itemTargGroup in itemTargetGroups)
                {
                    if (inputItemTarGroups.Contain(itemTargGroup.ItemCode, itemTargGroup.TargetGroup) == false)
                    {
                        throw new AppException("Form.NotInputPoint", itemTargGroup.ItemCode, itemTargGroup.TargetGroup);}
                }
                // Looked up by HashKey; the first loop has already guaranteed that each key is
                // present.
                foreach (ItemTargetGroup itemTargGroup in itemTargetGroups)
                {
                    itemTargGroup.PeriodType = inputItemTarGroups[itemTargGroup.HashKey].PeriodType;
                    itemTargGroup.IsInput = inputItemTarGroups[itemTargGroup.HashKey].IsInput;
                }
                return htFormCodes;
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Uses the same three-character suffix rule as GetFormContent to find the target group,
        /// then delegates to GetInputFormCode. Target codes shorter than three characters make
        /// Substring throw.
        /// </summary>
        public string GetItemTargetFormCode(ItemTarget itemTarget)
        {
            string strTargetCode = itemTarget.TargetCode;
            return this.GetInputFormCode(itemTarget.ItemCode, strTargetCode.Substring(strTargetCode.Length - 3, 3));
        }
        /// <summary>
        /// Returns null when the item/target group is not an input point (no row with bInput=1)
        /// instead of throwing.
        /// </summary>
        public ItemTargetGroup GetInputItemTargetGroup(string itemCode, string targetGroup)
        {
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select cItemCode,cTargetGroup,bInput,iPeriodType from " + BG_FormItemTargetGroup + " where cItemCode=@cItemCode and cTargetGroup=@cTargetGroup and bInput=1";
                AddTextParameter(cmd, "@cItemCode", itemCode);
                AddTextParameter(cmd, "@cTargetGroup", targetGroup);
                SqlDataReader dr = cmd.ExecuteReader();
                // Only the first matching row is read.
                ItemTargetGroup itemTG = null;
                if (dr.Read())
                {
                    itemTG = new ItemTargetGroup();
                    itemTG.ItemCode = dr["cItemCode"].ToString();
                    itemTG.TargetGroup = dr["cTargetGroup"].ToString();
                    itemTG.IsInput = ((bool)dr["bInput"]);
                    itemTG.PeriodType = BGEnum.ToPeriodType((short)dr["iPeriodType"]);
                }
                dr.Close();
                return itemTG;
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Returns "" instead of null when no form has this item and target group as an input
        /// point. IsInputPoint, GetFormCaliberTypes, GetFormConstitute, GetFormConstituteByItem and
        /// the target group reference methods all test for "". Both parameters are NVarChar(20).
        /// </summary>
        public string GetInputFormCode(string itemCode, string targetGroup)
        {
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select cFormCode from " + BG_FormItemTargetGroup + " where cItemCode=@cItemCode and cTargetGroup=@cTargetGroup and bInput=1";
                SqlParameter prm = cmd.Parameters.Add("@cItemCode", SqlDbType.NVarChar, 20);
                prm.Value = itemCode;
                prm = cmd.Parameters.Add("@cTargetGroup", SqlDbType.NVarChar, 20);
                prm.Value = targetGroup;
                SqlDataReader dr = cmd.ExecuteReader();
                // If several forms held the same input point, the first row the server returns
                // would win.
                if (dr.Read())
                {
                    string retVal = dr["cFormCode"].ToString();
                    dr.Close();
                    return retVal;
                }
                else
                {
                    dr.Close();
                    return "";
                }}
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// Throws "Form.NotInputPoint" when no input form exists. Otherwise it returns one archive
        /// per caliber key of that form.
        /// </summary>
        public ArchiveCollection GetFormCaliberTypes(string cItemCode, string cTargetGroup)
        {
            ArchiveCollection caliberTypes = new ArchiveCollection();
            try
            {
                Transaction.Open();
                string cFormCode = this.GetInputFormCode(cItemCode, cTargetGroup);
                if (cFormCode == "")
                {
                    throw new AppException("Form.NotInputPoint", cItemCode, cTargetGroup);}
                // All caliber keys are used, including the first key that GetFormContent skips
                // under IsMakingDutyOrganSame.
                ArrayList cCaliberKeys = this.GetForm(cFormCode).CaliberKeys;
                CaliberArchiveAccessFactory aFactory = new CaliberArchiveAccessFactory(this.GetLoginData(),Transaction);
                foreach (string cKey in cCaliberKeys)
                {
                    caliberTypes.Add(aFactory.GetCaliberAccessInstance(cKey).GetArchive(cKey));}
                return caliberTypes;
            }
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// Inserts the header row first, then the child rows, all through one command manager
        /// inside SaveFormContent's transaction.
        /// </summary>
        private void InsertFormContent(FormContent formContent)
        {
            FormCommandManager formCM = new FormCommandManager(Transaction, this);
            SqlCommand insertFormCmd = formCM.GetInsertFormCommand(formContent.BgForm);
            insertFormCmd.ExecuteNonQuery();
            InsertChildContent(formContent, formCM);
        }
        /// <summary>
        /// Writes the item/target groups, item/targets, caliber columns, caliber codes and deleted
        /// combinations. An empty CommandText from the manager means nothing to insert, and
        /// executing an empty command would throw InvalidOperationException, so each command is run
        /// only when it has text.
        /// </summary>
        private void InsertChildContent(FormContent formContent,FormCommandManager aFormCommandManager)
        {
            SqlCommand insertItemTargetGroupCmd = aFormCommandManager.GetInsertItemTargetGroupCommand(formContent.BgForm.Code, formContent.ItemTargets);
            // Both Length > 0 and != "" are used below for the same empty-text test.
            if (insertItemTargetGroupCmd.CommandText.Length > 0)
                insertItemTargetGroupCmd.ExecuteNonQuery();
            SqlCommand insertItemTargetCmd = aFormCommandManager.GetInsertItemTargetCommand(formContent.BgForm.Code,formContent.ItemTargets);
            if (insertItemTargetCmd.CommandText.Length > 0)
            {
                insertItemTargetCmd.ExecuteNonQuery();}
            SqlCommand insertCaliberColumnCmd = aFormCommandManager.GetInsertCaliberColumnCommand(formContent.BgForm.Code, formContent.CaliberContents);
            if (insertCaliberColumnCmd.CommandText != "")
            {
                insertCaliberColumnCmd.ExecuteNonQuery();}
            SqlCommand insertCaliberCmd = aFormCommandManager.GetInsertCaliberCommand(formContent.BgForm.Code, formContent.CaliberContents);
            if (insertCaliberCmd.CommandText != "")
            {
                insertCaliberCmd.ExecuteNonQuery();}
            // The deleted-combination command is only requested when the table has rows.
            if (formContent.DelCaliberCombinations.Rows.Count > 0)
            {
                insertCaliberCmd = aFormCommandManager.GetInsertDelCaliberCommand(formContent.BgForm.Code, formContent.DelCaliberCombinations);
                insertCaliberCmd.ExecuteNonQuery();}
        }
        /// <summary>
        /// Replaces the form's child rows, then updates the header. The delete has to run first, or
        /// the re-insert of unchanged rows could hit existing keys.
        /// </summary>
        private void UpdateFormContent(FormContent formContent)
        {
            FormCommandManager formCM = new FormCommandManager(Transaction, this);
            // Removes the same child content that InsertChildContent writes back below.
            SqlCommand deleteCmd = formCM.GetDelContentCmd(formContent.BgForm.Code);
            deleteCmd.ExecuteNonQuery();
            InsertChildContent(formContent, formCM);
            // The header is updated last, after the child rows have been replaced.
            SqlCommand updateFormCmd = formCM.GetUpdateFormCommand(formContent.BgForm);
            updateFormCmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Owns its transaction: Open, Begin, insert or update, Commit. Any exception rolls back,
        /// and a foreign key violation on a deleted budget item becomes a fixed user-facing
        /// message.
        /// </summary>
        public void SaveFormContent(FormContent formContent)
        {
            try
            {
                Transaction.Open();
                Transaction.Begin();
                // A form with an empty Stamp is inserted; any other Stamp value takes the update
                // path.
                if (formContent.BgForm.Stamp == "")
                {
                    this.InsertFormContent(formContent);
                }
                else
                {
                    this.UpdateFormContent(formContent);}
                Transaction.Commit();
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                // The rollback runs before the message check, so both the translated exception and
                // a rethrown one leave nothing half-written.
                if (e.Message.IndexOf("FK_BG_FormItemTargetGroup_BG_Item") > -1)
                    throw new System.Exception("该预算表的预算项目已经不存在，请重新保存！");
                else
                    throw e;
            }
            finally { Transaction.Close(); }
        }
        public void SaveAnalysisTargetColumn(string formCode, TargetColumnCollection targetColumns)
        {
            if (!Transaction.IsSqlTransactionExist)
            {
                throw new AppException("SaveAnalysisTargetColumn must be in SqlTransaction!");
            }
            SqlCommand cmd = Transaction.NewCommand();
            // BG_FormTargetColumn is named literally here, so a derived class that redirects the
            // virtual table names still writes this table.
            cmd.CommandText = "delete from BG_FormTargetColumn where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cFormCode", formCode);
            cmd.ExecuteNonQuery();
            StringBuilder sbSQL = new StringBuilder();
            int columnIndex = 0;
            foreach (TargetColumn aTargetColumn in targetColumns)
            {
                columnIndex++;
                sbSQL.Append(" insert into BG_FormTargetColumn(cFormCode,cTargetColumn)values(@cFormCode,@cTargetColumn" + columnIndex.ToString() + ")");
                AddTextParameter(cmd, "@cTargetColumn" + columnIndex.ToString(), aTargetColumn.Code);
            }
            cmd.CommandText = sbSQL.ToString();
            // The batch runs only when there is text; the parameter list still holds @cFormCode
            // from the delete, which every insert reuses.
            if (sbSQL.Length > 0)
                cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Builds the five fixed analysis target columns with codes "1" to "5", named from
        /// localized resources. A new collection is built on every call.
        /// </summary>
        public TargetColumnCollection GetTargetColumns()
        {
            TargetColumnCollection targetColumns = new TargetColumnCollection();
            TargetColumn aTargetColumn = new TargetColumn();
            aTargetColumn.Code = "1";
            aTargetColumn.Name = BudgetResMgr.GetResString("TargetColumn.BgData");
            targetColumns.Add(aTargetColumn);
            aTargetColumn = new TargetColumn();
            aTargetColumn.Code = "2";
            aTargetColumn.Name = BudgetResMgr.GetResString("TargetColumn.ExecData");
            targetColumns.Add(aTargetColumn);
            aTargetColumn = new TargetColumn();
            aTargetColumn.Code = "3";
            aTargetColumn.Name = BudgetResMgr.GetResString("TargetColumn.Difference");
            targetColumns.Add(aTargetColumn);
            aTargetColumn = new TargetColumn();
            aTargetColumn.Code = "4";
            aTargetColumn.Name = BudgetResMgr.GetResString("TargetColumn.DifferenceRate");
            targetColumns.Add(aTargetColumn);
            aTargetColumn = new TargetColumn();
            aTargetColumn.Code = "5";
            aTargetColumn.Name = BudgetResMgr.GetResString("TargetColumn.CompleteRate");
            targetColumns.Add(aTargetColumn);
            return targetColumns;}
        /// <summary>
        /// Maps each stored code through the collection indexer on the five fixed columns, keeping
        /// the stored order. Only codes known to GetTargetColumns() can be resolved.
        /// </summary>
        public TargetColumnCollection GetTargetColumns(string formCode)
        {
            TargetColumnCollection targetColumns = new TargetColumnCollection();
            try
            {
                // The default list comes from resources only, so it is built before the
                // transaction is opened.
                TargetColumnCollection defaultTargetColumns = this.GetTargetColumns();
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select cTargetColumn from BG_FormTargetColumn where cFormCode=@cFormCode";
                AddTextParameter(cmd, "@cFormCode", formCode);
                SqlDataReader dataReader = cmd.ExecuteReader();
                while (dataReader.Read())
                {
                    string cTargetCode = dataReader["cTargetColumn"].ToString();
                    // The result contains the same TargetColumn objects as the local default list,
                    // not copies built from the row.
                    targetColumns.Add(defaultTargetColumns[cTargetCode]);
                }
                dataReader.Close();
                return targetColumns;
            }
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// Requires an open SQL transaction. It deletes the stored condition and inserts exactly
        /// one new row, so a form keeps at most one analysis condition through this method.
        /// </summary>
        public void SaveAnalysisCondition(string formCode, AnalysisCondition condition)
        {
            if (!Transaction.IsSqlTransactionExist)
            {
                throw new AppException("SaveAnalysisCondition must be in SqlTransaction!");}
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "delete from BG_FormAnalysisCondition where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cFormCode", formCode);
            cmd.ExecuteNonQuery();
            // The insert needs five parameters, including its own sized @cFormCode, so the
            // delete's parameter is cleared first.
            cmd.Parameters.Clear();
            cmd.CommandText = "insert into BG_FormAnalysisCondition(cFormCode,cVersionCode,iPeriodType,iStartPeriod,iEndPeriod)"
                + "values(@cFormCode,@cVersionCode,@iPeriodType,@iStartPeriod,@iEndPeriod)";
            SqlParameter prm = cmd.Parameters.Add("@cFormCode", SqlDbType.NVarChar, 10);
            prm.Value = formCode;
            prm = cmd.Parameters.Add("@cVersionCode", SqlDbType.NVarChar, 10);
            prm.Value = condition.VersionCode;
            prm = cmd.Parameters.Add("@iPeriodType", SqlDbType.SmallInt, 2);
            // Period type and months are stored as smallint, so each is converted with
            // Convert.ToInt16; a month value above 32767 would overflow.
            prm.Value = System.Convert.ToInt16(condition.PeriodType);
            prm = cmd.Parameters.Add("@iStartPeriod", SqlDbType.SmallInt, 2);
            prm.Value = System.Convert.ToInt16(condition.StartMonth);
            prm = cmd.Parameters.Add("@iEndPeriod", SqlDbType.SmallInt, 2);
            prm.Value = System.Convert.ToInt16(condition.EndMonth);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns null when the form has no stored condition, so GetFormContent can hand an
        /// analysis form a null Condition.
        /// </summary>
        public AnalysisCondition GetAnalysisCondition(string formCode)
        {
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = " select cVersionCode,iPeriodType,iStartPeriod,iEndPeriod from BG_FormAnalysisCondition where cFormCode=@cFormCode";
                AddTextParameter(cmd, "@cFormCode", formCode);
                SqlDataReader dataReader = cmd.ExecuteReader();
                AnalysisCondition aAnalysisCondition = null;
                if (dataReader.Read())
                {
                    aAnalysisCondition = new AnalysisCondition();
                    aAnalysisCondition.VersionCode = dataReader["cVersionCode"].ToString();
                    aAnalysisCondition.PeriodType = BGEnum.ToPeriodType((short)dataReader["iPeriodType"]);
                    aAnalysisCondition.StartMonth = System.Convert.ToInt32((short)dataReader["iStartPeriod"]);
                    aAnalysisCondition.EndMonth = System.Convert.ToInt32((short)dataReader["iEndPeriod"]);
                }
                dataReader.Close();
                return aAnalysisCondition;
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Requires an open SQL transaction. An empty or null auditor is stored as '', which makes
        /// IsAudited return false.
        /// </summary>
        public void UpdateAuditStateFlag(string formCode, string auditor)
        {
            if (!Transaction.IsSqlTransactionExist)
            {
                throw new AppException("UpdateAuditStateFlag must be invoked in sql transaction!");}
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = " update " + BG_Form
                + " set cAuditor=@cAuditor where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cAuditor", auditor);
            AddTextParameter(cmd, "@cFormCode", formCode);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Requires an open SQL transaction. The enum's integer value goes into iStyleSource, the
        /// column that IsGroupStyleChanged compares with 1.
        /// </summary>
        public void UpdateStyleSource(string formCode, SourceEnum source)
        {
            if (!Transaction.IsSqlTransactionExist)
            {
                throw new AppException("UpdateStyleSource must be invoked in sql transaction!");}
            // The number is written into the SQL text, not passed as a parameter.
            int iSource = System.Convert.ToInt32(source);
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = " update " + BG_Form
                + " set iStyleSource=" + iSource + " where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cFormCode", formCode);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// True when any form has iSource 0 and iStyleSource 1. "top 1" stops the scan after the
        /// first match.
        /// </summary>
        public bool IsGroupStyleChanged()
        {
            try
            {
                Transaction.Open();
                SqlCommand command = Transaction.NewCommand();
                // Both overloads use the same pair of values; the second adds a filter on one form
                // code.
                command.CommandText = "select top 1 cFormCode from " + BG_Form + " where iSource=0 and iStyleSource=1";
                SqlDataReader dr = command.ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                else
                {
                    dr.Close();
                    return false;
                }
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Same test limited to one form. The parameter is added by name and value, so SqlClient
        /// infers its type from the string.
        /// </summary>
        public bool IsGroupStyleChanged(string formCode)
        {
            try
            {
                Transaction.Open();
                SqlCommand command = Transaction.NewCommand();
                command.CommandText = "select top 1 cFormCode from " + BG_Form + " where iSource=0 and iStyleSource=1 and cFormCode = @formCode";
                command.Parameters.Add("@formCode", formCode);
                SqlDataReader dr = command.ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                else
                {
                    dr.Close();
                    return false;
                }
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Returns true when the form's item/targets use a number of distinct item groups other
        /// than one. For example: 0 groups gives true, 1 gives false, 3 gives true. A count query
        /// returns one row even for an unknown form code, which then counts 0 and returns true.
        /// </summary>
        public bool IsHaveMoreItemGroup(string formCode)
        {
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select count(distinct cItemGroup) as ItemGroupCount from " + BG_FormItemTarget + " where cFormCode=@cFormCode";
                AddTextParameter(cmd, "@cFormCode", formCode);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    int itemGroupCount = DataTypeConvert.ConvertToInt32(dr["ItemGroupCount"]);
                    dr.Close();
                    // The test is "not exactly one", so a form with no item/targets counts as
                    // having several groups.
                    if (1 != itemGroupCount)
                        return true;
                    else
                        return false;
                }
                else
                {
                    dr.Close();
                    return false;
                }
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        /// <summary>
        /// Replaces the form's coordinate constitutes with the rows of the table. An empty table
        /// returns before the transaction check and before the delete, so stored rows are kept.
        /// </summary>
        public void SaveCoordinateConstitute(string formCode, CoordinateConstituteTable dtConstitute)
        {
            if (dtConstitute.Rows.Count == 0)
                return;
            if (!this.Transaction.IsSqlTransactionExist)
            {
                throw new AppException("SaveCoordinateConstitute must be invoked in sql transaction!");
            }
            FormCommandManager fcm = new FormCommandManager(this.Transaction, this);
            SqlCommand deleteCoordinateConstituteCmd = fcm.GetDelCoordinateConstituteCmd(formCode);
            deleteCoordinateConstituteCmd.ExecuteNonQuery();
            // The delete command is handed to the manager, which returns the insert command to run
            // for each row; one INSERT runs per table row.
            SqlCommand cmd = deleteCoordinateConstituteCmd;
            foreach (DataRow row in dtConstitute.Rows)
            {
                cmd = fcm.GetInsertCoordinateConstituteCmd(cmd, formCode, row);
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Fills the typed table with every stored constitute row of the form. The adapter uses the
        /// command's connection, which the Open above provides.
        /// </summary>
        public CoordinateConstituteTable GetDownCoordinateConstitute(string formCode)
        {
            try
            {
                this.Transaction.Open();
                CoordinateConstituteTable dtConstitute = new CoordinateConstituteTable();
                SqlCommand cmd = this.Transaction.NewCommand();
                cmd.CommandText = " select cCaliberCode1,cCaliberCode2,cCaliberCode3,cColumnCode,cItemCode,cItemGroup,cTargetCode,iDirection,iPeriod,iPeriodType,iPosition from " + BG_FormCoordinateConstitute + " where cFormCode=@cFormCode";
                AddTextParameter(cmd, "@cFormCode", formCode);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dtConstitute);
                return dtConstitute;
            }
            finally { this.Transaction.Close(); }
        }
        /// <summary>
        /// Recomputes bInput on the stored-procedure rows of a dynamic form. For each input row,
        /// each caliber code is expanded into its ancestor chain and every combination of chain
        /// entries is recorded once: the combination of the last entries is marked true and all
        /// others false. The row then takes the value recorded for its own codes. A row whose codes
        /// were already recorded as an ancestor of an earlier row becomes false. When bInput is
        /// true, such rows are removed.
        /// </summary>
        private void SetInput(BudgetDataCell data, bool bInput)
        {
            // The caliber keys are read from the first row only, so every row is assumed to use
            // the same three keys.
            if (data.Tables[0].Rows.Count == 0)
                return;
            string key1 = data.Tables[0].Rows[0]["cCaliberKey1"].ToString();
            string key2 = data.Tables[0].Rows[0]["cCaliberKey2"].ToString();
            string key3 = data.Tables[0].Rows[0]["cCaliberKey3"].ToString();
            Hashtable htDs = new Hashtable();
            // The index is advanced only when a row is kept or skipped, because RemoveAt shifts
            // the next row into position i.
            for (int i = 0; i < data.Tables[0].Rows.Count; )
            {
                DataRow tempRow = data.Tables[0].Rows[i];
                // Rows already marked not input are neither expanded nor changed, and they do not
                // add keys to htDs.
                if (DataTypeConvert.ConvertToBoolean(tempRow["bInput"]) == false)
                {
                    i++;
                    continue;}
                string code1 = tempRow["cCaliberCode1"].ToString();
                string code2 = tempRow["cCaliberCode2"].ToString();
                string code3 = tempRow["cCaliberCode3"].ToString();
                // A null list means that caliber slot has no key. The nesting below stops at the
                // first null, so a row only expands the slots up to the first empty key.
                ArrayList code1List = GetCodeList(key1, code1);
                ArrayList code2List = GetCodeList(key2, code2);
                ArrayList code3List = GetCodeList(key3, code3);
                bool flag = false;
                // With no first key nothing is recorded, and the lookup below finds no entry for
                // the row's own key.
                if (code1List != null)
                {
                    if (code2List == null)
                    {
                        for (int j = 0; j < code1List.Count; j++)
                        {
                            flag = false;
                            // Only the combination of the last entries of every list is marked
                            // true. For example, lists [A, AB] record key(A) false and key(AB)
                            // true.
                            if (j == code1List.Count - 1)
                                flag = true;
                            string key123 = GetKey(tempRow["cItemCode"].ToString(), tempRow["cTargetCode"].ToString(), code1List[j].ToString(), string.Empty, string.Empty);
                            // The first value recorded for a key wins. Rows that come earlier in
                            // the table therefore decide whether a shared ancestor combination
                            // counts as a row of its own.
                            if (!htDs.Contains(key123))
                                htDs.Add(key123, flag);}
                    }
                    else if (code3List == null)
                    {
                        for (int j = 0; j < code1List.Count; j++)
                        {
                            for (int k = 0; k < code2List.Count; k++)
                            {
                                flag = false;
                                if ((j == (code1List.Count - 1)) && (k == (code2List.Count - 1)))
                                    flag = true;
                                string key123 = GetKey(tempRow["cItemCode"].ToString(), tempRow["cTargetCode"].ToString(), code1List[j].ToString(), code2List[k].ToString(), string.Empty);
                                if (!htDs.Contains(key123))
                                    htDs.Add(key123, flag);}
                        }
                    }
                    else
                    {
                        for (int j = 0; j < code1List.Count; j++)
                        {
                            for (int k = 0; k < code2List.Count; k++)
                            {
                                for (int m = 0; m < code3List.Count; m++)
                                {
                                    flag = false;
                                    if ((j == (code1List.Count - 1)) && (k == (code2List.Count - 1))
                                        && (m == (code3List.Count - 1)))
                                        flag = true;
                                    string key123 = GetKey(tempRow["cItemCode"].ToString(), tempRow["cTargetCode"].ToString(), code1List[j].ToString(), code2List[k].ToString(), code3List[m].ToString());
                                    if (!htDs.Contains(key123))
                                        htDs.Add(key123, flag);
                                }
                            }
                        }
                    }
                }
                // The row's own key is built from the stored codes. If it was recorded as an
                // ancestor by an earlier row, the lookup gives false.
                string key123all = GetKey(tempRow["cItemCode"].ToString(), tempRow["cTargetCode"].ToString(), tempRow["cCaliberCode1"].ToString(), tempRow["cCaliberCode2"].ToString(), tempRow["cCaliberCode3"].ToString());
                tempRow["bInput"] = DataTypeConvert.ConvertToBoolean(htDs[key123all]);
                // Rows turned false are removed only when bInput is true; otherwise they stay in
                // the table with bInput false.
                if ((bInput == true) && (DataTypeConvert.ConvertToBoolean(tempRow["bInput"]) == false))
                    data.Tables[0].Rows.RemoveAt(i);
                else
                    i++;
            }
        }
        /// <summary>
        /// Returns the chain of codes used to match hierarchy levels for one caliber code, or null
        /// when the caliber slot has no key. Sort archives give every level of the code under their
        /// own code rule. Archives with a separate sort archive use that archive's rule: on the
        /// whole code when it has no apostrophe, or on its sort part followed by the full code when
        /// it has one. Any other archive gives just the code.
        /// </summary>
        private ArrayList GetCodeList(string key, string code)
        {
            // An empty key marks an unused caliber slot. Callers use the null result to stop
            // expanding further slots.
            if (key == "")
            {
                return null;}
            // Both caches load every code rule and archive once per instance and are reused by
            // every later call.
            if (this.mCodeRules == null)
            {
                this.mCodeRules = new CodeRuleAccess(this.GetLoginData(), this.Transaction).GetCodeRules();}
            if (this.mArchives == null)
            {
                this.mArchives = new CaliberArchiveAccessFactory(this.GetLoginData(), this.Transaction).GetArchives();}
            ArrayList res = new ArrayList();
            Archive curArchive = this.mArchives[key];
            // A sort archive's own code rule splits the code into grades. A code of grade 3 yields
            // three entries, from grade 1 to the code at grade 3.
            if (curArchive.IsSort)
            {
                CodeRule aCodeRule = this.mCodeRules[key];
                for (int i = 1; i <= aCodeRule.GetCodeGrade(code); i++)
                {
                    res.Add(aCodeRule.GetCodeByGrade(code, i));}
            }
            else if (curArchive.HasSortArchive && code.IndexOf("'") == -1)
            {
                // A code without an apostrophe is treated as a plain code under the sort archive's
                // rule, so its grades are read directly from it.
                CodeRule aCodeRule = this.mCodeRules[curArchive.SortKey];
                for (int i = 1; i <= aCodeRule.GetCodeGrade(code); i++)
                {
                    res.Add(aCodeRule.GetCodeByGrade(code, i));}
            }
            else if (curArchive.HasSortArchive)
            {
                CodeRule aCodeRule = this.mCodeRules[curArchive.SortKey];
                // An apostrophe marks a composite code. ArchiveItemParse extracts the sort part,
                // its grades come first, and the full composite code is appended last, so it ends
                // the chain.
                string sortCode = ArchiveItemParse.GetSortCode(code);
                for (int i = 1; i <= aCodeRule.GetCodeGrade(sortCode); i++)
                {
                    res.Add(aCodeRule.GetCodeByGrade(sortCode, i));}
                res.Add(code);
            }
            else
            {
                // Archives with no sort relation have no hierarchy, so the chain is just the code
                // itself and it is always the last entry.
                res.Add(code);}
            return res;
        }
        /// <summary>
        /// Joins item, target and three caliber codes, with an apostrophe after each part. For
        /// example, ("I1","T001","A","","") gives "I1'T001'A'''". Empty parts keep their position,
        /// so codes in different slots give different keys.
        /// </summary>
        private string GetKey(string itemCode, string targetCode, string caliberCode1, string caliberCode2, string caliberCode3)
        {
            string key = itemCode + "'" + targetCode + "'" + caliberCode1 + "'" + caliberCode2 + "'" + caliberCode3 + "'";
            return key;
        }
        /// <summary>
        /// Runs the BG_GetCoordinateConstitute procedure into the first table of a new
        /// BudgetDataCell, then passes the rows through SetInput with the same flag. When bInput is
        /// true, rows that are really ancestors of other rows are removed before the data is
        /// returned.
        /// </summary>
        public BudgetDataCell GetCoordinateConstitute(string versionCode, string formCode, string organCode, bool bInput)
        {
            try
            {
                this.Transaction.Open();
                SqlCommand cmd = this.Transaction.NewCommand();
                // The brackets only quote the procedure name; the non-dynamic branch of the next
                // overload calls the same procedure without them.
                cmd.CommandText = "[BG_GetCoordinateConstitute]";
                // CommandTimeout is in seconds. The value comes from the SqlCommandTimeOut
                // enumeration.
                cmd.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                cmd.CommandType = CommandType.StoredProcedure;
                // These parameters are added by name and value, so SqlClient infers their types;
                // the non-dynamic branch of the next overload declares them with explicit types
                // and sizes.
                cmd.Parameters.Add("@versionCode", versionCode);
                cmd.Parameters.Add("@formCode", formCode);
                cmd.Parameters.Add("@organCode", organCode);
                cmd.Parameters.Add("@input", bInput);
                BudgetDataCell data = new BudgetDataCell();
                SqlDataAdapter sda = new SqlDataAdapter();
                sda.SelectCommand = cmd;
                // The adapter opens nothing of its own here; it uses the command's connection and
                // transaction.
                sda.Fill(data.Tables[0]);
                this.SetInput(data, bInput);
                return data;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally { this.Transaction.Close(); }
        }
        public FormConstituteCollection GetCoordinateConstitute(string formCode, string organCode, string versionCode)
        {
            FormConstituteCollection formConstitutes = new FormConstituteCollection();
            try
            {
                Transaction.Open();
                Form frm = this.GetForm(formCode);
                // List forms take precedence over the dynamic flag; a form with both flags set
                // goes to MakingListAccess.
                if (frm.IsListForm)
                {
                    MakingListAccess aMakingListAccess = new MakingListAccess(this.GetLoginData(), Transaction);
                     formConstitutes = aMakingListAccess.getListFormConstitue(formCode, versionCode, organCode);
                }
                else if (frm.IsDynamic == true)
                {
                    // The overload with bInput true removes rows that SetInput marks as not input
                    // before they are grouped here.
                    BudgetDataCell data = GetCoordinateConstitute(versionCode, formCode, organCode, true);
                    foreach (DataRow r in data.Tables[0].Rows)
                    {
                        FormCoordinateConstitute constitute = new FormCoordinateConstitute();
                        constitute.ItemCode = r["cItemCode"].ToString();
                        constitute.TargetCode = r["cTargetCode"].ToString();
                        constitute.TargetColumnCode = r["cColumnCode"].ToString();
                        constitute.PeriodType = ToPeriodType((short)r["iPeriodType"]);
                        for (int i = 1; i <= 3; i++)
                        {
                            string caliberKey =  r["cCaliberKey" + i.ToString()].ToString();
                            if (caliberKey != "")
                            {
                                string caliberCode = r["cCaliberCode" + i.ToString()].ToString();
                                constitute.Calibers.Add(new FormCaliber(caliberKey, caliberCode));
                            }
                        }
                        // The first row of a group creates the coordinate collection, sized by
                        // PeriodCount. Later rows with the same HashKey reuse that stored
                        // constitute and only add their coordinate, so three rows with iPeriod 1,
                        // 2 and 3 give one constitute with three coordinates set.
                        if (!formConstitutes.Contain(constitute.HashKey))
                        {
                            constitute.PeriodCoordinates = new CoordinateCollection(constitute.PeriodCount);
                            formConstitutes.Add(constitute);
                        }
                        else
                        {
                            constitute = (FormCoordinateConstitute)formConstitutes[constitute.HashKey];
                        }
                        // iPeriod is read as smallint and the positions as int, and the period is
                        // used directly as the index into the coordinate collection, so it must
                        // fall within that collection's range.
                        short period = (short)r["iPeriod"];
                        int colPos = (int)r["iColPos"];
                        int rowPos = (int)r["iRowPos"];
                        constitute.PeriodCoordinates[period] = new Coordinate(colPos, rowPos);
                    }
                }
                else
                {
                        // The same stored procedure is read directly, without SetInput, so the
                        // rows' input flags are used as the procedure returns them.
                        SqlCommand cmd = Transaction.NewCommand();
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = (int)SqlCommandTimeOut.NeedOneHour;
                        SqlParameter param = cmd.Parameters.Add("@formCode", SqlDbType.NVarChar, 10);
                        param.Value = formCode;
                        param = cmd.Parameters.Add("@organCode", SqlDbType.NVarChar, 20);
                        param.Value = organCode;
                        param = cmd.Parameters.Add("@versionCode", SqlDbType.NVarChar, 20);
                        param.Value = versionCode;
                        param = cmd.Parameters.Add("@input", SqlDbType.Bit, 1);
                        // @input is always 1 on this path.
                        param.Value = 1;

                        cmd.CommandText = "BG_GetCoordinateConstitute";

                        SqlDataReader dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            FormCoordinateConstitute constitute = new FormCoordinateConstitute();
                            constitute.ItemCode = dr["cItemCode"].ToString();
                            constitute.TargetCode = dr["cTargetCode"].ToString();
                            constitute.TargetColumnCode = dr["cColumnCode"].ToString();
                            constitute.PeriodType = ToPeriodType((short)dr["iPeriodType"]);
                            for (int i = 1; i <= 3; i++)
                            {
                                string caliberKey = dr["cCaliberKey" + i.ToString()].ToString();
                                if (caliberKey != "")
                                {
                                    string caliberCode = dr["cCaliberCode" + i.ToString()].ToString();
                                    constitute.Calibers.Add(new FormCaliber(caliberKey, caliberCode));
                                }
                            }
                            if (!formConstitutes.Contain(constitute.HashKey))
                            {
                                constitute.PeriodCoordinates = new CoordinateCollection(constitute.PeriodCount);
                                formConstitutes.Add(constitute);
                            } else
                            {
                                constitute = (FormCoordinateConstitute)formConstitutes[constitute.HashKey];
                            }
                            short period = (short)dr["iPeriod"];
                            int colPos = (int)dr["iColPos"];
                            int rowPos = (int)dr["iRowPos"];
                            constitute.PeriodCoordinates[period] = new Coordinate(colPos, rowPos);
                        }
                        dr.Close();
                    }
                return formConstitutes;}
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Same as the three-argument GetCoordinateConstitute, with the same parameter order.
        /// </summary>
        public FormConstituteCollection GetFormConstitute(string formCode,string organCode,string versionCode)
        {
            return GetCoordinateConstitute( formCode, organCode,  versionCode);
        }
        /// <summary>
        /// Resolves the form where this item and target group are input. It throws a message
        /// AppException when there is none, drops the organ filter when that form has no "Organ"
        /// caliber key, then reads the constitutes through MakingListAccess for list forms or
        /// through the manager's select for all others.
        /// </summary>
        public FormConstituteCollection GetFormConstitute(string itemCode,string targetCode,string organCode,string versionCode)
        {
            FormConstituteCollection formConstitutes = new FormConstituteCollection();
            try
            {
                this.Transaction.Open();
                FormCommandManager fcm = new FormCommandManager(this.Transaction,this);
                // The target group is derived from the target code by BudgetTarget, so it follows
                // whatever rule that class applies.
                string targetGroup = BudgetTarget.GetTargetGroupCode(targetCode);
                string inputFormCode = this.GetInputFormCode(itemCode, targetGroup);
                if (inputFormCode == "")
                {
                    throw new AppException("项目(" + itemCode + ")、指标(" + targetCode + ")不是录入点!", 0);
                }
                Form form = this.GetForm(inputFormCode);
                // Only the form's stored caliber keys are checked; an organ code passed for a form
                // without an "Organ" key is replaced by an empty string.
                if (form.CaliberKeys.Contains("Organ") == false)
                {
                    organCode = string.Empty;}
                if (form.IsListForm == true)
                {
                    MakingListAccess aMakingListAccess = new MakingListAccess(this.GetLoginData(), Transaction);
                    formConstitutes = aMakingListAccess.getListFormConstitue(inputFormCode, versionCode, organCode);
                }
                else
                {
                    // Each row becomes one constitute through FormDataBinder, which needs the form
                    // to interpret the caliber columns.
                    SqlCommand cmd = fcm.GetSelectFormConstituteCmd(form, itemCode, targetCode, organCode);
                    SqlDataReader dr = cmd.ExecuteReader();
                    FormDataBinder dataReader = new FormDataBinder(dr);
                    while (dr.Read())
                    {
                        formConstitutes.Add(dataReader.BindFormConstitute(form));
                    }
                    dr.Close();
                }
                return formConstitutes;
            }
            finally { this.Transaction.Close(); };
        }
        public Hashtable GetFormCalibers(ItemTargetGroupCollection ItemTargetGroups)
        {
            return null;
        }
        /// <summary>
        /// Requires an open SQL transaction. It shifts the stored caliber codes of every constitute
        /// row of the form by one slot. In one UPDATE the right-hand sides all read the old values,
        /// so ('A','B','C') becomes ('','A','B') when IsMakingDutyOrganSame is set and ('B','C','')
        /// when it is not.
        /// </summary>
        public void RegulateCaliberSequenceInCoordinateConstitute(Form form)
        {
            if (!this.Transaction.IsSqlTransactionExist)
            {
                throw new AppException("RegulateCaliberSequenceInCoordinateConstitute needs SqlTransaction!", 0);}
            SqlCommand cmd = this.Transaction.NewCommand();
            AddTextParameter(cmd, "@cFormCode", form.Code);
            // The parameter is added before CommandText is chosen; both statements use @cFormCode.
            if (form.IsMakingDutyOrganSame)
            {
                cmd.CommandText = "update " + BG_FormCoordinateConstitute + " set cCaliberCode3=cCaliberCode2,cCaliberCode2=cCaliberCode1,cCaliberCode1='' where cFormCode=@cFormCode";}
            else
            {
                cmd.CommandText = "update " + BG_FormCoordinateConstitute + " set cCaliberCode1=cCaliberCode2,cCaliberCode2=cCaliberCode3,cCaliberCode3='' where cFormCode=@cFormCode";}
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns item group names in the order the command returns them. GetDefaultStyleOption
        /// creates one Group element per entry in that order.
        /// </summary>
        public ArrayList GetItemGroups(string formCode)
        {
            try
            {
                Transaction.Open();
                FormCommandManager fcm = new FormCommandManager(Transaction, this);
                SqlCommand cmd = fcm.GetSelectGroupNameCmd(formCode);
                SqlDataReader dr = cmd.ExecuteReader();
                ArrayList itemGroups = new ArrayList();
                while (dr.Read())
                {
                    itemGroups.Add(dr["cItemGroup"].ToString());
                }
                dr.Close();
                return itemGroups;
            }
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// True exactly when GetInputFormCode finds a form, that is, when it returns a non-empty
        /// code.
        /// </summary>
        public bool IsInputPoint(string itemCode,string targetGroup)
        {
            string cFormCode = GetInputFormCode(itemCode, targetGroup);
            if (cFormCode != "") return true;
            else return false;
        }
        /// <summary>
        /// Reads the form's hypotheses by column position: column 1 is Col, column 2 is Row, and
        /// column 3 is the hypothesis code. Dimension is derived from which values are -1: Col set
        /// and Row -1 gives ByRow, Col -1 and Row set gives ByColumn, and both set gives
        /// ByRowAndColumn.
        /// </summary>
        public FormHypothesisCollection GetFormHypothesis(string formCode)
        {
            try
            {
                Transaction.Open();
                FormHypothesisCollection formHyps = new FormHypothesisCollection();
                FormCommandManager fcm = new FormCommandManager(Transaction, this);
                SqlCommand cmd = fcm.GetFormHypothesisCmd(formCode);
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    FormHypothesis aFormHyp = new FormHypothesis();
                    aFormHyp.Col = System.Convert.ToInt32(dr[1]);
                    aFormHyp.Row = System.Convert.ToInt32(dr[2]);
                    aFormHyp.HypCode = System.Convert.ToString(dr[3]);
                    // When both values are -1, none of the three tests matches and Dimension keeps
                    // whatever value a new FormHypothesis starts with.
                    if (System.Convert.ToInt32(dr[1]) != -1 && System.Convert.ToInt32(dr[2]) == -1)
                    {
                        aFormHyp.Dimension = BGEnum.HypothesisDimension.ByRow;
                    }
                    if (System.Convert.ToInt32(dr[1]) == -1 && System.Convert.ToInt32(dr[2]) != -1)
                    {
                        aFormHyp.Dimension = BGEnum.HypothesisDimension.ByColumn;
                    }
                    if (System.Convert.ToInt32(dr[1]) != -1 && System.Convert.ToInt32(dr[2]) != -1)
                    {
                        aFormHyp.Dimension = BGEnum.HypothesisDimension.ByRowAndColumn;
                    }
                    formHyps.Add(aFormHyp);
                }
                dr.Close();
                return formHyps;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        public bool ContainStyleFile(string formCode)
        {
            return true;
        }
        /// <summary>
        /// Requires an open SQL transaction. It replaces the form's input caliber combinations with
        /// the table rows, each inserted with bInput 1. If any used archive is a sort archive or
        /// has one, a second update then marks rows that have a more detailed row below them as not
        /// input. An empty table only deletes.
        /// </summary>
        public void InsertInputFormCaliberCombinations(FormContent formContent, DataTable dtCaliberCombinations)
        {
            if (!this.Transaction.IsSqlTransactionExist)
            {
                throw new AppException(" must be invoked in SqlTransaction!");
            }
            SqlCommand cmd = this.Transaction.NewCommand();
            cmd.CommandText = "delete from " + BG_FormInputCaliber + " where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cFormCode", formContent.BgForm.Code);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            // The delete has already run, so an empty table leaves the form with no combinations.
            if (dtCaliberCombinations.Rows.Count == 0)
                return;
            StringBuilder sbSQL = new StringBuilder();
            int count = 0;
            SqlParameter prm = null;

            // @cFormCode is shared by every insert in a batch, so it is added once per batch.
            prm = cmd.Parameters.Add("@cFormCode", SqlDbType.NVarChar, 10);
            prm.Value = formContent.BgForm.Code;
            foreach (DataRow row in dtCaliberCombinations.Rows)
            {
                count++;
                sbSQL.Append(" insert into " + BG_FormInputCaliber + "(cFormCode,cCaliberCode1,cCaliberCode2,cCaliberCode3,bInput)");
                sbSQL.Append(" values(").Append("@cFormCode");
                sbSQL.Append(",").Append("@cCaliberCode1" + count.ToString());
                sbSQL.Append(",").Append("@cCaliberCode2" + count.ToString());
                sbSQL.Append(",").Append("@cCaliberCode3" + count.ToString());
                // Each row's codes go into numbered parameters, for example @cCaliberCode11,
                // @cCaliberCode21 and @cCaliberCode31 for the first row. Columns are read by
                // position: column 0 always fills cCaliberCode1.
                sbSQL.Append(",1)");

                prm = cmd.Parameters.Add("@cCaliberCode1" + count.ToString(), SqlDbType.NVarChar, 90);
                prm.Value = row[0].ToString();
                prm = cmd.Parameters.Add("@cCaliberCode2" + count.ToString(), SqlDbType.NVarChar, 90);
                // Tables with fewer than three columns store '' in the missing slots instead of
                // NULL.
                if(dtCaliberCombinations.Columns.Count > 1)
                    prm.Value = row[1].ToString();
                else
                    prm.Value = "";
                prm = cmd.Parameters.Add("@cCaliberCode3" + count.ToString(), SqlDbType.NVarChar, 90);
                if (dtCaliberCombinations.Columns.Count > 2)
                    prm.Value = row[2].ToString();
                else
                    prm.Value = "";

                // Once the batch text reaches 5000 characters it is executed and a new batch
                // starts. This keeps each command and its parameter list bounded; the last partial
                // batch runs after the loop.
                if (sbSQL.Length >= 5000)
                {
                    cmd.CommandText = sbSQL.ToString();
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();

                    prm = cmd.Parameters.Add("@cFormCode", SqlDbType.NVarChar, 10);
                    prm.Value = formContent.BgForm.Code;
                    // Numbering restarts for the new batch. The parameters were cleared, so names
                    // such as @cCaliberCode11 can be reused.
                    count = 0;

                    sbSQL = new StringBuilder();
                }
            }
            cmd.CommandText = sbSQL.ToString();
            if (sbSQL.Length > 0)
                cmd.ExecuteNonQuery();

            cmd.Parameters.Clear();

            // The test is IsSort or HasSortArchive; only then can codes of different levels share
            // a slot.
            bool isExsitSort = false;
            foreach (ArchiveContent content in formContent.CaliberContents)
            {
                if (content.Archive.IsSort || (!content.Archive.IsSort && content.Archive.HasSortArchive))
                {
                    isExsitSort = true;
                    break;
                }
            }
            if (isExsitSort)
            {
                Archive aArchive = null;

                AddTextParameter(cmd, "@cFormCode", formContent.BgForm.Code);
                // For each row A, counts rows B of the same form that match A in every used slot.
                // If more than one matches (A itself plus at least one other), A gets bInput 0.
                // For example, with slot 1 sorted, rows "01" and "0101" give "01" two matches, so
                // it becomes 0, while "0101" only matches itself and stays 1.
                cmd.CommandText = " update " + BG_FormInputCaliber
                                + " set bInput=0 where cRowId in "
                                + "(select A.cRowId  from " + BG_FormInputCaliber
                                + " A where A.cFormCode=@cFormCode"
                                + " and 1< ( select count(*) from " + BG_FormInputCaliber
                                + " B where B.cFormCode=@cFormCode"
                                + " ";
                // With IsMakingDutyOrganSame, CaliberContents index 0 belongs to cCaliberCode2,
                // hence i + 2; otherwise index 0 is cCaliberCode1. This is the same offset
                // GetFormContent uses when it skips the first key.
                if (formContent.BgForm.IsMakingDutyOrganSame)
                {
                    for (int i = 0; i < formContent.CaliberContents.Count; i++)
                    {
                        count = i + 2;
                        aArchive = formContent.CaliberContents[i].Archive;
                        if (aArchive.IsSort || (!aArchive.IsSort && aArchive.HasSortArchive))
                        {
                            // In sort slots, B matches when its code starts with A's code, so
                            // descendants count. Other slots need equal codes.
                            cmd.CommandText = cmd.CommandText + " and B.cCaliberCode" + count.ToString() + " like A.cCaliberCode" + count.ToString() + "+'%' ";
                        }
                        else
                        {
                            cmd.CommandText = cmd.CommandText + " and B.cCaliberCode" + count.ToString() + " = A.cCaliberCode" + count.ToString() + "";
                        }
                    }
                    cmd.CommandText = cmd.CommandText + "))";
                }
                else
                {
                    for (int i = 0; i < formContent.CaliberContents.Count; i++)
                    {
                        count = i + 1;
                        aArchive = formContent.CaliberContents[i].Archive;
                        if (aArchive.IsSort || (!aArchive.IsSort && aArchive.HasSortArchive))
                        {
                            cmd.CommandText = cmd.CommandText + " and B.cCaliberCode" + count.ToString() + " like A.cCaliberCode" + count.ToString() + "+'%' ";
                        }
                        else
                        {
                            cmd.CommandText = cmd.CommandText + " and B.cCaliberCode" + count.ToString() + " = A.cCaliberCode" + count.ToString() + "";
                        }
                    }
                    cmd.CommandText = cmd.CommandText + "))";
                }
                // The two closing parentheses end the count subquery and the IN list.
                cmd.ExecuteNonQuery();
            }            
        }
        /// <summary>
        /// Returns every stored combination of the form with its bInput flag, filled through an
        /// adapter into the typed table.
        /// </summary>
        public InputCaliberCombinationTable GetInputCaliberCombinationTable(string formCode)
        {
            try
            {
                InputCaliberCombinationTable table = new InputCaliberCombinationTable();
                this.Transaction.Open();
                SqlCommand cmd = this.Transaction.NewCommand();
                string strSql = "select cFormCode,cCaliberCode1,cCaliberCode2,cCaliberCode3,bInput from " + BG_FormInputCaliber
                    + " where cFormCode=@cFormCode";
                cmd.CommandText = strSql;
                AddTextParameter(cmd, "@cFormCode", formCode);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(table);
                return table;}
            finally { this.Transaction.Close(); }
        }
        /// <summary>
        /// Requires an open SQL transaction. Unlike InsertInputFormCaliberCombinations, an empty
        /// table returns before the delete, so the stored rows stay. Otherwise every row is
        /// re-inserted with its own bInput value.
        /// </summary>
        public void SaveInputCaliberCombinationTable(string formCode, InputCaliberCombinationTable table)
        {
            // This early return also comes before the transaction check, so an empty table never
            // throws.
            if (table.Rows.Count == 0)
                return;
            if (!this.Transaction.IsSqlTransactionExist)
            {
                throw new AppException("SaveInputCaliberCombinationTable Needs SqlTransaction!", 0);}
            SqlCommand cmd = this.Transaction.NewCommand();
            cmd.CommandText = "delete from " + BG_FormInputCaliber + " where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cFormCode", formCode);
            cmd.ExecuteNonQuery();
            foreach (DataRow currow in table.Rows)
            {
                // The command text and parameters are rebuilt for every row, so each row runs as a
                // separate INSERT with @cCaliberCode1 to @cCaliberCode3.
                cmd.CommandText = "insert into " + BG_FormInputCaliber + "(cFormCode,cCaliberCode1,cCaliberCode2,cCaliberCode3,bInput) values(";
                cmd.CommandText += "@cFormCode,";
                cmd.Parameters.Clear();
                SqlParameter prm = cmd.Parameters.Add("@cFormCode", SqlDbType.NVarChar, 10);
                prm.Value = formCode;
                for (int i = 1; i <= 3; i++)
                {
                    string prmName = "@cCaliberCode" + i.ToString();
                    cmd.CommandText = cmd.CommandText + prmName + ",";
                    prm = cmd.Parameters.Add(prmName, SqlDbType.NVarChar);
                    prm.Value = currow["cCaliberCode" + i.ToString()].ToString();}
                // The text of the bInput value is written into the SQL text, not passed as a
                // parameter.
                cmd.CommandText = cmd.CommandText + currow["bInput"].ToString() + ")";
                cmd.ExecuteNonQuery();}
        }
        /// <summary>
        /// Requires an open SQL transaction. It removes the child content, coordinate constitutes,
        /// input caliber combinations, hypotheses and formulas, and deletes the header row last,
        /// after the rows tied to the form. Target columns and the analysis condition are removed
        /// by their own methods, DeleteAnalysisTargetColumn and DeleteAnalysisCondition.
        /// </summary>
        public void Delete(string formCode)
        {
            if (!Transaction.IsSqlTransactionExist)
            {
                throw new AppException("FormAccess::Delete must be in SqlTransaction!", 0);
            }
            FormCommandManager formCm = new FormCommandManager(Transaction, this);
            // Removes the same child content that InsertChildContent writes.
            SqlCommand cmd = formCm.GetDelContentCmd(formCode);
            cmd.ExecuteNonQuery();
            // The manager's command is reused for the next three deletes, so its parameters are
            // replaced by the one @cFormCode they share.
            cmd.Parameters.Clear();
            AddTextParameter(cmd, "@cFormCode", formCode);
            cmd.CommandText = "delete from " + BG_FormCoordinateConstitute + " where cFormCode=@cFormCode";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "delete from " + BG_FormInputCaliber + " where cFormCode=@cFormCode";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "delete from " + BG_FormHypothesis + " where cFormCode=@cFormCode";
            cmd.ExecuteNonQuery();

            // Formula removal goes through FormformulaAccess on the same transaction, before the
            // header row is deleted.
            FormformulaAccess fa = new FormformulaAccess(this.GetLoginData(), this.Transaction);
            fa.DeleteByFormCode(formCode);

            // The header row is deleted last.
            cmd = formCm.GetDelFormCmd(formCode);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Requires an open SQL transaction; it deletes the rows that SaveAnalysisTargetColumn
        /// writes.
        /// </summary>
        public void DeleteAnalysisTargetColumn(string formCode)
        {
            if (!this.Transaction.IsSqlTransactionExist)
            {
                throw new AppException("DeleteAnalysisTargetColumn must be in SqlTransaction!", 0);
            }
            SqlCommand cmd = this.Transaction.NewCommand();
            cmd.CommandText = "delete from BG_FormTargetColumn where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cFormCode", formCode);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Requires an open SQL transaction; it deletes the row that SaveAnalysisCondition writes.
        /// </summary>
        public void DeleteAnalysisCondition(string formCode)
        {
            if (!Transaction.IsSqlTransactionExist)
            {
                throw new AppException("DeleteAnalysisCondition must be in SqlTransaction!", 0);
            }
            SqlCommand cmd = this.Transaction.NewCommand();
            cmd.CommandText = "delete from BG_FormAnalysisCondition where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cFormCode", formCode);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Reports whether any form uses the archive key in one of its three caliber slots. On
        /// true, ShareString names the archive (cName is used only in that message) and lists the
        /// form codes. On false, ShareString is left as it was.
        /// </summary>
        public bool IsArchiveUsed(string cKey, string cName)
        {
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText
                            = " select cFormCode from " + BG_Form +
                            " where cCaliberKey1=@cKey or cCaliberKey2=@cKey or cCaliberKey3=@cKey";
                AddTextParameter(cmd, "@cKey", cKey);
                SqlDataReader dr = cmd.ExecuteReader();
                ArrayList frmCodes = new ArrayList();
                while (dr.Read())
                {
                    frmCodes.Add(dr["cFormCode"].ToString());}
                dr.Close();
                // The codes are joined with commas; the comma after the last code is removed
                // below.
                if (frmCodes.Count > 0)
                {
                    ShareString = "档案(" + cName + ")已经被预算表(";
                    foreach (string frmCode in frmCodes)
                    {
                        ShareString += frmCode + ",";}
                    // Removes the trailing comma. For example, forms F1 and F2 give "F1,F2".
                    ShareString = ShareString.Remove(ShareString.Length - 1, 1);
                    ShareString += ")使用！";
                    return true;}
                else
                {
                    return false;}
            }
            finally { Transaction.Close(); };
        }
        /// <summary>
        /// Returns whatever the last usage check stored, so it is meaningful only right after
        /// IsArchiveUsed or IsArchiveItemsUsed has returned true.
        /// </summary>
        public string GetErrorMessage()
        {
            return ShareString;
        }
        /// <summary>
        /// Reports whether any form stores one of the given codes for this archive key, and builds
        /// one message line per form listing the codes it uses. An empty code list throws
        /// AppException before the transaction is opened.
        /// </summary>
        public bool IsArchiveItemsUsed(string cKey, ArrayList itemCodes)
        {
            if (itemCodes.Count == 0)
            {
                throw new AppException("IsArchiveItemsUsed Needs itemCodes.Count > 0", 0);}
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText
                            = "select cFormCode,cCaliberCode from " + BG_FormCaliber +
                            " where cCaliberKey=@cCaliberKey and (";
                AddTextParameter(cmd, "@cCaliberKey", cKey);
                int i = 0;

                foreach (string cCode in itemCodes)
                {
                    i++;
                    // Each code gets a numbered NVarChar(90) parameter joined by "or". Two codes
                    // give "(cCaliberCode=@cCaliberCode1 or cCaliberCode=@cCaliberCode2".
                    cmd.CommandText += " cCaliberCode=@cCaliberCode" + i.ToString() + " or";
                    SqlParameter param = cmd.Parameters.Add("@cCaliberCode" + i.ToString(), SqlDbType.NVarChar, 90);
                    param.Value = cCode;
                }
                // Removes the trailing "or", leaving a space before the closing parenthesis.
                cmd.CommandText = cmd.CommandText.Remove(cmd.CommandText.Length - 2, 2);
                cmd.CommandText += ")";
                DataTable dt = new DataTable();
                SqlDataAdapter dp = new SqlDataAdapter(cmd);
                dp.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    // The archive is read once, for its name in the message, and only when a match
                    // was found.
                    Archive aArchive = new CustomArchiveAccess(GetLoginData(), Transaction).GetArchive(cKey);
                    Hashtable htRes = new Hashtable();
                    foreach (DataRow dtRow in dt.Rows)
                    {
                        string cCaliberCode = dtRow["cCaliberCode"].ToString();
                        string cFormCode = dtRow["cFormCode"].ToString();
                        ArrayList usedCaliberCodes = null;
                        // Groups the matched codes by form code, so each form gets one message
                        // line.
                        if (!htRes.ContainsKey(cFormCode))
                        {
                            usedCaliberCodes = new ArrayList();
                            htRes.Add(cFormCode, usedCaliberCodes);}
                        else
                        {
                            usedCaliberCodes = (ArrayList)htRes[cFormCode];
                        }
                        usedCaliberCodes.Add(cCaliberCode);
                    }
                    ShareString = "";
                    foreach (string cFormCode in htRes.Keys)
                    {
                        ArrayList usedCaliberCodes = (ArrayList)htRes[cFormCode];
                        ArrayList codes = new ArrayList();
                        foreach (string code in usedCaliberCodes)
                        {
                            // Composite codes, which contain a separator, are shown through
                            // ArchiveItemParse.GetCode; plain codes are shown as they are.
                            if (ArchiveItemParse.HasCodeSeparatorChar(code) == true)
                            {
                                codes.Add(ArchiveItemParse.GetCode(code));
                            }
                            else
                            {
                                codes.Add(code);
                            }
                        }
                        // Hashtable key order is not defined, so the order of the form lines in
                        // the message may vary.
                        ShareString = ShareString + aArchive.Name + "(" + SerializationFunction.ArrayListToString(codes) + ")被预算表(" + cFormCode + ")使用！\n";
                    }
                    return true;
                }
                else
                {
                    return false;}
            }
            catch (Exception e)
            {
                throw e;
            }
            finally { Transaction.Close(); }
        }
        public ArrayList GetUsedArchiveColumns(string cArcKey)
        {
            return new ArrayList();
        }
        /// <summary>
        /// Requires an open SQL transaction. The flag is written as the literal 0 or 1.
        /// GetStyleData then regenerates the option text while the flag is 1.
        /// </summary>
        public void SetStyleDirty(string formCode, bool bDirty)
        {
            if (!Transaction.IsSqlTransactionExist)
            {
                throw new AppException("SetStyleDirty must be invoked in SqlTransaction!");}
            SqlCommand cmd = Transaction.NewCommand();
            string strBDirty = "0";
            if (bDirty == true)
            {
                strBDirty = "1";}
            cmd.CommandText = "update " + BG_Form + " set bStyleDirty=" + strBDirty + " where cFormCode=@cFormCode";
            AddTextParameter(cmd, "@cFormCode", formCode);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Reads only the dirty flag; a missing form throws "Form.Deleted" as GetForm does.
        /// </summary>
        public bool IsStyleDirty(string formCode)
        {
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = " select bStyleDirty from " + BG_Form + " where cFormCode=@cFormCode";
                AddTextParameter(cmd, "@cFormCode", formCode);
                SqlDataReader dr = cmd.ExecuteReader();               
                if (dr.Read())
                {
                    bool bDirty = (bool)dr["bStyleDirty"];
                    dr.Close();
                    return bDirty;
                }
                else
                {
                    dr.Close();
                    throw new AppException("Form.Deleted",formCode);
                }
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Returns the form's item/targets that belong to an input group of the same form. Only
        /// code, group, target and display name are filled, not the period type and input flag that
        /// GetFormContent sets.
        /// </summary>
        public ItemTargetCollection GetInputItemTargets(string formCode)
        {
            Transaction.Open();
            try {
            SqlCommand cmd = Transaction.NewCommand();
            // An item/target is selected when its item code joined by '#' to the last three
            // characters of its target code equals an input group's item code joined by '#' to its
            // group code. This is the same three-character group rule used in GetFormContent.
            cmd.CommandText = "select * from " + BG_FormItemTarget + " where cFormCode = @cFormCode and cItemCode+'#'+right(cTargetCode,3)   in (select cItemCode+'#'+cTargetGroup from " + BG_FormItemTargetGroup + " where cFormCode=@cFormCode and bInput=1)";
            AddTextParameter(cmd, "@cFormCode", formCode);
            ItemTargetCollection aItemTargetCollection = new ItemTargetCollection();

            SqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                ItemTarget tItemTarget = new ItemTarget();
                tItemTarget.ItemCode = dr["cItemCode"].ToString(); ;
                tItemTarget.ItemGroup = dr["cItemGroup"].ToString();
                tItemTarget.TargetCode = dr["cTargetCode"].ToString();
                tItemTarget.TargetShowName = dr["cTargetShowName"].ToString();;
                aItemTargetCollection.Add(tItemTarget);
            }
             dr.Close();
                return aItemTargetCollection;

            }
            catch (Exception e)
            {
                throw e;
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Returns the distinct item codes that have at least one input group on this form.
        /// </summary>
        public ArrayList GetInputItemByFormCode(string formCode)
        {
            ArrayList aArrayList = new ArrayList();
            Transaction.Open();
            try
            {
            SqlCommand cmd = Transaction.NewCommand();
            cmd.CommandText = "select distinct cItemCode from " + BG_FormItemTargetGroup + " where cFormCode = @cFormCode and bInput = 1";
            AddTextParameter(cmd, "@cFormCode", formCode);
            SqlDataReader dr = cmd.ExecuteReader();
            
            while (dr.Read())
            {
              aArrayList.Add( dr["cItemCode"].ToString());


            }
                dr.Close();
                return aArrayList;
            }
            catch(Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }


        }
        /// <summary>
        /// Lists each distinct item code used by any form's groups, input or not; each Item carries
        /// only its code.
        /// </summary>
        public ItemCollection GetUsedItems()
        {
            try
            {
                ItemCollection itemCol = new ItemCollection();
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select distinct cItemCode from " + BG_FormItemTargetGroup;
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    Item item = new Item();
                    item.ItemCode = dr["cItemCode"].ToString();
                    itemCol.Add(item);
                }
                dr.Close();
                return itemCol;
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Returns the subset of the given item codes that is an input point on some form, each
        /// code once. An empty list returns at once without touching the database.
        /// </summary>
        public ArrayList GetInputItems(ArrayList itemCodes)
        {
            ArrayList items = new ArrayList();
            if (itemCodes.Count == 0)
            {
                return items;}
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select distinct cItemCode from " + BG_FormItemTargetGroup + " where bInput=1 " +
                    " and cItemCode in (";
                int itemIndex = 0;
                foreach (string itemCode in itemCodes)
                {
                    itemIndex++;
                    cmd.CommandText = cmd.CommandText + "@cItemCode" + itemIndex.ToString() + ",";
                    AddTextParameter(cmd, "@cItemCode" + itemIndex.ToString(), itemCode);}
                // Removes the trailing comma. Two codes give "cItemCode in
                // (@cItemCode1,@cItemCode2)".
                cmd.CommandText = cmd.CommandText.Remove(cmd.CommandText.Length - 1, 1);
                cmd.CommandText += ")";
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    items.Add(dr["cItemCode"].ToString());}
                dr.Close();
                return items;
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Returns every form whose groups contain the item. Form codes are collected first and the
        /// reader is closed, because each GetForm call runs its own query on the connection.
        /// </summary>
        public FormCollection GetItemRef(string itemCode)
        {
            try
            {
                ArrayList FormCodes = new ArrayList();
                FormCollection Forms = new FormCollection();
                Transaction.Open();
                SqlCommand FormCodeCmd = Transaction.NewCommand();
                FormCodeCmd.CommandText = "select distinct cFormCode from " + BG_FormItemTargetGroup + " where cItemCode = @cItemCode";
                AddTextParameter(FormCodeCmd, "@cItemCode", itemCode);
                SqlDataReader dr = FormCodeCmd.ExecuteReader();
                while (dr.Read())
                {
                    FormCodes.Add(dr["cFormCode"].ToString());}
                dr.Close();
                // GetForm throws "Form.Deleted" if a listed form has gone, which ends the whole
                // call.
                if (FormCodes.Count > 0)
                {
                    for (int i = 0; i < FormCodes.Count; i++)
                    {
                        Forms.Add(GetForm((string)FormCodes[i]));}
                }
                return Forms;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        /// <summary>
        /// Reference lookup for forms; cKey is not used. Forms with iFormType 5 are excluded, and
        /// the result holds Form objects with only code, name and genre, ordered by code.
        /// </summary>
        public ArrayList GetMatchedItems(string cKey, QueryCondition condition)
        {
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                string strSql = "select cFormCode,cFormName,cGenreCode from " + BG_Form + " ";
                // A null match text lists all forms. Any other text matches codes or names that
                // contain it, and wildcard characters in the text still act as LIKE wildcards.
                if (condition.MatchCodeOrName != null)
                {
                    strSql += "where (iFormType<>5)  and (cFormCode like '%'+@text+'%' or cFormName like '%'+@text+'%')";
                    SqlParameter param = cmd.Parameters.Add("@text", SqlDbType.NVarChar);
                    param.Value = condition.MatchCodeOrName;
                }
                else
                {
                    strSql += "where (iFormType<>5)";}
                strSql += " order by cFormCode";
                cmd.CommandText = strSql;
                SqlDataReader dr = cmd.ExecuteReader();
                ArrayList itemCol = new ArrayList();
                while (dr.Read())
                {
                    Form frm = new Form();
                    frm.Code = dr["cFormCode"].ToString();
                    frm.Name = dr["cFormName"].ToString();
                    frm.GenreCode = dr["cGenreCode"].ToString();
                    itemCol.Add(frm);
                }
                dr.Close();
                return itemCol;
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Resolves text that may be a form code or a form name. The first matching row wins, and
        /// null is returned when nothing matches. cKey is not used.
        /// </summary>
        public CodeName GetCodeName(string cKey, string text)
        {
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select cFormCode,cFormName from " + BG_Form +
                    "  where cFormCode=@text or cFormName=@text";

                SqlParameter param = cmd.Parameters.Add("@text", SqlDbType.NVarChar);
                param.Value = text;
                SqlDataReader dr = cmd.ExecuteReader();
                CodeName cnm = null;
                if (dr.Read())
                {
                    cnm = new CodeName();
                    cnm.Code = dr["cFormCode"].ToString();
                    cnm.Name = dr["cFormName"].ToString();
                }
                dr.Close();
                return cnm;
            }
            finally { Transaction.Close(); }
        }
        /// <summary>
        /// Lists the localized names of the target groups the item uses on this form, keeping only
        /// groups whose input form for the item is this form. Errors are not thrown: the message
        /// comes back as a string starting with "Err:", so callers must check for that prefix.
        /// </summary>
        public string GetTargetGroupRef(string itemCode, string formCode)
        {
            try
            {
                ArrayList TargetGroupNames = new ArrayList();
                ArrayList TargetGroupCodes = new ArrayList();
                Transaction.Open();
                SqlCommand TargetGroupCmd = Transaction.NewCommand();
                // Group names are joined through the locale returned by dbo.UDF_GetLocaleID, so
                // groups without a resource row for that locale are left out.
                TargetGroupCmd.CommandText = "select distinct BG_FormItemTargetGroup.cTargetGroup,BG_TargetGroup_Res.cGroupName\nfrom dbo.BG_FormItemTargetGroup,dbo.BG_TargetGroup_Res\nwhere cItemCode = @cItemCode and cFormCode=@cFormCode" +
                    " and dbo.BG_FormItemTargetGroup.cTargetGroup = dbo.BG_TargetGroup_Res.cGroupCode AND dbo.BG_TargetGroup_Res.cLangID = dbo.UDF_GetLocaleID()";
                AddTextParameter(TargetGroupCmd, "@cItemCode", itemCode);
                AddTextParameter(TargetGroupCmd, "@cFormCode", formCode);

                SqlDataReader dr = TargetGroupCmd.ExecuteReader();
                while (dr.Read())
                {
                    TargetGroupNames.Add(dr["cGroupName"].ToString());
                    TargetGroupCodes.Add(dr["cTargetGroup"].ToString());
                }
                dr.Close();

                // The two lists are filled in parallel, so the same index refers to the same group
                // in both.
                if (TargetGroupNames.Count > 0)
                {
                    XmlDocument aXmlDocument = new XmlDocument();
                    aXmlDocument.LoadXml("<TargetGroups></TargetGroups>");       //创建准备返回的xml
                    XmlElement rootnode = aXmlDocument.DocumentElement;
            
                    for (int i = 0; i < TargetGroupCodes.Count; i++)
                    {
                        // GetInputFormCode opens and closes the transaction inside this scope. The
                        // reader was closed above, so the extra query can run on the same
                        // connection.
                        if (GetInputFormCode(itemCode, TargetGroupCodes[i].ToString()) == formCode)
                        {
                            XmlNode targetGroupNode = aXmlDocument.CreateElement("TargetGroup");
                            targetGroupNode.InnerText = TargetGroupNames[i].ToString();                  //增加相应子结点


                            rootnode.AppendChild(targetGroupNode);
                      
                            targetGroupNode = null;
                        }
                    }
                    return aXmlDocument.InnerXml;
                }
                return "<TargetGroups></TargetGroups>";                                                         //如果不存在，就返回空
            }
            catch (Exception err)
            {
                // The finally block still closes the transaction after the error text is built.
                return "Err:" + err.Message;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        /// <summary>
        /// Same query and filtering as GetTargetGroupRef, but each TargetGroup element holds the
        /// group code instead of the localized name.
        /// </summary>
        public string GetTargetGroupCodeRef(string itemCode, string formCode)
        {
            try
            {
                ArrayList TargetGroupNames = new ArrayList();
                ArrayList TargetGroupCodes = new ArrayList();
                Transaction.Open();
                SqlCommand TargetGroupCmd = Transaction.NewCommand();
                TargetGroupCmd.CommandText = "select distinct BG_FormItemTargetGroup.cTargetGroup,BG_TargetGroup_Res.cGroupName\nfrom dbo.BG_FormItemTargetGroup,dbo.BG_TargetGroup_Res\nwhere cItemCode = @cItemCode and cFormCode=@cFormCode" +
                    " and dbo.BG_FormItemTargetGroup.cTargetGroup = dbo.BG_TargetGroup_Res.cGroupCode AND dbo.BG_TargetGroup_Res.cLangID = dbo.UDF_GetLocaleID()";
                AddTextParameter(TargetGroupCmd, "@cItemCode", itemCode);
                AddTextParameter(TargetGroupCmd, "@cFormCode", formCode);

                SqlDataReader dr = TargetGroupCmd.ExecuteReader();
                while (dr.Read())
                {
                    TargetGroupNames.Add(dr["cGroupName"].ToString());
                    TargetGroupCodes.Add(dr["cTargetGroup"].ToString());
                }
                dr.Close();

                if (TargetGroupCodes.Count > 0)
                {
                    XmlDocument aXmlDocument = new XmlDocument();
                    aXmlDocument.LoadXml("<TargetGroups></TargetGroups>");       //创建准备返回的xml
                    XmlElement rootnode = aXmlDocument.DocumentElement;

                    for (int i = 0; i < TargetGroupCodes.Count; i++)
                    {
                        if (GetInputFormCode(itemCode, TargetGroupCodes[i].ToString()) == formCode)
                        {
                            XmlNode targetGroupNode = aXmlDocument.CreateElement("TargetGroup");
                            targetGroupNode.InnerText = TargetGroupCodes[i].ToString();                  //增加相应子结点


                            rootnode.AppendChild(targetGroupNode);

                            targetGroupNode = null;
                        }
                    }
                    return aXmlDocument.InnerXml;
                }
                return "<TargetGroups></TargetGroups>";                                                         //如果不存在，就返回空
            }
            catch (Exception err)
            {
                return "Err:" + err.Message;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
        /// <summary>
        /// 检查动态行卷积入库数据，保证“上下级同时存在的情况,包括上级登录的时候本级录数，和本级登录的时候上级录数的情况”
        /// </summary>
        /// <param name="data"></param>
        public void CheckUpData(BudgetData data)
        {
            // Only Tables[0] is checked for rows, while the loop reads BG_FormBGDatas, so data
            // must be a BudgetDataAntetype whose rows are in that table.
            if (data.Tables[0].Rows.Count == 0)
                return;
            Hashtable htDs = new Hashtable();


            // With codes of one hierarchy sharing a prefix, descending order puts "0101" before
            // "01". A descendant row is therefore expanded first, and its ancestors are already
            // recorded as false when the ancestor's own row is reached.
            DataRow[] drs = ((BudgetDataAntetype)data).BG_FormBGDatas.Select(
                    "1=1", "cItemCode,cTargetCode,cCaliberCode1 desc,cCaliberCode2 desc,cCaliberCode3 desc");//先按照级次编码降序排序，

            foreach (DataRow dr in drs)
            {
                string key1 = dr["cCaliberKey1"].ToString();
                string key2 = dr["cCaliberKey2"].ToString();
                string key3 = dr["cCaliberKey3"].ToString();
                string code1 = dr["cCaliberCode1"].ToString();
                string code2 = dr["cCaliberCode2"].ToString();
                string code3 = dr["cCaliberCode3"].ToString();
                // The same chain expansion as SetInput, through the shared caches.
                ArrayList code1List = GetCodeList(key1, code1);
                ArrayList code2List = GetCodeList(key2, code2);
                ArrayList code3List = GetCodeList(key3, code3);
                bool flag = false;

                // Combinations are recorded exactly as in SetInput: the row's own combination is
                // true, and every ancestor combination is false unless an earlier row recorded it
                // first.
                if (code1List != null)
                {
                    if (code2List == null)
                    {
                        for (int i = 0; i < code1List.Count; i++)
                        {
                            flag = false;
                            if (i == code1List.Count - 1)
                                flag = true;
                            string key123 = GetKey(dr["cItemCode"].ToString(), dr["cTargetCode"].ToString(), code1List[i].ToString(), "", "");
                            if (!htDs.Contains(key123))
                                htDs.Add(key123, flag);
                        }
                    }
                    else if (code3List == null)
                    {
                        for (int i = 0; i < code1List.Count; i++)
                        {
                            for (int j = 0; j < code2List.Count; j++)
                            {
                                flag = false;
                                if (i == code1List.Count - 1 && j == code2List.Count - 1)
                                    flag = true;
                                string key123 = GetKey(dr["cItemCode"].ToString(), dr["cTargetCode"].ToString(), code1List[i].ToString(), code2List[j].ToString(), "");
                                if (!htDs.Contains(key123))
                                    htDs.Add(key123, flag);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < code1List.Count; i++)
                        {
                            for (int j = 0; j < code2List.Count; j++)
                            {
                                for (int k = 0; k < code3List.Count; k++)
                                {
                                    flag = false;
                                    if (i == code1List.Count - 1 && j == code2List.Count - 1 && k == code3List.Count - 1)
                                        flag = true;
                                    string key123 = GetKey(dr["cItemCode"].ToString(), dr["cTargetCode"].ToString(), code1List[i].ToString(), code2List[j].ToString(), code3List[k].ToString());
                                    if (!htDs.Contains(key123))
                                        htDs.Add(key123, flag);
                                }
                            }
                        }
                    }
                }

                // The row's own key was recorded as false only if an earlier row, a descendant
                // under the descending sort, listed it as an ancestor.
                string key123all = GetKey(dr["cItemCode"].ToString(), dr["cTargetCode"].ToString(), dr["cCaliberCode1"].ToString(), dr["cCaliberCode2"].ToString(), dr["cCaliberCode3"].ToString());
                // The first such ancestor row stops the check with AppException code 9999; nothing
                // in the data is changed.
                if (DataTypeConvert.ConvertToBoolean(htDs[key123all]) == false)
                {
                    throw new AppException("汇总后的数据不合法：本级机构扩展的下级机构的动态可变行表的口径值出现上下级同时存在的情况，请将上级口径的数据录入到新增行的下级口径中。", 9999);
                }
            }
        }

        /// <summary>
        /// Gathers constitutes for an item and its child items under one target. For each item with
        /// an input form in the target group, it picks a reader by form kind, merges the results by
        /// HashKey (the first one wins), and then reduces them to the caliber keys shared by all
        /// input forms and the largest period type.
        /// </summary>
        public FormConstituteCollection GetFormConstituteByItem(string itemCode, string targetCode, string organCode, string versionCode)
        {
            try
            {
                Transaction.Open();
                ItemAccess da = new ItemAccess(GetLoginData(), Transaction);
                ItemCollection itemList = new ItemCollection();
                // An item with children is replaced by its child items from ItemAccess; an item
                // without children is used alone.
                if (da.IsHasChild(itemCode) == true)
                    itemList = da.GetChildItem(itemCode);
                else
                    itemList.Add(da.GetItem(itemCode));
                FormCommandManager formComMag = new FormCommandManager(this.Transaction, this);
                string targetGroup = BudgetTarget.GetTargetGroupCode(targetCode);
                FormConstituteCollection returnConsts = new FormConstituteCollection();
                foreach (Item item in itemList)
                {
                    string inputFormCode = GetInputFormCode(item.ItemCode, targetGroup);
                    if (inputFormCode == "")
                        continue;
                    Form form = GetForm(inputFormCode);
                    // Forms without an "Organ" caliber key are read without an organ filter.
                    if (form.CaliberKeys.Contains("Organ") == false)
                    {
                        organCode = string.Empty;
                    }
                    FormConstituteCollection formConstitutes = new FormConstituteCollection();
                    if (form.IsListForm == true)
                    {
                        MakingListAccess aMakingListAccess = new MakingListAccess(GetLoginData(), Transaction);
                        formConstitutes = aMakingListAccess.getListFormConstitue(inputFormCode, versionCode, organCode);
                    }
                    else
                    {
                        // MakingServiceAccess is disposed by the using block as soon as the flag
                        // has been read.
                        bool isAllDynamicRowForm = false;
                        using (MakingServiceAccess dFA = new MakingServiceAccess(this.GetLoginData(), Transaction))
                        {
                            isAllDynamicRowForm = dFA.IsAllDynamicRowForm(inputFormCode);
                        }
                        if (isAllDynamicRowForm == true)
                        {
                            DynamicConstitueAccess dAccess = new DynamicConstitueAccess(GetLoginData(), Transaction);
                            // A derived class that maps BG_Form to "BG_GroupForm" reads the group
                            // variant of the dynamic constitutes.
                            if (this.BG_Form == "BG_GroupForm")
                                formConstitutes = dAccess.GetAllDynamicGroupFormConstitue(inputFormCode, versionCode, organCode);
                            else
                                formConstitutes = dAccess.GetAllDynamicFormConstitue(inputFormCode, versionCode, organCode);
                        }
                        else
                        {
                            // Same grouping as the dynamic branch of GetCoordinateConstitute, with
                            // one extra filter on the item code.
                            if (form.IsDynamic == true)
                            {
                                BudgetDataCell data = GetCoordinateConstitute(versionCode, inputFormCode, organCode, true);
                                foreach (DataRow r in data.Tables[0].Rows)
                                {
                                    FormCoordinateConstitute constitute = new FormCoordinateConstitute();
                                    constitute.ItemCode = r["cItemCode"].ToString();
                                    // IndexOf not 0 means the row's item code does not start with
                                    // the requested code, so only the item itself and codes
                                    // extending it are kept.
                                    if (constitute.ItemCode.IndexOf(itemCode) != 0)//不包含
                                        continue;
                                    constitute.TargetCode = r["cTargetCode"].ToString();
                                    constitute.TargetColumnCode = r["cColumnCode"].ToString();
                                    constitute.PeriodType = ToPeriodType((short)r["iPeriodType"]);
                                    for (int i = 1; i <= 3; i++)
                                    {
                                        string caliberKey = r["cCaliberKey" + i.ToString()].ToString();
                                        if (caliberKey != "")
                                        {
                                            string caliberCode = r["cCaliberCode" + i.ToString()].ToString();
                                            constitute.Calibers.Add(new FormCaliber(caliberKey, caliberCode));
                                        }
                                    }
                                    // Rows with the same HashKey are merged as in
                                    // GetCoordinateConstitute: the first creates the coordinate
                                    // collection and later ones only add their period coordinate.
                                    if (!formConstitutes.Contain(constitute.HashKey))
                                    {
                                        constitute.PeriodCoordinates = new CoordinateCollection(constitute.PeriodCount);
                                        formConstitutes.Add(constitute);
                                    }
                                    else
                                    {
                                        constitute = (FormCoordinateConstitute)formConstitutes[constitute.HashKey];
                                    }
                                    short period = (short)r["iPeriod"];
                                    int colPos = (int)r["iColPos"];
                                    int rowPos = (int)r["iRowPos"];
                                    constitute.PeriodCoordinates[period] = new Coordinate(colPos, rowPos);
                                }
                            }
                            else
                            {
                                SqlCommand cmd = formComMag.GetSelectFormConstituteCmd(form, item.ItemCode, targetCode, organCode);
                                SqlDataReader dr = cmd.ExecuteReader();
                                FormDataBinder dataReader = new FormDataBinder(dr);
                                while (dr.Read())
                                {
                                    formConstitutes.Add(dataReader.BindFormConstitute(form));
                                }
                                dr.Close();
                            }
                        }
                    }

                    // The first constitute with a given HashKey wins, across all child items.
                    foreach (FormConstitute formConstitute in formConstitutes)
                    {
                        if (!returnConsts.Contain(formConstitute.HashKey))
                            returnConsts.Add(formConstitute);
                    }
                }
                ArrayList sameKeys = GetTheSameCaliberKey(itemCode, targetGroup); ;//存储相同的口径的口径编码
                // Both lookups match item codes starting with itemCode, so they cover the same
                // items as the child loop above.
                int maxPeriodType = GetTheMaxPeriodType(itemCode, targetGroup);
                FormConstituteCollection formConstitutesCollection = DealCalibersAndPeriod(returnConsts, itemCode, sameKeys, maxPeriodType);
                return formConstitutesCollection;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// 获取相同的口径键
        /// </summary>
        /// <param name="itemCode"></param>
        /// <param name="targetGroupCode"></param>
        /// <returns></returns>
        public ArrayList GetTheSameCaliberKey(string itemCode, string targetGroupCode)
        {
            // Returns the caliber keys common to every distinct key triple on input rows for items
            // starting with itemCode in the target group. For example, rows (Organ, Dept, "") and
            // (Organ, "", "") give [Organ].
            ArrayList sameKeys = new ArrayList();
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select distinct cCaliberKey1 as CaliberKey1,cCaliberKey2 as CaliberKey2,";
                cmd.CommandText += "cCaliberKey3 as CaliberKey3 from BG_V_GetSameKeys where cItemCode like ";
                cmd.CommandText += "@cItemCode+'%' and cTargetGroup=@cTargetGroup and bInput=1";
                AddTextParameter(cmd, "@cItemCode", itemCode);
                AddTextParameter(cmd, "@cTargetGroup", targetGroupCode);
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    string curKey1 = dr["CaliberKey1"].ToString();
                    string curKey2 = dr["CaliberKey2"].ToString();
                    string curKey3 = dr["CaliberKey3"].ToString();
                    ArrayList tempKeys = new ArrayList();
                    if (curKey1 != "")
                        tempKeys.Add(curKey1);
                    if (curKey2 != "")
                        tempKeys.Add(curKey2);
                    if (curKey3 != "")
                        tempKeys.Add(curKey3);
                    // Whenever the list is empty, the current row's non-empty keys are taken as
                    // they are, without intersecting.
                    if (sameKeys.Count < 1)
                    {
                        if (curKey1 != "")
                            sameKeys.Add(curKey1);
                        if (curKey2 != "")
                            sameKeys.Add(curKey2);
                        if (curKey3 != "")
                            sameKeys.Add(curKey3);
                        continue;
                    }
                    // Walks backwards so RemoveAt does not skip the element that moves into the
                    // removed index.
                    for (int j = sameKeys.Count - 1; j > -1; j--)
                    {
                        if (!tempKeys.Contains(sameKeys[j]))
                            sameKeys.RemoveAt(j);
                    }
                }
                dr.Close();
                return sameKeys;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// 获取最大的周期类型
        /// </summary>
        /// <param name="itemCode"></param>
        /// <param name="targetGroupCode"></param>
        /// <returns></returns>
        private int GetTheMaxPeriodType(string itemCode, string targetGroupCode)
        {
            try
            {
                Transaction.Open();
                SqlCommand cmd = Transaction.NewCommand();
                // Uses the same view and prefix filter as GetTheSameCaliberKey.
                // DealCalibersAndPeriod turns the number into a PeriodType through ToPeriodType.
                cmd.CommandText = "select max(iPeriodType) as PeriodType from BG_V_GetSameKeys where cItemCode like ";
                cmd.CommandText += "@cItemCode+'%' and cTargetGroup=@cTargetGroup and bInput=1";
                AddTextParameter(cmd, "@cItemCode", itemCode);
                AddTextParameter(cmd, "@cTargetGroup", targetGroupCode);
                SqlDataReader dr = cmd.ExecuteReader();
                // max() gives NULL when the item has no input rows in the group; the default is kept then.
                if (dr.Read() && dr["PeriodType"] != DBNull.Value)
                {
                    int periodType = Convert.ToInt32(dr["PeriodType"]);
                    dr.Close();
                    return periodType;
                }
                dr.Close();
                return 2;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// 处理口径和周期
        /// </summary>
        /// <param name="totalConstitutes"></param>
        /// <param name="itemCode"></param>
        /// <param name="sameKeys"></param>
        /// <param name="maxPeriodType"></param>
        /// <returns></returns>
        private FormConstituteCollection DealCalibersAndPeriod(FormConstituteCollection totalConstitutes, string itemCode, ArrayList sameKeys, int maxPeriodType)
        {
            FormConstituteCollection formConstitutes = new FormConstituteCollection();
            // With no shared keys or no constitutes, every constitute just takes the requested
            // item code and is returned without filtering or a period change.
            if (sameKeys.Count < 1 || totalConstitutes.Count < 1)
            {
                foreach (FormConstitute formConstitute in totalConstitutes)
                {
                    formConstitute.ItemCode = itemCode;
                }
                return totalConstitutes;
            }
            // Every kept constitute gets this one period type, the largest among the matched input
            // rows.
            PeriodType aPeriodType = ToPeriodType(maxPeriodType.ToString());
            CaliberData caliberContents = new CaliberData();
            foreach (FormConstitute formConstitute in totalConstitutes)
            {
                FormCaliberCollection finalCalibers = new FormCaliberCollection();
                // Only calibers whose key is shared by every input form survive. Each surviving
                // key and code is also recorded in caliberContents, one CaliberItem per distinct
                // code.
                foreach (FormCaliber formCaliber in formConstitute.Calibers)
                {
                    if (sameKeys.Contains(formCaliber.CaliberKey))
                    {
                        FormCaliber curCaliber = new FormCaliber(formCaliber.CaliberKey, formCaliber.CaliberCode);
                        finalCalibers.Add(curCaliber);
                        // The two branches differ only in creating the key's entry first; both add
                        // the code only if it is not there yet.
                        if (caliberContents.Contain(formCaliber.CaliberKey))
                        {
                            if (!caliberContents[formCaliber.CaliberKey].Contain(formCaliber.CaliberCode))
                            {
                                CaliberItem caliberItem = new CaliberItem(formCaliber.CaliberCode, "");
                                caliberContents[formCaliber.CaliberKey].Add(caliberItem);
                            }
                        }
                        else
                        {
                            caliberContents.Add(formCaliber.CaliberKey);
                            if (!caliberContents[formCaliber.CaliberKey].Contain(formCaliber.CaliberCode))
                            {
                                CaliberItem caliberItem = new CaliberItem(formCaliber.CaliberCode, "");
                                caliberContents[formCaliber.CaliberKey].Add(caliberItem);
                            }
                        }
                    }
                }
                // A constitute with no shared calibers is dropped.
                if (finalCalibers.Count > 0)
                {
                    formConstitute.Calibers.ClearAll();
                    formConstitute.Calibers.Add(finalCalibers);
                    formConstitute.ItemCode = itemCode;
                    formConstitute.PeriodType = aPeriodType;
                    // The HashKey is taken after the item code and calibers were rewritten, so
                    // constitutes of different child items that now look the same collapse into
                    // the first one.
                    if (!formConstitutes.Contain(formConstitute.HashKey))
                        formConstitutes.Add(formConstitute);
                }
            }
            // DealCaliberContens prunes the recorded codes, and DeleteCalibersByCaliberCodes then
            // drops every constitute that uses a pruned code.
            DealCaliberContens(caliberContents, sameKeys);
            formConstitutes = DeleteCalibersByCaliberCodes(formConstitutes, caliberContents);
            return formConstitutes;
        }
        /// <summary>
        /// 处理口径内容
        /// </summary>
        /// <param name="caliberContents"></param>
        /// <param name="sameKeys"></param>
        private void DealCaliberContens(CaliberData caliberContents, ArrayList sameKeys)
        {
            // "Organ" is always pruned. Other keys are pruned only when their archive is a sort
            // archive or has one; flat archives keep all their codes.
            for (int i = 0; i < sameKeys.Count; i++)
            {
                string key = sameKeys[i].ToString();
                // Each non-organ key reads its archive through a new CustomArchiveAccess on the
                // shared transaction.
                if (key != ("Organ"))
                {
                    CustomArchiveAccess archiveAccess = new CustomArchiveAccess(GetLoginData(), Transaction);
                    Archive archive = archiveAccess.GetArchive(key);
                    if (!archive.IsSort && !archive.HasSortArchive)
                        continue;
                }
                // codeList ends up holding codes of which none starts with another; see
                // DealArrayListByCode.
                ArrayList codeList = new ArrayList();
                CaliberItemCollection caliberItems = caliberContents[key];
                for (int t = 0; t < caliberItems.Count; t++)
                {
                    CaliberItem item = caliberItems[t];
                    string code = item.CaliberCode;
                    DealArrayListByCode(codeList, code);
                }
                // Walks backwards while removing, so removals do not shift unvisited items.
                for (int j = caliberItems.Count - 1; j > -1; j--)
                {
                    CaliberItem item = caliberItems[j];
                    string code = item.CaliberCode;
                    if (!codeList.Contains(code))
                        caliberItems.Remove(code);
                }
            }
        }
        /// <summary>
        /// 处理ArrayList内容,找出最长的父结点
        /// </summary>
        /// <param name="codeList"></param>
        /// <param name="curCode"></param>
        private void DealArrayListByCode(ArrayList codeList, string curCode)
        {
            // Keeps codeList free of codes that start with another code in it, keeping the shorter
            // one. For example, ["0101"] plus "01" becomes ["01"]; ["01"] plus "0102" stays
            // ["01"]; ["01"] plus "02" becomes ["01","02"]. The test is a plain string prefix, not
            // a code-rule grade.
            if (codeList.Contains(curCode))
                return;
            // The first code always goes in.
            if (codeList.Count < 1)
            {
                codeList.Add(curCode);
            }
            else
            {
                // tempHt starts as a copy of the list, and the checks below edit it; the list is
                // then rebuilt from it.
                Hashtable tempHt = new Hashtable();
                for (int i = 0; i < codeList.Count; i++)
                {
                    tempHt.Add(codeList[i], codeList[i]);
                }
                for (int i = 0; i < codeList.Count; i++)
                {
                    // A listed code that starts with curCode is more detailed, so it is dropped
                    // and curCode is kept in its place.
                    if (codeList[i].ToString().IndexOf(curCode) == 0)
                    {
                        tempHt.Remove(codeList[i]);
                        if (!tempHt.Contains(curCode))
                            tempHt.Add(curCode, curCode);
                    }
                    else if (curCode.IndexOf(codeList[i].ToString()) == 0)
                    {
                        // curCode starts with a listed code, so it is more detailed and is left
                        // out. The break stops further checks.
                        if (tempHt.Contains(curCode))
                            tempHt.Remove(curCode);
                        break;
                    }
                    else
                    {
                        if (!tempHt.Contains(curCode))
                            tempHt.Add(curCode, curCode);
                    }
                }
                // Listed codes removed from tempHt are dropped from the list, walking backwards.
                for (int i = codeList.Count - 1; i > -1; i--)
                {
                    if (!tempHt.Contains(codeList[i]))
                        codeList.RemoveAt(i);
                }
                // curCode is appended at the end if it survived and is not listed yet.
                if (tempHt.Contains(curCode) && !codeList.Contains(curCode))
                    codeList.Add(curCode);
            }
        }
        /// <summary>
        /// 删掉不存在的口径编码
        /// </summary>
        /// <param name="constitutes"></param>
        /// <param name="keyCalibers"></param>
        /// <returns></returns>
        private FormConstituteCollection DeleteCalibersByCaliberCodes(FormConstituteCollection constitutes, CaliberData keyCalibers)
        {
            // Keeps a constitute only if every one of its calibers has a key and code still
            // present in keyCalibers. A missing key is skipped and a missing code stops the scan,
            // and either way the counts then differ and the constitute is dropped.
            FormConstituteCollection returnConstitutes = new FormConstituteCollection();
            foreach (FormConstitute formConstitute in constitutes)
            {
                FormCaliberCollection finalCalibers = new FormCaliberCollection();
                foreach (FormCaliber formCaliber in formConstitute.Calibers)
                {
                    string caliberKey = formCaliber.CaliberKey;
                    string caliberCode = formCaliber.CaliberCode;
                    if (!keyCalibers.Contain(caliberKey))//先看口径中是否包含该口径
                        continue;
                    if (keyCalibers[caliberKey].Contain(caliberCode))
                    {
                        FormCaliber curCaliber = new FormCaliber(caliberKey, caliberCode);
                        finalCalibers.Add(curCaliber);
                    }
                    else
                    {
                        // Once a code has been pruned the constitute cannot pass the count check
                        // below, so the rest is not scanned.
                        break;
                    }
                }
                // Surviving constitutes get fresh caliber objects and are deduplicated by HashKey
                // once more.
                if (finalCalibers.Count > 0 && finalCalibers.Count == formConstitute.Calibers.Count)
                {
                    formConstitute.Calibers.ClearAll();
                    formConstitute.Calibers.Add(finalCalibers);
                    if (!returnConstitutes.Contain(formConstitute.HashKey))
                        returnConstitutes.Add(formConstitute);
                }
            }
            return returnConstitutes;
        }

        /// <summary>
        /// Lists the target groups, with localized names, that are input points for items whose
        /// code starts with itemCode. Open runs before the try, so the finally block closes only a
        /// transaction that did open.
        /// </summary>
        public TargetGroupCollection GetInputTargetGroupsByItemCode(string itemCode)
        {
            TargetGroupCollection targetGroups = new TargetGroupCollection();
            Transaction.Open();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                // distinct applies to the code and name pair, so each group appears once per
                // locale name.
                cmd.CommandText = "select distinct T.cTargetGroup,TR.cGroupName from " + BG_FormItemTargetGroup + " as T";
                cmd.CommandText = cmd.CommandText + @" inner join BG_TargetGroup_Res as TR on T.cTargetGroup = TR.cGroupCode";
                cmd.CommandText = cmd.CommandText + " where T.cItemCode like @cItemCode+'%' and T.bInput=1 and TR.cLangID = dbo.UDF_GetLocaleID()";
                AddTextParameter(cmd, "@cItemCode", itemCode);
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    string groupCode = (dr["cTargetGroup"]).ToString();
                    string groupName = (dr["cGroupName"]).ToString();
                    TargetGroup group = new TargetGroup();
                    group.Code = groupCode;
                    group.Name = groupName;
                    targetGroups.Add(group);
                }
                dr.Close();
                return targetGroups;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                Transaction.Close();
            }
        }
    }
}
