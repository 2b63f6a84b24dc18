/*
 * Reads and replaces the type-4 exchange rates kept in the exch table, using each currency's
 * decimal places from ForeignCurrency. GetRateData fills a two-table ExchangeRateData and rounds
 * each rate to its currency's places, and GetRateList() serializes that to XML. UpdateRateList
 * accepts XML of that shape and checks each rate's decimal places against the database. It then
 * deletes every type-4 row and inserts the submitted ones inside one transaction. Every public
 * method opens the shared TransactionWrapper before its work and closes it in a finally block.
 */
using System;
using System.Data;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using System.Data.SqlClient;
using System.Xml;

namespace SELSARO.U8.Budget.Access
{
    public class ExchangeRateAccess : AccessBase
    {

        public ExchangeRateAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
        }

        /// <summary>
        /// Returns period and rate for one currency's type-4 rows, ordered by period; an unknown
        /// currency gives an empty table.
        /// </summary>
        public DataTable GetRateList(string strCurrencyName)
        {
            if (strCurrencyName == null)
                throw new AppException("外币名不能为空");

            Transaction.Open();
            try
            {
                string strSql;
                strSql = "select iperiod,nflat from exch where (cexch_name=";
                strSql += "@currencyName) and (itype=4) order by iperiod";

                SqlCommand objCmd = Transaction.NewCommand();
                objCmd.CommandText = strSql;
                objCmd.CommandType = CommandType.Text;
                objCmd.Parameters.AddWithValue("@currencyName", strCurrencyName);

                SqlDataAdapter dataAdapter = new SqlDataAdapter(objCmd);
                DataSet table = new DataSet();
                dataAdapter.Fill(table);
                return table.Tables[0];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }
        /// <summary>
        /// Fills currencies into "ForeignCurrency", then reuses the adapter's command with new text
        /// to fill all type-4 rates into "Rate". The fill order matters because TrimRateValue finds
        /// the tables by position. Currencies with a NULL iotherused are left out, since a
        /// comparison with NULL is not true.
        /// </summary>
        public ExchangeRateData GetRateData()
        {
            Transaction.Open();
            try
            {
                string strSql;
                strSql = "select cexch_name,bcal,idec,nerror from ForeignCurrency where iotherused <> -1";

                SqlCommand objCmd = Transaction.NewCommand();
                objCmd.CommandText = strSql;
                objCmd.CommandType = CommandType.Text;
                SqlDataAdapter dataAdapter = new SqlDataAdapter(objCmd);
                ExchangeRateData data = new ExchangeRateData();
                data.DataSetName = "RateData";
                dataAdapter.Fill(data, "ForeignCurrency");
                strSql = "select cexch_name,iperiod,nflat from exch where iType=4";
                dataAdapter.SelectCommand.CommandText = strSql;
                dataAdapter.Fill(data, "Rate");
                TrimRateValue(data);
                return data;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// For each currency, rounds nflat in place on that currency's rate rows to its idec
        /// places; rates whose currency is absent from table 0 keep their loaded value.
        /// </summary>
        private void TrimRateValue(DataSet rateData)
        {
            foreach (DataRow drRate in rateData.Tables[0].Rows)
            {
                string FcName = (string)drRate["cexch_name"];
                int precision = (Int16)drRate["idec"];
                DataRow[] drs = rateData.Tables[1].Select("cexch_name='" + FcName + "'");
                foreach (DataRow drR in drs)
                {
                    double rate = (double)drR["nflat"];
                    drR["nflat"] = RoundRate(rate, precision);
                }
            }
        }

        /// <summary>
        /// Rounds half up on the decimal text: it keeps iPrecision fractional digits and adds one
        /// unit in the last kept place when the next digit is 5 or more. Example: 1.2356 at
        /// precision 2 is cut to 1.23, the next digit is '5', so the result is 1.23 + 0.01 = 1.24.
        /// Text without '.' or with few enough digits returns unchanged.
        /// </summary>
        private double RoundRate(double rate, int iPrecision)
        {
            string sRate = rate.ToString();
            int i = sRate.IndexOf(".");
            if (i == -1) return rate;
            if (sRate.Length - i - 1 <= iPrecision) return rate;

            string s = sRate.Substring(0, i + iPrecision + 1);
            double ret = System.Convert.ToDouble(s);
            char ch = sRate[i + iPrecision + 1];
            if (ch >= '5')
            {
                ret += 1 / System.Math.Pow(10, iPrecision);
            }
            return ret;
        }

        /// <summary>
        /// GetXml emits no declaration, so one naming GB2312 is prepended as text.
        /// </summary>
        public string GetRateList()
        {
            ExchangeRateData data = GetRateData();
            string pre = @"<?xml version=""1.0"" encoding=""GB2312"" ?>";
            return pre + data.GetXml();
        }

        /// <summary>
        /// Validation runs inside the transaction because it queries each currency's precision. A
        /// precision failure rolls back and returns normally, leaving the reason in ShareString,
        /// which is cleared first; any exception rolls back and is rethrown.
        /// </summary>
        public void UpdateRateList(string updateXml)
        {
            Transaction.Open();
            ShareString = "";
            try
            {
                Transaction.Begin();
                SqlCommand cmd = Transaction.NewCommand();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(updateXml);
                if (IsRateValid(cmd, doc) == false)
                {
                    Transaction.RollBack();
                    return;
                }

                // Because rows are deleted and then inserted, the XML must carry every rate to
                // keep. Both steps share the transaction, so a failed insert also undoes the
                // delete.
                DeleteRate(cmd);
                InsertRate(cmd, doc);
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

        private void DeleteRate(SqlCommand cmd)
        {
            cmd.CommandText = "delete from exch where iType=4";
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Stops at the first nflat whose count of fractional digits exceeds the currency's idec
        /// and appends a message to ShareString. Example: "6.8275" has '.' at index 1 and length 6,
        /// so it has 6 - 1 - 1 = 4 digits and fails when idec is 2. Values without '.' pass, and an
        /// unknown currency throws AppException instead of returning false.
        /// </summary>
        private bool IsRateValid(SqlCommand cmd, XmlDocument doc)
        {
            XmlNodeList arrNew = doc.SelectNodes(".//nflat");
            for (int i = 0; i < arrNew.Count; i++)
            {
                string strRate = arrNew.Item(i).InnerText;
                int index = strRate.IndexOf(".");
                if (index == -1) continue;

                string sFcName = arrNew.Item(i).ParentNode.SelectSingleNode("cexch_name").InnerText;
                XmlNode drCurr = doc.SelectSingleNode(".//ForeignCurrency[cexch_name='" + sFcName + "']");
                int precision = GetCurrencyPrecision(cmd, sFcName);
                if (precision < (strRate.Length - index - 1))
                {
                    ShareString = ShareString + "保存失败," + sFcName + "汇率值" + strRate
                        + "的小数位数超过规定的" + precision + "位";
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Reuses the caller's command, so its parameters are cleared first. The reader is closed
        /// on both paths because the same command runs later statements.
        /// </summary>
        private int GetCurrencyPrecision(SqlCommand cmd, string sFcName)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "select idec from ForeignCurrency where cexch_name=@currencyName";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@currencyName", sFcName);
            SqlDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                int ret = (byte)reader["idec"];
                reader.Close();
                return ret;
            }
            else
            {
                reader.Close();
                throw new AppException("外币" + sFcName + "不存在");
            }
        }

        public int GetCurrencyPrecision(string sFcName)
        {
            Transaction.Open();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                return GetCurrencyPrecision(cmd, sFcName);
            }
            catch (SqlException ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        private void InsertRate(SqlCommand cmd, XmlDocument doc)
        {
            XmlNodeList arrNew = doc.SelectNodes(".//Rate");
            string strInsert = "";
            // Drops the @currencyName parameter left by the precision lookups.
            cmd.Parameters.Clear();
            for (int i = 0; i < arrNew.Count; i++)
            {
                XmlNode node = arrNew.Item(i);
                string name = node.SelectSingleNode("cexch_name").InnerText;
                string period = node.SelectSingleNode("iperiod").InnerText;
                string rate = node.SelectSingleNode("nflat").InnerText;
                cmd.Parameters.AddWithValue("@name" + i, name);
                cmd.Parameters.AddWithValue("@period" + i, period);
                cmd.Parameters.AddWithValue("@rate" + i, rate);
                strInsert = strInsert + @" insert into exch(cexch_name,iperiod,itype,cdate,nflat)values(@name"
                    + i + ",@period" + i + ",4,@period" + i + ",@rate" + i + ")";
            }
            if (strInsert != "")
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strInsert;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds an UPDATE batch keyed by currency and period, skipping Rate nodes that carry a
        /// bAdded attribute.
        /// </summary>
        private void ModifyRate(SqlCommand cmd, XmlDocument doc)
        {
            XmlNodeList arrNew = doc.SelectNodes(".//Rate");
            string strSql = "";
            cmd.Parameters.Clear();
            for (int i = 0; i < arrNew.Count; i++)
            {
                XmlNode node = arrNew.Item(i);
                if (node.SelectSingleNode("@bAdded") != null)
                    continue;
                string name = node.SelectSingleNode("cexch_name").InnerText;
                string period = node.SelectSingleNode("iperiod").InnerText;
                string rate = node.SelectSingleNode("nflat").InnerText;
                cmd.Parameters.AddWithValue("@name" + i, name);
                cmd.Parameters.AddWithValue("@period" + i, period);
                cmd.Parameters.AddWithValue("@rate" + i, rate);
                strSql = strSql + " update exch set nflat=@rate" + i + " where cexch_name=@name" + i
                    + " and iperiod=@period" + i;
            }
            if (strSql != "")
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
