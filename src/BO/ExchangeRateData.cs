using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// The currencies (table "ForeignCurrency": name, whether rates are kept, decimal places,
	/// tolerance) and their monthly fixed rates (table "Rate": currency, period, rate), in that order.
	/// </summary>
	public class ExchangeRateData : DataSet
	{
		public ExchangeRateData()
		{
			DataTable currency = Tables.Add("ForeignCurrency");
			currency.Columns.Add("cexch_name", typeof(string));
			currency.Columns.Add("bcal", typeof(bool));
			currency.Columns.Add("idec", typeof(short));
			currency.Columns.Add("nerror", typeof(double));
			DataTable rate = Tables.Add("Rate");
			rate.Columns.Add("cexch_name", typeof(string));
			rate.Columns.Add("iperiod", typeof(int));
			rate.Columns.Add("nflat", typeof(double));
		}
	}
}
